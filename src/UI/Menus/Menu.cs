/*
 * Base for HUD menus: loads the shared HUD texture, then positions the menu centred in the screen
 * area to the right of a 200 pixel strip. LoadContent is virtual and called from this constructor,
 * so a subclass override runs before the subclass constructor body. That ordering lets an override
 * set _baseMenuBounds before Center reads Width and Height. Update re-centres every frame, so any
 * position set elsewhere is overwritten. Draw and CleanUp are empty hooks for subclasses.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace SpaceGame.UI.Menus
{
    class Menu
    {
        protected Texture2D _hudTexture;

        // constant paths
        protected static string _hudSpriteSheetPath = "SpriteSheets/hudSpriteSheet";
        protected static string _hudSpriteSheetMapPath = "SpriteSheets/hudSpriteSheetMap";

        // menu position
        protected Vector2 _position;

        // bounds
        protected Rectangle _baseMenuBounds;

        // constructor
        public Menu()
        {
            // handle contents
            LoadContent();

            // center menu
            Center();
        }

        // content
        protected virtual void LoadContent()
        {
            _hudTexture = ContentHandler.GetTexture(_hudSpriteSheetPath);
        }

        // update
        public virtual void Update(GameTime gameTime)
        {
            // force centered always
            Center();
        }

        public void Center()
        {
            // half rendering area on x, and full on y
            int renderingAreaWidth = 200;
            // Centre of the area right of the strip. For an 800 pixel wide screen, that is 200 +
            // (800 - 200) / 2 = 500.
            int screenMiddleX = renderingAreaWidth + (SpaceGame.SCREEN_WIDTH - renderingAreaWidth) / 2;
            int screenMiddleY = SpaceGame.SCREEN_HEIGHT / 2;

            // set position
            X = screenMiddleX - Width / 2;
            // Integer division halves the size, so an odd width or height puts the extra pixel on
            // the right or bottom.
            Y = screenMiddleY - Height / 2;
        }

        // draw
        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        // clean up
        public virtual void CleanUp()
        {
        }

        // x
        public float X
        {
            get { return _position.X; }
            set { _position.X = value; }
        }

        // y
        public float Y
        {
            get { return _position.Y; }
            set { _position.Y = value; }
        }

        // width
        public int Width
        {
            get { return _baseMenuBounds.Width; }
        }

        // height
        public int Height
        {
            get { return _baseMenuBounds.Height; }
        }
    }
}
