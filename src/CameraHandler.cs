/*
 * Keeps global camera state as two public static offsets. One is a screen-shake offset that fades
 * out over a set duration. The other is a camera offset that can be eased back to zero.
 * ShakeScreen and CenterCameraWithTransition start an effect by storing its parameters and
 * resetting its timer. UpdateScreenShake and UpdateCamera advance the effects by each frame's
 * elapsed milliseconds, so they must run every frame for an effect to progress and finish.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Particles;
using SpaceGame.Entities;
using SpaceGame.Utils;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Background;

namespace SpaceGame
{
    class CameraHandler
    {

        public static Vector2 _cameraOffset = new Vector2(0, 0);
        public static Vector2 _screenShakeOffset = new Vector2(0,0);

        /// <summary>
        /// Durations and timers are in milliseconds, because elapsed TotalMilliseconds is added to
        /// them.
        /// </summary>
        private static float _cameraShakeTime = 0;
        private static float _curCameraShakeTime = 0;
        private static bool _shakingCamera = false;
        private static float _cameraShakeMagnitude = 0;
        private static SeededSimplexNoise _cameraShakeSimplexNoise = null;
        private static bool _centeringCamera = false;
        private static float _curCenteringCameraTime = 0;
        private static float _centeringCameraTime = 0;
        private static Vector2 _startingCameraCenter = new Vector2();
        /// <summary>
        /// Calling this during an active shake restarts it with the new magnitude and duration. It
        /// also creates a new noise generator from a random seed between 0 and 99998.
        /// </summary>
        public static void ShakeScreen(float magnitude, float duration)
        {
            _curCameraShakeTime = 0;
            _cameraShakeSimplexNoise = new SeededSimplexNoise(MathUtils.random.Next(99999));
            _cameraShakeTime = duration;
            _shakingCamera = true;
            _cameraShakeMagnitude = magnitude;
        }
        public static void UpdateScreenShake(GameTime gameTime)
        {
            if( _shakingCamera)
            {
                _curCameraShakeTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            
                // Amplitude falls linearly with progress. With magnitude 10 and duration 500, at
                // 250 ms the offset is the noise sample times 5.
                float percentDone = (_curCameraShakeTime / _cameraShakeTime);

                // Noise is sampled at fresh random coordinates on every call, so consecutive
                // offsets are not continuous.
                float curNoiseX = _cameraShakeMagnitude * (float)_cameraShakeSimplexNoise.noise(MathUtils.random.NextDouble(), MathUtils.random.NextDouble());
                float curNoiseY = _cameraShakeMagnitude * (float)_cameraShakeSimplexNoise.noise(MathUtils.random.NextDouble(), MathUtils.random.NextDouble());

                _screenShakeOffset.X = curNoiseX * (1 - percentDone);
                _screenShakeOffset.Y = curNoiseY * (1 - percentDone);

                // The offset from the last frame stays in place until the next call, which then
                // sets it to zero.
                if (_curCameraShakeTime >= _cameraShakeTime)
                {
                    _shakingCamera = false;
                }
            }
            else
            {
                _screenShakeOffset = Vector2.Zero;
            }
        }
        public static void UpdateCamera(GameTime gameTime)
        {

            if (_centeringCamera == true)
            {
                // Progress is computed before the timer advances, so each frame's lerp uses the
                // previous frame's time.
                float percentDone = (_curCenteringCameraTime / _centeringCameraTime);
                // The time step shrinks as progress grows, which slows the movement near the end.
                // The 1 ms floor lets the transition reach 1. For example, with 1000 ms and 16 ms
                // frames, the second step is about 15.7.
                float add = (float)gameTime.ElapsedGameTime.TotalMilliseconds * (1-percentDone);
                if (add < 1)
                {
                    add = 1;
                }
                _curCenteringCameraTime += add;
                if (percentDone > 1)
                {
                    percentDone = 1;
                }
                // Progress is clamped to 1 first, so the final frame puts the offset exactly at
                // zero.
                _cameraOffset = Vector2.Lerp(_startingCameraCenter, Vector2.Zero,  percentDone );


                if (percentDone >= 1)
                {
                    _centeringCamera = false;
                }
            }
        }
        public static void CenterCameraWithTransition(float timeToTransition)
        {
            _centeringCamera = true;
            _curCenteringCameraTime = 0;
            _centeringCameraTime = timeToTransition;
            _startingCameraCenter.X = _cameraOffset.X;
            _startingCameraCenter.Y = _cameraOffset.Y;
        }
    }
}
