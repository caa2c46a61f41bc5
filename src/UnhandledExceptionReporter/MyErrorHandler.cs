/*
 * Standalone game window that shows a fixed heading and the text in _errorText on a blue
 * background. LoadContent creates the sprite batch and loads the font before the first Draw. The
 * Back button on gamepad one closes the window.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace UnhandledExceptionReporter
{
    public class MyErrorHandler : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont _errorFont;

        public MyErrorHandler()
        {
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
 

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The path is relative to the "Content" root set in the constructor.
            _errorFont = Content.Load<SpriteFont>("Fonts/PFTempestaFive");
            
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            //Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            base.Update(gameTime);
        }

        /// <summary>
        /// Shows "No Error Found" until a caller assigns the real error text.
        /// </summary>
        public string _errorText = "No Error Found";

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();
            spriteBatch.DrawString(_errorFont, "An error occured in your game, the error is as follows", Vector2.Zero, Color.White);
            // Drawn 40 px down so the error text sits below the heading line at the top left.
            spriteBatch.DrawString(_errorFont, _errorText, new Vector2(0f, 40f), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
