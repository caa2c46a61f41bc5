/*
 * Scrolling list of recipes grouped under collapsible category header lines. The constructor
 * registers thirteen categories and adds a header line for each. AddRecipe inserts a recipe line
 * directly after its category header, or at the end when the category is unknown. ToggleCategory
 * and CollapseAllCategories show or hide the lines between a header and the next header. After
 * every change, DetermineValues finds each header's current line index again, so the index table
 * stays correct as lines shift.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Crafting;
using SpaceGame.Containers;
using SpaceGame.Entities;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Utils;
using Lidgren.Network;
using log4net;
using log4net.Config;


namespace SpaceGame.UI
{
    class RecipeBox : TextBox
    {
        private List<string> _categories = new List<string>();
        /// <summary>
        /// Runs parallel to _categories: entry j is the line index of category j's header,
        /// rewritten by DetermineValues.
        /// </summary>
        private List<int> _categoryIndexes = new List<int>();         

		public RecipeBox( Rectangle textBounds, Rectangle scrollUpButtonBounds, Rectangle scrollDownButtonBounds, Rectangle scrollBarBounds, Rectangle scrollBounds) : base ( textBounds,  scrollUpButtonBounds,  scrollDownButtonBounds,  scrollBarBounds,  scrollBounds )
        {
			AddCategory( "Melee Weapons" );
			AddCategory( "Ranged Weapons" );
			AddCategory( "Ammunition" );
			AddCategory( "Armor" );
			AddCategory( "Clothing" );
			AddCategory( "Tools" );
			AddCategory( "Containers" );
			AddCategory( "Gadgets" );
			AddCategory( "Lights" );
			AddCategory( "Explosives" );			
			AddCategory( "Cooking" );
			AddCategory( "Materials" );
			AddCategory( "Misc" );

			foreach( string category in _categories )
			{
				AddChatLine( category, true );
			}

		}

		public void AddRecipe( Recipe recipe )
		{
			ChatLine chatLine = new ChatLine( _spriteFont, recipe.Name, _textBounds.Width - _buffer );

			// Inserting right after the header puts the newest recipe first within its category
			// and marks that category expanded.
			if( _categories.Contains( recipe.Category ) )
			{
				int tempIndex = _categories.IndexOf( recipe.Category );
				int tempChatLineIndex = _categoryIndexes[tempIndex];
				ChatLine tempChatLine = _chatLines[tempChatLineIndex];
				tempChatLine.Expanded = true;
				_chatLines.Insert( tempChatLineIndex + 1, chatLine );
			}

			else
			{
				_chatLines.Add( chatLine );
			}
			
			// Needed after the insert: every header below the new line has moved down by one, and
			// stale indexes would point one line too early.
			DetermineValues();
        }

		private void AddCategory( string categoryName )
		{
			_categories.Add( categoryName );
			_categoryIndexes.Add( 0 );
			DetermineValues();
		}

		/// <summary>
		/// Expanded is set false just before each inner loop, so the else branch always runs and
		/// every line up to the next header is hidden.
		/// </summary>
		public void CollapseAllCategories()
		{
			foreach( string category in _categories )
			{
				int tempIndex = _categories.IndexOf( category );
				int tempChatLineIndex = _categoryIndexes[tempIndex];
				int totalChatLines = _chatLines.Count;
				ChatLine tempChatLine = _chatLines[tempChatLineIndex];
				tempChatLine.Expanded = false;

				for( int i = tempChatLineIndex + 1; i < totalChatLines; i++ )
				{
					ChatLine tempChatLine2 = _chatLines[i];
					// A header line marks where the current category ends.
					if( tempChatLine2.IsCategory ) break; //If there is another expandable option in the dropdown, don't touch it.

					if( tempChatLine.Expanded )
					{
						tempChatLine2.Hidden = false;
					}

					else
					{
						tempChatLine2.Hidden = true;
					}
				}
			}

			DetermineValues();
		}

		public void ToggleCategory( string categoryName )
		{
			int index = _categories.IndexOf( categoryName );

			// Unknown category names are ignored.
			if( index < 0 )
			{
				return;
			}

			int chatLineIndex = _categoryIndexes[index];
			int totalChatLines = _chatLines.Count;			
			ChatLine tempChatLine = _chatLines[chatLineIndex];
			// The header flips first, and its new state decides whether its lines are shown or
			// hidden.
			tempChatLine.Expanded = !tempChatLine.Expanded;		

			for( int i = chatLineIndex + 1; i < totalChatLines; i++ )
			{
				ChatLine tempChatLine2 = _chatLines[i];
				if( tempChatLine2.IsCategory ) break; //If there is another expandable option in the dropdown, don't touch it.

				if( tempChatLine.Expanded )
				{
					tempChatLine2.Hidden = false;
				}

				else
				{
					tempChatLine2.Hidden = true;
				}
			}

			DetermineValues();
		}

		/// <summary>
		/// Headers are found by matching text, so each category's index ends up as the last line
		/// whose string equals its name. The cost is lines times categories per call.
		/// </summary>
		public override void DetermineValues()
		{
			base.DetermineValues();
			int totalChatLines = _chatLines.Count;
			int totalCategories = _categories.Count;

			for( int i = 0; i < totalChatLines; i++ )
			{
				for( int j = 0; j < totalCategories; j++ )
				{					
					if( _chatLines[i].ChatString == _categories[j] )
					{
						_categoryIndexes[j] = i;
					}
				}
			}
		}

	}
}
