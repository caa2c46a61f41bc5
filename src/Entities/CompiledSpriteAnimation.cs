/*
 * Plays a sequence of source rectangles cut from one texture, advancing one frame each time the
 * tick time it has gathered reaches a per-frame delay in milliseconds. A caller adds frames with
 * AddFrame, calls Update once per tick and reads GetCurrentFrameBounds to draw; with no frames
 * added, GetCurrentFrameBounds has nothing to index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities
{
    class CompiledSpriteAnimation
    {
        Texture2D _texture;
        List<Rectangle> _spriteBoundFrames;
        int _frameDelay = 100;

        int _curFrame;
        int _curTime;

        bool _playOnce;

        public CompiledSpriteAnimation(Texture2D texture, int frameDelayMS)
        {
            _texture = texture;
            _frameDelay = frameDelayMS;

            _spriteBoundFrames = new List<Rectangle>();
        }

        public void AddFrame(Rectangle frameSpriteBounds)
        {
            _spriteBoundFrames.Add(frameSpriteBounds);
        }

        public void Update(GameTime gameTime)
        {
            _curTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_curTime >= _frameDelay)
            {
                // Leftover time past the delay is dropped rather than carried over, so a 130 ms
                // tick at a 100 ms delay still advances exactly one frame.
                _curTime = 0;
                _curFrame++;

                if (_curFrame >= _spriteBoundFrames.Count())
                {
                    if (_playOnce)
                    {
                        _curFrame = _spriteBoundFrames.Count() - 1;
                    }
                    else
                        _curFrame = 0;
                }
            }
        }

        public Rectangle GetCurrentFrameBounds()
        {
            return _spriteBoundFrames[_curFrame];
        }

        public Texture2D Texture
        {
            get { return _texture; }
        }
        public int FrameDelay
        {
            get { return _frameDelay; }
            set { _frameDelay = value; }
        }
        public int CurFrame
        {
            get { return _curFrame; }
            set { _curFrame = value; }
        }
        public bool PlayOnce
        {
            get { return _playOnce; }
            set { _playOnce = value; }
        }
        public int Length
        {
            // Total run time in milliseconds, e.g. five frames at 100 ms gives 500.
            get { return _spriteBoundFrames.Count() * _frameDelay; }
        }
    }
}
