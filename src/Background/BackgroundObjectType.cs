/*
 * Holds the settings for one kind of background object: its image name and texture, sprite region,
 * a horizontal start and end range, a scale range, a weight and a type string. Every member is a
 * plain field with a get/set property, so nothing is loaded, checked or derived here. Callers fill
 * an instance through the setters after the empty constructor.
 */
using System;
using SpaceGame.Utils;
using SpaceGame.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Background
{
    class BackgroundObjectType : IWeighted
    {
        private String _imageName;

        /// <summary>
        /// Only the name is stored; nothing here loads the texture from it, so Texture has to be
        /// set on its own to match.
        /// </summary>
        public String ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }

        private Texture2D _texture;

        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }

        private Rectangle _spriteBounds;

        public Rectangle SpriteBounds
        {
            get { return _spriteBounds; }
            set { _spriteBounds = value; }
        }

        /// <summary>
        /// BaseStartX and BaseEndX are stored as given, with no check that start is below end.
        /// </summary>
        private int _baseStartX;

        public int BaseStartX
        {
            get { return _baseStartX; }
            set { _baseStartX = value; }
        }

        private int _baseEndX;

        public int BaseEndX
        {
            get { return _baseEndX; }
            set { _baseEndX = value; }
        }

        private float _minScale;

        public float MinScale
        {
            get { return _minScale; }
            set { _minScale = value; }
        }

        private float _maxScale;

        public float MaxScale
        {
            get { return _maxScale; }
            set { _maxScale = value; }
        }

        /// <summary>
        /// Weight is the member this class provides for IWeighted.
        /// </summary>
        private int _weight;

        public int Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        private String _type;

        public String Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public BackgroundObjectType() {

        }

    }
}
