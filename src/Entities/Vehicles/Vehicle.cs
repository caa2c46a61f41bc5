/*
 * Gives a moving entity an animation player and a list of riders. Update and Draw hand off to the
 * animation player, which draws at the world position shifted into screen space. Riders sit in two
 * parallel lists, where the rider at index i uses the seat offset at index i. Adding or removing
 * riders also sets or clears each rider's vehicle link.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace SpaceGame.Entities.Vehicles
{
    internal class Vehicle : DynamicEntity
    {
        protected AnimationPlayer _animationPlayer = new AnimationPlayer();
        protected List<DynamicEntity> _passengers = new List<DynamicEntity>();
        /// <summary>
        /// Runs parallel to _passengers: entry i is the seat offset of passenger i, so both lists
        /// grow and clear together.
        /// </summary>
        private List<Vector2> _offsetPositions = new List<Vector2>();

        public Map CurMap { get { return _map;} set{_map = value;} }

        public Vehicle(Map map, Vector2 position, int width, int height)
            :base(position.X, position.Y, width, height)
        {
            _animationPlayer.KeyframeTriggerEvent += KeyframeTriggerEvent;
        }

        protected virtual void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {

        }

        public virtual void Update(GameTime gameTime)
        {
            _animationPlayer.Update(gameTime);
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Subtracting the field position turns world coordinates into screen coordinates, then
            // the animation offset is added; X 500, field X 300 and offset 10 draw at 210.
            _animationPlayer.Draw(spriteBatch, new Vector2(X - screenGameFieldPosition.X + _animationOffsetX,
                                                            Y - screenGameFieldPosition.Y + _animationOffsetY));
        }

        public void AddAnimation(string animationName, Animation animation)
        {
            _animationPlayer.AddAnimation(animationName, animation);
        }
        
        public void StartAnimation(string animationName)
        {
            _animationPlayer.StartAnimation(animationName);
        }

        public void AddPassenger(PlayerEntity playerEntity, Vector2 offsetPosition)
        {
            // Adds are not checked for duplicates: the same rider added twice gets two entries,
            // and lookups find the first.
            _passengers.Add(playerEntity);
            _offsetPositions.Add(offsetPosition);

            playerEntity.SetVehicle(this);
        }

        protected void RemovePassengers()
        {
            foreach(DynamicEntity dynamicEntity in _passengers)
                dynamicEntity.SetVehicle(null);

            _passengers.Clear();
            _offsetPositions.Clear();
        }

        public bool IsPassenger(DynamicEntity dynamicEntity)
        {
            if (_passengers.Contains(dynamicEntity))
                return true;
            return false;
        }

        public Vector2 GetPassengerPositionOffset(DynamicEntity dynamicEntity)
        {
            int index = _passengers.IndexOf(dynamicEntity);
            // For a non-passenger IndexOf gives -1, and indexing with -1 throws
            // ArgumentOutOfRangeException, so check IsPassenger first.
            return _offsetPositions[index];
        }
    }
}
