using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceGame.UI.Menus
{
	/// <summary>
	/// One texture with three source rectangles: normal, hovered and pressed.
	/// </summary>
	class MenuButton
	{
		#region Fields

		private Texture2D _texture;
		private Rectangle _bounds;
		private Rectangle _highlightedBounds;
		/// <summary>
		/// Only the size of _bounds is used for hit testing. The highlighted and pressing
		/// rectangles only choose what is drawn.
		/// </summary>
		private Rectangle _pressingBounds;

		// Position of the button relative to parent Container. Use this to position buttons in a container.
		private Vector2 _localPosition;
		// Derived from the local position of the button plus the parent container's screen position. Used to actually draw this button. Bounds checking also checks against this position.
		private Vector2 _screenPosition;

		private bool _hovering;
		private bool _pressing;
		
		#endregion

		#region Constructors

		public MenuButton( Texture2D texture, Rectangle bounds, Rectangle highlightedBounds, Rectangle pressingBounds, Vector2 localPosition )
		{
			_texture = texture;
			_bounds = bounds;
			_highlightedBounds = highlightedBounds;
			_pressingBounds = pressingBounds;
			_localPosition = localPosition;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Must run each frame before Draw, since it recomputes the screen position and resets the
		/// hover and press state.
		/// </summary>
		public void Update( GameTime gameTime, Vector2 parentPosition )
		{
			_screenPosition = parentPosition + _localPosition;
			_hovering = false;
			_pressing = false;

			if( IsAtPoint( Input.ScreenMousePosition ) )
			{
				_hovering = true;
				// Pressing counts only while the mouse is over the button.
				if( Input.LeftMouseButtonDown )
				{
					_pressing = true;
				}
			}		
		}

		/// <summary>
		/// Used to find out if the button is at the given point. Useful for collider checking.
		/// </summary>
		/// <param name="position">The position to check against</param>
		/// <returns>True if point is within bounds of this button. False if point is outside of bounds of this button.</returns>
		public bool IsAtPoint( Vector2 position )
		{
			// Strict comparisons exclude the edges. For a button at X 100 with width 50, both X
			// 100 and X 150 are outside.
			if( position.X > _screenPosition.X && position.X < _screenPosition.X + _bounds.Width &&
				position.Y > _screenPosition.Y && position.Y < _screenPosition.Y + _bounds.Height )
			{
				return true;
			}

			else
			{
				return false;
			}
		}

		public void Draw( SpriteBatch spriteBatch )
		{
			Draw( spriteBatch, _hovering, _pressing );
		}

		/// <summary>
		/// Pressing takes precedence over hovering. This overload lets the caller supply both
		/// states instead of the mouse ones.
		/// </summary>
		public void Draw( SpriteBatch spriteBatch, bool isSelected, bool isPressing )
		{
			if( isPressing)
			{
				spriteBatch.Draw ( _texture, _screenPosition, _pressingBounds, Color.White ); //Pressing
			}
			else if( isSelected )
			{
				spriteBatch.Draw ( _texture, _screenPosition, _highlightedBounds, Color.White ); //Hover
			}
			
			else
			{
				spriteBatch.Draw ( _texture, _screenPosition, _bounds, Color.White ); //Normal
			}	
		}

		#endregion

		#region Get/Set

		/// <summary>
		/// Takes effect on the next Update, where the screen position is rebuilt.
		/// </summary>
		public void SetLocalPosition( Vector2 localPosition )
		{
			_localPosition = localPosition;
		}

		public Vector2 GetLocalPosition()
		{
			return _localPosition;
		}

		#endregion
	}
}
