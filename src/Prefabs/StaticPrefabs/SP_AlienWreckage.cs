/*
 * A static prefab with one animation, "default", and a clickable bank area. A right-click inside a
 * rectangle relative to the prefab's position adds the game's shared bank container to the HUD,
 * centred on the mouse, and marks the player's menu as open. The tile grid is passed to the base
 * constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Demina;

using SpaceGame.Containers;

namespace SpaceGame.Prefabs.StaticPrefabs
{
    class SP_AlienWreckage : RiggedStaticPrefab
    {
        /// <summary>
        /// Offsets from the prefab's X and Y. The hit area runs from X+169 to X+210 and from Y+192
        /// to Y+215, with both ends excluded.
        /// </summary>
        private Rectangle _localBankBounds = new Rectangle(169, 192, 41, 23);

        public SP_AlienWreckage()
            : base("Alien Wreckage", _tileData)
        {
            AnimationPlayer.AddAnimation("default", ContentHandler.GetAnimation("Animations/Prefabs/StaticPrefabs/AlienWreckage/alien_wreckage_default"));
            AnimationPlayer.StartAnimation("default");
            // Sets State directly instead of calling SetState, so building the prefab does not
            // call base.SetState.
            State = "default";

            // Shifts where the animation is drawn relative to the prefab's position.
            _animationOffset.X = 176;
            _animationOffset.Y = 96;
        }

        public override void SetState(string state, bool networkUpdate)
        {
            // Any state is stored and passed to the base, but only "default" restarts an
            // animation.
            State = state;

            switch (state)
            {
                case "default":
                    AnimationPlayer.StartAnimation("default");
                    break;
            }

            base.SetState(state, networkUpdate);
        }

        public override void RightClicked(float globalMouseX, float globalMouseY)
        {
            // Uses strict comparisons, so a click exactly on the edge misses. For example, with X
            // at 100, a mouse X of 270 hits because it lies between 269 and 310.
            if (globalMouseX > X + _localBankBounds.X && globalMouseX < X + _localBankBounds.X + _localBankBounds.Width &&
                globalMouseY > Y + _localBankBounds.Y && globalMouseY < Y + _localBankBounds.Y + _localBankBounds.Height)
            {
                Container _container = SpaceGame._bank;

                // Only sets the flag when it is false; either way the menu ends up flagged as
                // open.
                if (!SpaceGame._playerEntity.IsMenuOpen)
                {
                    SpaceGame._playerEntity.IsMenuOpen = true;
                }

                SpaceGame._hud.AddTempUIElement(_container);
                // Centred on the screen mouse position from the input state, not on the global
                // coordinates passed in.
                _container.X = GameInput._currentMouseState.X - (_container.Width / 2);
                _container.Y = GameInput._currentMouseState.Y - (_container.Height / 2);
            }
        }

        /// <summary>
        /// Eight rows of eleven columns. As a static initializer, it runs before any instance
        /// constructor, so the base call receives it even though it is declared below.
        /// </summary>
        private static int[,] _tileData =
        {
            { 999, 999, 999, 999, 999, 999, 999, 999, 000, 000, 000 },
            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 000, 000 },
            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 000, 000 },

            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 999, 000 },
            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 999, 000 },
            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 999, 000 },

            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 999, 000 },
            { 999, 999, 999, 999, 999, 999, 999, 999, 999, 999, 000 }
        };
    }
}
