/*
 * A placeable furnace prefab drawn from the inventory sprite sheet. Right-clicking it reopens its
 * own furnace window. The same window object is revived and pushed onto the HUD's temporary
 * elements, the player menu is opened if closed, and the window is centered on the mouse. The
 * world Draw clips to the prefab's scissor rectangle and restores the device's previous one
 * afterward.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.UI;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    class SP_SmeltingFurnace : StaticPrefab
    {
        /// <summary>
        /// Tile grid shared by every furnace and passed to the base constructor as 3 by 4 data.
        /// </summary>
        private static int[,] _tileData = new int[3, 4];

        public bool _lit;

        Rectangle _currentBounds;
        Texture2D _itemTexture;

        /// <summary>
        /// One window per furnace, reused on every right-click instead of being recreated.
        /// </summary>
        private GUMP_SmeltingFurnace _gumpSmeltingFurnace = new GUMP_SmeltingFurnace(0, 0);

        public SP_SmeltingFurnace()
            : base("Smelting Furnace", _tileData)
        {
            this._animationOffset.X = 0;
            this._animationOffset.Y = 0;
            this._cutOutBounds = true;

            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");
            _currentBounds = ContentHandler.GetItemTextureBounds("smelting_furnace");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
        {

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, StaticPrefab._scissorRasterizerState, null, transformMatrix);
            // The scissor rectangle is device state that outlives this batch, so it is saved here
            // and put back after End, once the batch's sprites have been drawn with it.
            Rectangle oldRectangle = spriteBatch.GraphicsDevice.ScissorRectangle;

            if (this._cutOutBounds)
            {
                this.HandleScissorRect(spriteBatch, screenGameFieldPosition);
            }

            // Position is in world space; subtracting the screen's game-field position converts it
            // to screen coordinates.
            spriteBatch.Draw(_itemTexture, this.Position - screenGameFieldPosition, this._currentBounds, Color.White);

            spriteBatch.End();

            if (this._cutOutBounds)
            {
                spriteBatch.GraphicsDevice.ScissorRectangle = oldRectangle;
            }

        }

        public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);
            spriteBatch.Draw(_itemTexture, new Vector2(screenX, screenY), this._currentBounds, Color.White);
            spriteBatch.End();
        }

        public override void DamagedByExplosion()
        {

        }

        public override void RightClicked(float globalMouseX, float globalMouseY)
        {
            base.RightClicked(globalMouseX, globalMouseY);

            Console.WriteLine("temp: " + SpaceGame._hud._tempUIElements.Count);
            Console.WriteLine("uie: " + SpaceGame._hud._UIElements.Count);
            // Clearing IsDead revives the reused window before it is added to the HUD.
            this._gumpSmeltingFurnace.IsDead = false;
            SpaceGame._hud.AddTempUIElement(this._gumpSmeltingFurnace);

            if(!SpaceGame._playerEntity.IsMenuOpen)
            {
                GameInput.toggleMenu(SpaceGame._playerEntity);
            }

            Console.WriteLine("aftertemp: " + SpaceGame._hud._tempUIElements.Count);
            Console.WriteLine("afteruie: " + SpaceGame._hud._UIElements.Count);

            // Subtracting half the window's size centers it on the mouse cursor.
            this._gumpSmeltingFurnace.X = GameInput._currentMouseState.X - this._gumpSmeltingFurnace.Width / 2;
            this._gumpSmeltingFurnace.Y = GameInput._currentMouseState.Y - this._gumpSmeltingFurnace.Height / 2;
        }

        /// <summary>
        /// Lit by a laser, like the campfire; nothing puts it out.
        /// </summary>
        public void Light()
        {
            _lit = true;
        }
    }
}
