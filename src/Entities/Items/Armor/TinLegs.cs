/*
 * Tin leg armour: static texture names for the item, pelvis and leg segments go to the LegArmor
 * base, and the constructor then tags the item as TIN_LEGS.
 */
using Microsoft.Xna.Framework;
using SpaceGame.Types;
using SpaceGame.Items;


namespace SpaceGame.Entities.Items.Armor
{
	class TinLegs : LegArmor
	{
		static private string _itemName = "Tin Legs";
		static private InventoryItemType _itemType = InventoryItemType.TIN_LEGS;

		static private string _textureName = "tin_legs";
		static private string _pelvisTextureName = "tin_pelvis";
		static private string _frontUpperlegTextureName = "tin_thigh";
		static private string _backUpperlegTextureName = "tin_thigh";
		static private string _frontLowerlegTextureName = "tin_lowerleg";
		static private string _backLowerlegTextureName = "tin_lowerleg";
		
		/// <summary>
		/// Front and back legs share one thigh texture name and one lower-leg texture name.
		/// </summary>
		public TinLegs()
			: base( _textureName , _itemName, _pelvisTextureName, _frontUpperlegTextureName, _backUpperlegTextureName, _frontLowerlegTextureName, _backLowerlegTextureName )
		{
			this.NewInventoryItemType = _itemType;
		}
	}
}
