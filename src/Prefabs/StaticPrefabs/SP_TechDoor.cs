/*
 * A door whose blocking tiles and animation follow a state string that cycles closed, opening,
 * open, closing and back to closed. On the server, a closed door starts opening when a player
 * within range carries an access card. An open door starts closing once no player is within range.
 * SetState applies each state's animation, sound, flags and tile grid, then hands the state to the
 * base. The "animationComplete" keyframe trigger finishes the opening and closing steps, and
 * right-clicking toggles the door while no animation runs.
 */
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Audio;
using SpaceGame.Entities;
using SpaceGame.Utils;

namespace SpaceGame.Prefabs.StaticPrefabs
{
	class SP_TechDoor : RiggedStaticPrefab
	{
		/// <summary>
		/// The open grid keeps the top and bottom cells at 999 and sets the five middle cells to 0.
		/// The closed grid has all seven cells at 999.
		/// </summary>
		private static int[,] _openTileData = new int[7, 1] { { 999 }, { 0 }, { 0 }, { 0 }, { 0 }, { 0 }, { 999 } };
		private static int[,] _closedTileData = new int[,] { { 999 }, { 999 }, { 999 }, { 999 }, { 999 }, { 999 }, { 999 } };

		bool _open = false;
		bool _animating = false;

		/// <summary>
		/// One radius serves both to open the door for a card holder and to keep an open door open
		/// while any player stays inside it.
		/// </summary>
		float _autoOpenRange = 200.0f;

		/// <summary>
		/// The door starts closed with the closed grid. State is assigned directly, so construction
		/// makes no SetState call and sends no network update.
		/// </summary>
		public SP_TechDoor() : base("Tech Door", _closedTileData)
		{
			AnimationPlayer.AddAnimation( "closed", ContentHandler.GetAnimation( "Animations/Prefabs/StaticPrefabs/TechDoor/tech_door_closed" ) );
			AnimationPlayer.AddAnimation("opening", ContentHandler.GetAnimation("Animations/Prefabs/StaticPrefabs/TechDoor/tech_door_open"));
			AnimationPlayer.AddAnimation("closing", ContentHandler.GetAnimation("Animations/Prefabs/StaticPrefabs/TechDoor/tech_door_close"));
			AnimationPlayer.AddAnimation("open", ContentHandler.GetAnimation("Animations/Prefabs/StaticPrefabs/TechDoor/tech_door_opened"));

			AnimationPlayer.StartAnimation( "closed" );

			State = "closed";

			_animationOffset.X = 16.0f;
			_animationOffset.Y = 206.0f;

			_cutOutBounds = true;
		}

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );
		}

		public override void ServerUpdate(GameTime gameTime)
		{
			base.ServerUpdate(gameTime);

			// Only "closed" and "open" are handled here, so a "locked-open" door never closes by
			// itself.
			if (State == "closed")
			{
				foreach (PlayerEntity player in Map.Players)
				{
					if (GeomUtils.isWithin(player.CurGlobalCenter.X, player.CurGlobalCenter.Y, GlobalCenter.X, GlobalCenter.Y, _autoOpenRange))
					{
						// Opening starts for the first card holder found in range, and the loop
						// stops there.
						if (player.GetInventory().FindMatchingItem(global::SpaceGame.Items.InventoryItemType.ACCESS_CARD) != null)
						{
							SetState("opening", true);
							break;
						}
					}
				}
			}
			else if (State == "open")
			{
				// Despite its name, close becomes true when some player is in range, which keeps
				// the door open. With no player in range, or an empty player list, the door starts
				// closing.
				bool close = false;
				foreach (PlayerEntity player in Map.Players)
				{
					if (GeomUtils.isWithin(player.CurGlobalCenter.X, player.CurGlobalCenter.Y, GlobalCenter.X, GlobalCenter.Y, _autoOpenRange))
					{
						close = true;
						break;
					}
				}
				if (!close)
					SetState("closing", true);
			}
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Matrix transformMatrix)
		{
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, _scissorRasterizerState, null, transformMatrix);

			// The scissor rectangle is saved before HandleScissorRect can change it and restored
			// after End, so later draws are not clipped to this door.
			Rectangle currentScissorRect = spriteBatch.GraphicsDevice.ScissorRectangle;

			if (_cutOutBounds)
				HandleScissorRect(spriteBatch, screenGameFieldPosition);

			_animationPlayer.Draw(ref spriteBatch, Color.White, new Vector2(Position.X - screenGameFieldPosition.X + _animationOffset.X, Position.Y - screenGameFieldPosition.Y + _animationOffset.Y));

			spriteBatch.End();

			if (_cutOutBounds)
				spriteBatch.GraphicsDevice.ScissorRectangle = currentScissorRect;
		}

		/// <summary>
		/// This overload draws at given screen coordinates with a tint and applies no clipping.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, float screenX, float screenY, Color color, Matrix transformMatrix)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transformMatrix);

			_animationPlayer.Draw(ref spriteBatch, color, new Vector2(screenX + _animationOffset.X, screenY + _animationOffset.Y));

			spriteBatch.End();
		}

		public override void SetState(string state, bool networkUpdate)
		{
			// State is stored before the switch. An unknown string changes only State before
			// reaching the base call.
			State = state;

			switch (state)
			{
				case "open":
					AnimationPlayer.StartAnimation("open");
					_open = true;
					_animating = false;
					if (Map != null)
						SetTileData(_openTileData);
					break;
				case "locked-open":
					AnimationPlayer.StartAnimation("open");
					_open = true;
					_animating = false;
					if (Map != null)
						SetTileData(_openTileData);
					break;
				case "opening":
					AnimationPlayer.StartAnimation("opening");
					AudioHandler.PlayPositionalSoundFX("TechDoorOpen", new Vector2(Position.X + Width / 2, Position.Y + Height / 2));
					_animating = true;
					//Note: this gets called before closing closing this on the server because it triggers
					// when the animation reaches 100%. To not make things switch back and forth, deal
					// with it here already.
					if (Map != null)
						SetTileData(_openTileData);
					break;
				case "closing":
					AnimationPlayer.StartAnimation("closing");
					AudioHandler.PlayPositionalSoundFX("TechDoorClose", new Vector2(Position.X + Width / 2, Position.Y + Height / 2));
					_open = false;
					_animating = true;
					if (Map != null)
						SetTileData(_closedTileData);
					break;
				// _animating is not reset here, because KeyframeTriggerEvent clears it right after
				// this call.
				case "closed":
					AnimationPlayer.StartAnimation("closed");
					_open = false;
					if (Map != null)
						SetTileData(_closedTileData);
					break;
			}

			base.SetState(state, networkUpdate);
		}

		protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
		{
			if (e.TriggerString == "animationComplete")
			{
				// The finishing animation's name selects the final state. When "open" or "closed"
				// completes, the only effect is clearing _animating.
				if (AnimationPlayer.CurrentAnimation == "closing")
				{
					SetState("closed", true);
				}
				else if (AnimationPlayer.CurrentAnimation == "opening")
				{
					SetState("open", true);
				}

				_animating = false;
			}
		}

		public override void RightClicked(float globalMouseX, float globalMouseY)
		{
			// Clicks during an animation are ignored, so they can't reverse it midway. A
			// "locked-open" door has _open set, so a click starts closing it.
			if (_animating)
				return;

			if (!_open)
				SetState("opening", true);
			else
				SetState("closing", true);
		}
	}
}
