/*
 * A scenery sprite placed on the map. It is drawn at its world position plus a horizontal wrap
 * offset that the map supplies. It moves between processes in two forms, a binary network message
 * and a comma-separated text line, and both carry only the id, position, scale, flip flag and
 * image name. The receiving side looks up the texture and sprite bounds again from config by image
 * name. Update does nothing, so the object never changes after it is built.
 */
#region


using System;
using System.Globalization;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities;
using SpaceGame.Entities.Items.Armor;



#endregion

namespace SpaceGame.Background
{
    class BackgroundObject : Entity
    {
        Texture2D _texture;
        Rectangle _spriteBounds;
        float _scale;
        int _tileX;
        int _tileY;
        string _imageName;



        /// <summary>
        /// The entity's Width and Height are taken from the unscaled sprite bounds, so they do not
        /// reflect the draw scale.
        /// </summary>
        public BackgroundObject(Map map, float locX, float locY, Texture2D texture, Rectangle spriteBounds, float scale, bool isFlippped, string imageName)
            : base(locX, locY, spriteBounds.Width, spriteBounds.Height)
        {
            _map = map;
            _texture = texture;
            _spriteBounds = spriteBounds;
            _scale = scale;
            _isFlipped = isFlippped;
            _imageName = imageName;
        }



        /// <summary>
        /// This leaves the texture null and the bounds empty. NetworkDecode sets the texture,
        /// bounds and size on such an instance.
        /// </summary>
        public BackgroundObject()
            : base(0, 0, 0, 0)
        {
        }



        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }



        public Rectangle SpriteBounds
        {
            get { return _spriteBounds; }
            set { _spriteBounds = value; }
        }



        public float Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }



        public int TileX
        {
            get { return _tileX; }
            set { _tileX = value; }
        }



        public int TileY
        {
            get { return _tileY; }
            set { _tileY = value; }
        }



        public void Update(GameTime gameTime)
        {
        }



        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // The map's loop offset is added to the world X before the camera position is
            // subtracted, so objects near the map seam are drawn on the side of the wrap the
            // camera is viewing.
            float xLoopOffset = _map.DetermineEntityLoopOffsetX(this);

            if (_isFlipped)
            {
                spriteBatch.Draw(_texture, new Vector2(xLoopOffset + X - screenGameFieldPosition.X, Y - screenGameFieldPosition.Y), _spriteBounds, Color.White, 0f, Vector2.Zero, _scale, SpriteEffects.FlipHorizontally, 0f);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(xLoopOffset + X - screenGameFieldPosition.X, Y - screenGameFieldPosition.Y), _spriteBounds, Color.White, 0f, Vector2.Zero, _scale, SpriteEffects.None, 0f);
            }
        }



        /// <summary>
        /// The write order here must match the read order in NetworkDecode, which is int, float,
        /// float, float, bool, string.
        /// </summary>
        public void NetworkEncode(Lidgren.Network.NetOutgoingMessage outmsg)
        {
            outmsg.Write(_Id);
            outmsg.Write(X);
            outmsg.Write(Y);
            outmsg.Write(Scale);
            outmsg.Write(_isFlipped);
            outmsg.Write(_imageName);
        }



        public void NetworkDecode(Lidgren.Network.NetIncomingMessage inmsg)
        {
            int id = inmsg.ReadInt32();
            float x = inmsg.ReadFloat();
            float y = inmsg.ReadFloat();
            float scale = inmsg.ReadFloat();
            bool isFlipped = inmsg.ReadBoolean();
            string imageName = inmsg.ReadString();

            _Id = id;
            X = x;
            Y = y;

            // The texture and bounds always come from the "default" biome config, whatever biome
            // the sender used. Width and Height are then reset from those bounds.
            var data = Config.GetBiomeConfigData("default");
            _texture = ContentHandler.GetTexture(data.BackgroundObjectsTexturePath);
            _spriteBounds = ContentHandler.GetCompiledRectangle(data.BackgroundObjectsTextureMapPath, imageName);
            Width = _spriteBounds.Width;
            Height = _spriteBounds.Height;

            Scale = scale;
            _isFlipped = isFlipped;
            _imageName = imageName;
        }



        public string Serialize()
        {
            // A fixed en-US culture keeps '.' as the decimal separator. Under a comma-decimal
            // culture, 12.5 would be written as "12,5" and would add an extra field to the comma
            // split.
            var culture = CultureInfo.GetCultureInfo("en-US");
            // The bool prints as "True" or "False", which Boolean.Parse in DeSerialize accepts.
            var data = _Id + "," + X.ToString(culture) + "," + Y.ToString(culture) + "," + Scale.ToString(culture) + "," + _isFlipped + "," + _imageName;
            return data;
        }



        public static BackgroundObject DeSerialize(Map map, string dataString)
        {
            // This expects the six fields in Serialize's order. Fewer fields throw on indexing,
            // and malformed numbers throw from Parse.
            var data = dataString.Split(',');

            int id = Int32.Parse(data[0]);
            float x = float.Parse(data[1], CultureInfo.GetCultureInfo("en-US"));
            float y = float.Parse(data[2], CultureInfo.GetCultureInfo("en-US"));
            float scale = float.Parse(data[3], CultureInfo.GetCultureInfo("en-US"));
            bool isFlipped = Boolean.Parse(data[4]);
            string imageName = data[5];
            var backgroundObjectType = Config.GetBackgroundObjectType(imageName);
            // The texture comes from the name-to-texture table, and the bounds come from the
            // object type, both keyed by image name.
            BackgroundObject backgroundObject = new BackgroundObject(map, x, y, Config._backgroundObjectName2Texture[imageName], backgroundObjectType.SpriteBounds, scale, isFlipped, imageName);
            return backgroundObject;
        }
    }
}
