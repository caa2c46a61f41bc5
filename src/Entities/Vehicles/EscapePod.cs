using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using SpaceGame.Cutscenes;
using SpaceGame.Prefabs.StaticPrefabs;

namespace SpaceGame.Entities.Vehicles
{
    /// <summary>
    /// The pod the player comes down in during the intro. It falls at entry speed until its high
    /// thrusters fire and brake it to a landing speed; on reaching solid ground it lets its
    /// passengers out, stays behind as the crashed pod prefab, tells the cutscene and is done.
    /// </summary>
    class EscapePod : Vehicle
    {
        /// <summary>
        /// The seconds of the intro's pod entry, 2 s after it fires the thrusters: until then the
        /// pod falls at the speed that would take it to the ground in that time. Then, in pixels
        /// per second, the speed that the thrusters brake it to and how much they take off each
        /// second.
        /// </summary>
        private static float ENTRY_SECONDS = 16f;
        private static float LANDING_SPEED = 80f;
        private static float THRUSTER_BRAKING = 300f;

        private CS_Intro _cutscene;
        private float _fallSpeed;
        private bool _highThrusters;

        /// <summary>
        /// The thruster flames, drawn beneath the background so that they stay behind the pod.
        /// </summary>
        private AnimationPlayer _thrusterAnimationPlayer = new AnimationPlayer();

        public EscapePod(Map map, Vector2 position, CS_Intro cutscene)
            : base(map, position, 256, 256)
        {
            _cutscene = cutscene;
            int groundRow = map.GetHighestBlock((int)((position.X + Width / 2) / Map.TILE_WIDTH));
            _fallSpeed = (groundRow * Map.TILE_HEIGHT - position.Y - Height) / ENTRY_SECONDS;

            AddAnimation("fall", ContentHandler.GetAnimation("Animations/Vehicles/escape_pod"));
            StartAnimation("fall");

            _thrusterAnimationPlayer.AddAnimation("thrusters", ContentHandler.GetAnimation("Animations/Vehicles/escape_pod_thrusters"));
            _thrusterAnimationPlayer.StartAnimation("thrusters");
        }

        public void EngageHighThrusters()
        {
            _highThrusters = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (IsDead)
            {
                return;
            }

            float seconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
            if (_highThrusters)
            {
                _thrusterAnimationPlayer.Update(gameTime);
                _fallSpeed = MathHelper.Max(LANDING_SPEED, _fallSpeed - THRUSTER_BRAKING * seconds);
            }
            Y += _fallSpeed * seconds;

            int tileX = (int)((X + Width / 2) / Map.TILE_WIDTH);
            int tileY = (int)((Y + Height) / Map.TILE_HEIGHT);
            if (!_map.IsTileWalkable(tileX, tileY))
            {
                Y = tileY * Map.TILE_HEIGHT - Height;
                Land();
            }
        }

        private void Land()
        {
            RemovePassengers();
            _map.AddStaticPrefab(new SP_EscapePod(), Pos);
            IsDead = true;
            _cutscene.PodLanded();
        }

        public void DrawBelowBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (_highThrusters)
            {
                _thrusterAnimationPlayer.Draw(spriteBatch, new Vector2(X - screenGameFieldPosition.X + _animationOffsetX,
                                                                       Y - screenGameFieldPosition.Y + _animationOffsetY));
            }
        }
    }
}
