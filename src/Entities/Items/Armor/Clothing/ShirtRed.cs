/*
 * Red shirt clothing item: static texture names are passed to the ShirtClothing base, and the
 * constructor then tags the item as SHIRT_RED.
 */
using SpaceGame.Items;
using SpaceGame.Entities.Items.Materials;
using SpaceGame.Crafting;



namespace SpaceGame.Entities.Items.Armor.Clothing
{
	class ShirtRed : ShirtClothing
	{
		private static string _itemTextureName = "shirt_red";
		private static string _itemName = "Red Shirt";

		private static string _torsoTextureName = "shirt_red_torso";

		private static string _upperArmTextureName = "shirt_red_upperarm";
		private static string _forearmTextureName = null;

		private static InventoryItemType _itemType = InventoryItemType.SHIRT_RED;

		/// <summary>
		/// The same upper-arm name and the same null forearm name are passed for both arm pairs.
		/// </summary>
		public ShirtRed() : base( _itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName )
		{
			NewInventoryItemType = _itemType;
		}
	}
}
