/*
 * Glove armor that gives the player an extra derived held item, an EnergyCharge, while it is worn.
 * Each glove creates its charge once. Equipping puts the glove in the glove slot, swaps the
 * front-hand graphic, runs the base equip, and then adds the charge unless the player already has
 * it. Unequipping clears the slot, runs the base unequip and removes that same instance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Items;
using SpaceGame.Entities.Items.HeldItems.Guns.EnergyWeapons;

namespace SpaceGame.Entities.Items.Armor
{
    class EnergyGlove : ArmorItem
    {
        static string _textureName = "energy_glove";
        static string _equipPosition = "glove";
        EnergyCharge _energyCharge;

        public EnergyGlove()
            : base(ContentHandler.GetItemTextureBounds("energyglove"), _equipPosition, "Energy Gloves", true)
        {
            this.Name = "Energy Gloves";
            this.Description = "Grants the Energy Charge gadget ability. You love how good it is.";
            this.NewInventoryItemType = InventoryItemType.ENERGY_GLOVE;
            this.ArmorAttachmentSlot = ArmorAttachmentSlot.HANDS;

            _energyCharge = new EnergyCharge();
        }

        public override void equipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.EquipArmor(this,EquipSlot.GLOVE);
            playerEntity.EquipGraphic("frontHand", _textureName);
            base.equipPlayer(playerEntity, notifyNetwork);

            // This check stops repeated equips from adding the same EnergyCharge a second time.
            if (!playerEntity.getDerivedWeapons().Contains(_energyCharge))
            {
                playerEntity.AddDerivedHeldItem(_energyCharge);
            }
        }

        public override void unEquipPlayer(PlayerEntity playerEntity, bool notifyNetwork)
        {
            playerEntity.UnequipSlot(EquipSlot.GLOVE);
            base.unEquipPlayer(playerEntity, notifyNetwork);
            playerEntity.RemoveDerivedHeldItem(_energyCharge);
        }
    }
}
