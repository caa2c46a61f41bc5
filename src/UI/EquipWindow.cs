/*
 * Drives an equipment window with twelve armor slots. It keeps one ArmorItem field per slot and a
 * rectangle per slot, with all rectangles relative to the window's top-left corner. Equip is the
 * main entry point: it puts a dropped armor item into the slot matching the item's own slot type,
 * but only when the drop point falls inside that slot's rectangle, and it sends any item already
 * there back to the player's inventory. Draw, takeEquippedItemAt, GetHoveringItem and IsEquipped
 * all read the same slot fields, and every hit test turns screen coordinates into window-local
 * ones by subtracting X and Y. The properties and ClearAllEquipment write the fields directly and
 * skip the equip and unequip calls made by Equip.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities;
using SpaceGame.Utils;
using SpaceGame.Items;

namespace SpaceGame.UI
{
    class EquipWindow : UIElement
    {

        private Texture2D _manCompiled;

        /// <summary>
        /// Each slot field holds the armor now in that slot, or null when the slot is empty. Equip,
        /// takeEquippedItemAt, ClearAllEquipment and the properties below are the only members here
        /// that change them.
        /// </summary>
        private ArmorItem _equippedHead;
        private ArmorItem _equippedTorso;
        private ArmorItem _equippedLegs;
        private ArmorItem _equippedFeet;
        private ArmorItem _equippedHands;
        private ArmorItem _equippedBack;
        private ArmorItem _equippedArms;
        private ArmorItem _equippedHat;
        private ArmorItem _equippedShirt;
        private ArmorItem _equippedPants;
        private ArmorItem _equippedShoes;
        private ArmorItem _equippedBelt;

        /// <summary>
        /// Slot rectangles in pixels, relative to the window origin (X, Y) and inside the 288 by
        /// 314 background region. With these starting values no two rectangles overlap, so a point
        /// picks at most one slot; the methods below rely on that when they scan slots in a fixed
        /// order. They are public and mutable, so changing one moves both the hit area and where
        /// the item is drawn.
        /// </summary>
        public Rectangle _equipHeadBounds = new Rectangle(122, 77, 44, 44);
        public Rectangle _equipTorsoBounds = new Rectangle(116, 131, 56, 56);
        public Rectangle _equipLegsBounds = new Rectangle(116, 198, 56, 56);
        public Rectangle _equipFeetBounds = new Rectangle(126, 265, 36, 36);
        public Rectangle _equipHandsBounds = new Rectangle(182, 198, 36, 36);
        public Rectangle _equipBackBounds = new Rectangle(76, 97, 36, 36);
        public Rectangle _equipArmBounds = new Rectangle(68, 144, 44, 44);
        public Rectangle _equipHatBounds = new Rectangle(235, 81, 34, 34);
        public Rectangle _equipShirtBounds = new Rectangle(231, 138, 42, 42);
        public Rectangle _equipPantsBounds = new Rectangle(231, 200, 42, 42);
        public Rectangle _equipShoesBounds = new Rectangle(236, 266, 34, 34);
        public Rectangle _equipBeltBounds = new Rectangle(183, 152, 34, 34);

        /// <summary>
        /// Window-local area of the minimize button, tested only by Touched.
        /// </summary>
        private Rectangle _minimizeButtonBounds = new Rectangle(245, 33, 16, 16);

        /// <summary>
        /// Uses the 288 by 314 region at the top-left of the equipment gump texture as the window
        /// background, placed at the given screen position.
        /// </summary>
        public EquipWindow(int posX, int posY)
            : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_equipment"), new Rectangle(0, 0, 288, 314))
        {
            this._manCompiled = ContentHandler.GetTexture("Animations/Man/_manCompiled");
        }

        /// <summary>
        /// Handles a click on the window; the only action taken here is closing the window through
        /// the minimize button.
        /// </summary>
        public override void Touched(float mouseX, float mouseY)
        {
            // The minimize rectangle is window-local, so the screen position is shifted by the
            // window origin. For example, a click at (360, 70) on a window at (100, 40) becomes
            // (260, 30).
            float localizedMouseX = mouseX - this.X;
            float localizedMouseY = mouseY - this.Y;

            //Minimize Gump
            if (GeomUtils.IsWithinBounds(localizedMouseX, localizedMouseY, this._minimizeButtonBounds))
            {
                // Takes the window off the HUD; the equipped slot fields are left as they are.
                SpaceGame._hud.RemoveElement(this);
            }
        }

        /// <summary>
        /// Tries to place an inventory item in the slot under the given screen point and returns
        /// true only if it was equipped. The item must be an ArmorItem, and the point must lie
        /// inside the rectangle for that item's own ArmorAttachmentSlot; otherwise nothing changes
        /// and the result is false. On success, any previous occupant is unequipped and returned to
        /// the player's inventory, the new item is stored and centered in the slot, and equipPlayer
        /// is called on it.
        /// </summary>
        public bool Equip(PlayerEntity playerEntity, InventoryItem inventoryItem, float screenMouseX, float screenMouseY)
        {
            // Non-armor items skip the switch and reach the final return false.
            if (inventoryItem is ArmorItem)
            {
                ArmorItem item = (ArmorItem)inventoryItem;

                // The item's slot type, not the point, decides which rectangle is tested. For
                // example, a HEAD item dropped on the torso rectangle enters the HEAD case, fails
                // the head bounds test, and returns false.
                ArmorAttachmentSlot slot = item.ArmorAttachmentSlot;

                switch (slot)
                {
                    case ArmorAttachmentSlot.HEAD:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHeadBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedHead != null)
                            {
                                // The old occupant is unequipped (passing false) before the new
                                // item's equipPlayer (passing true), so the player never has both
                                // applied at once. The old item then goes back into the inventory
                                // through AddItemRandom.
                                this._equippedHead.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedHead);
                            }

                            // The slot is replaced before placement and equipPlayer, so any code
                            // reached from equipPlayer already sees the new item in the slot.
                            this._equippedHead = item;

                            // Centers the item in the slot in window-local coordinates. For
                            // example, a 32 by 32 item gets LocalX = 122 + 44/2 - 32/2 = 128 and
                            // LocalY = 77 + 22 - 16 = 83.
                            item.LocalX = this._equipHeadBounds.X + this._equipHeadBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipHeadBounds.Y + this._equipHeadBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            // Returning here ends the method, so one drop equips at most one item.
                            return true;
                        }
                        // The point was outside the head rectangle; falls through to the final
                        // return false.
                        break;

                    // Follows the same swap, place and equip steps as HEAD, using the torso
                    // rectangle. A 32 by 32 item lands at local (116 + 28 - 16, 131 + 28 - 16) =
                    // (128, 143).
                    case ArmorAttachmentSlot.TORSO:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipTorsoBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedTorso != null)
                            {
                                this._equippedTorso.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedTorso);
                            }

                            this._equippedTorso = item;

                            item.LocalX = this._equipTorsoBounds.X + this._equipTorsoBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipTorsoBounds.Y + this._equipTorsoBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;


                    // HANDS uses the field _equippedHands and _equipHandsBounds; the public
                    // property for this slot is named Glove.
                    case ArmorAttachmentSlot.HANDS:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHandsBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedHands != null)
                            {
                                this._equippedHands.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedHands);
                            }
                            this._equippedHands = item;

                            item.LocalX = this._equipHandsBounds.X + this._equipHandsBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipHandsBounds.Y + this._equipHandsBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // LEGS maps to the property Leg. A 32 by 32 item lands at local (128, 210),
                    // directly below the torso slot.
                    case ArmorAttachmentSlot.LEGS:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipLegsBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedLegs != null)
                            {
                                this._equippedLegs.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedLegs);
                            }

                            this._equippedLegs = item;

                            item.LocalX = this._equipLegsBounds.X + this._equipLegsBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipLegsBounds.Y + this._equipLegsBounds.Height / 2 - item.Height / 2;


                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // FEET has a 36-pixel rectangle, so an item wider than 36 is centered but
                    // extends past it. A 40-pixel item gets LocalX = 126 + 18 - 20 = 124.
                    case ArmorAttachmentSlot.FEET:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipFeetBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedFeet != null)
                            {
                                this._equippedFeet.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedFeet);
                            }

                            this._equippedFeet = item;

                            item.LocalX = this._equipFeetBounds.X + this._equipFeetBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipFeetBounds.Y + this._equipFeetBounds.Height / 2 - item.Height / 2;


                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // BACK sits left of the head slot, at local x 76 to 112.
                    case ArmorAttachmentSlot.BACK:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBackBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedBack != null)
                            {
                                this._equippedBack.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedBack);
                            }

                            this._equippedBack = item;

                            item.LocalX = this._equipBackBounds.X + this._equipBackBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipBackBounds.Y + this._equipBackBounds.Height / 2 - item.Height / 2;


                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // ARMS is tested against _equipArmBounds, which has a singular name unlike its
                    // field _equippedArms.
                    case ArmorAttachmentSlot.ARMS:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipArmBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedArms != null)
                            {
                                this._equippedArms.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedArms);
                            }

                            this._equippedArms = item;

                            item.LocalX = this._equipArmBounds.X + this._equipArmBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipArmBounds.Y + this._equipArmBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // HAT and the slots after it (shirt, pants, shoes) form the right-hand column
                    // of rectangles, starting at local x 231 or later.
                    case ArmorAttachmentSlot.HAT:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHatBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedHat != null)
                            {
                                this._equippedHat.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedHat);
                            }

                            this._equippedHat = item;

                            item.LocalX = this._equipHatBounds.X + this._equipHatBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipHatBounds.Y + this._equipHatBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    case ArmorAttachmentSlot.SHIRT:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShirtBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedShirt != null)
                            {
                                this._equippedShirt.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedShirt);
                            }

                            this._equippedShirt = item;

                            item.LocalX = this._equipShirtBounds.X + this._equipShirtBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipShirtBounds.Y + this._equipShirtBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    case ArmorAttachmentSlot.PANTS:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipPantsBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedPants != null)
                            {
                                this._equippedPants.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedPants);
                            }

                            this._equippedPants = item;

                            item.LocalX = this._equipPantsBounds.X + this._equipPantsBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipPantsBounds.Y + this._equipPantsBounds.Height / 2 - item.Height / 2;

                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    case ArmorAttachmentSlot.SHOES:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShoesBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedShoes != null)
                            {
                                this._equippedShoes.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedShoes);
                            }

                            this._equippedShoes = item;

                            item.LocalX = this._equipShoesBounds.X + this._equipShoesBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipShoesBounds.Y + this._equipShoesBounds.Height / 2 - item.Height / 2;


                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;

                    // BELT is the last case. Any slot value not listed in this switch leaves it
                    // without a match and returns false.
                    case ArmorAttachmentSlot.BELT:
                        if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBeltBounds))
                        {
                            //If something already is here, put it back
                            if (this._equippedBelt != null)
                            {
                                this._equippedBelt.unEquipPlayer(playerEntity, false);
                                playerEntity.GetInventory().AddItemRandom(this._equippedBelt);
                            }
                            this._equippedBelt = item;

                            item.LocalX = this._equipBeltBounds.X + this._equipBeltBounds.Width / 2 - item.Width / 2;
                            item.LocalY = this._equipBeltBounds.Y + this._equipBeltBounds.Height / 2 - item.Height / 2;


                            item.equipPlayer(playerEntity, true);
                            return true;
                        }
                        break;
                }
            }
            // Reached for non-armor items, for a point outside the item's own slot rectangle, and
            // for unhandled slot types.
            return false;
        }

        /// <summary>
        /// Draws the background, then each occupied slot's item centered in its rectangle, in
        /// screen coordinates. The item parameter is not read here.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            // This method opens and closes its own sprite batch, so it must not be called while
            // the caller's batch is already between Begin and End; XNA throws in that case.
            spriteBatch.Begin();

            // The background is drawn first so that the item sprites drawn after it appear on top.
            spriteBatch.Draw(this._texture, new Vector2(this.X, this.Y), _spriteBounds, Color.White);

            //Now draw all the items
            if (this._equippedHead != null)
            {
                // The screen position is recomputed from the window origin, the slot rectangle and
                // the item size, instead of being read from LocalX and LocalY. Because of this,
                // items set through the properties also draw centered. Example: window at (100,
                // 50) with a 32 by 32 helmet gives (100 + 122 + 22 - 16, 50 + 77 + 22 - 16) =
                // (228, 133).
                spriteBatch.Draw(this._equippedHead.Texture, new Vector2((this.X + this._equipHeadBounds.X + this._equipHeadBounds.Width / 2 - this._equippedHead.Width / 2),
                                                                         (this.Y + this._equipHeadBounds.Y + this._equipHeadBounds.Height / 2 - this._equippedHead.Height / 2)), this._equippedHead.SpriteBounds, Color.White);
            }
            if (this._equippedTorso != null)
            {
                // Each slot uses the same centering formula with its own rectangle. The draw order
                // only matters if an oversized item spills into a neighbouring slot, where a later
                // draw covers an earlier one.
                spriteBatch.Draw(this._equippedTorso.Texture, new Vector2(this.X + this._equipTorsoBounds.X + this._equipTorsoBounds.Width / 2 - this._equippedTorso.Width / 2,
                                                                         this.Y + this._equipTorsoBounds.Y + this._equipTorsoBounds.Height / 2 - this._equippedTorso.Height / 2), this._equippedTorso.SpriteBounds, Color.White);
            }

            if (this._equippedLegs != null)
            {
                spriteBatch.Draw(this._equippedLegs.Texture, new Vector2(this.X + this._equipLegsBounds.X + this._equipLegsBounds.Width / 2 - this._equippedLegs.Width / 2,
                                                                         this.Y + this._equipLegsBounds.Y + this._equipLegsBounds.Height / 2 - this._equippedLegs.Height / 2), this._equippedLegs.SpriteBounds, Color.White);
            }

            if (this._equippedFeet != null)
            {
                spriteBatch.Draw(this._equippedFeet.Texture, new Vector2(this.X + this._equipFeetBounds.X + this._equipFeetBounds.Width / 2 - this._equippedFeet.Width / 2,
                                                                         this.Y + this._equipFeetBounds.Y + this._equipFeetBounds.Height / 2 - this._equippedFeet.Height / 2), this._equippedFeet.SpriteBounds, Color.White);
            }

            // Hands is drawn after feet, and belt is drawn last of all.
            if (this._equippedHands != null)
            {
                spriteBatch.Draw(this._equippedHands.Texture, new Vector2(this.X + this._equipHandsBounds.X + this._equipHandsBounds.Width / 2 - this._equippedHands.Width / 2,
                                                                         this.Y + this._equipHandsBounds.Y + this._equipHandsBounds.Height / 2 - this._equippedHands.Height / 2), this._equippedHands.SpriteBounds, Color.White);
            }

            if (this._equippedBack != null)
            {
                spriteBatch.Draw(this._equippedBack.Texture, new Vector2(this.X + this._equipBackBounds.X + this._equipBackBounds.Width / 2 - this._equippedBack.Width / 2,
                                                                         this.Y + this._equipBackBounds.Y + this._equipBackBounds.Height / 2 - this._equippedBack.Height / 2), this._equippedBack.SpriteBounds, Color.White);
            }

            if (this._equippedArms != null)
            {
                spriteBatch.Draw(this._equippedArms.Texture, new Vector2(this.X + this._equipArmBounds.X + this._equipArmBounds.Width / 2 - this._equippedArms.Width / 2,
                                                                         this.Y + this._equipArmBounds.Y + this._equipArmBounds.Height / 2 - this._equippedArms.Height / 2), this._equippedArms.SpriteBounds, Color.White);
            }

            if (this._equippedHat != null)
            {
                spriteBatch.Draw(this._equippedHat.Texture, new Vector2(this.X + this._equipHatBounds.X + this._equipHatBounds.Width / 2 - this._equippedHat.Width / 2,
                                                                         this.Y + this._equipHatBounds.Y + this._equipHatBounds.Height / 2 - this._equippedHat.Height / 2), this._equippedHat.SpriteBounds, Color.White);
            }

            if (this._equippedShirt != null)
            {
                spriteBatch.Draw(this._equippedShirt.Texture, new Vector2(this.X + this._equipShirtBounds.X + this._equipShirtBounds.Width / 2 - this._equippedShirt.Width / 2,
                                                                         this.Y + this._equipShirtBounds.Y + this._equipShirtBounds.Height / 2 - this._equippedShirt.Height / 2), this._equippedShirt.SpriteBounds, Color.White);
            }

            if (this._equippedPants != null)
            {
                spriteBatch.Draw(this._equippedPants.Texture, new Vector2(this.X + this._equipPantsBounds.X + this._equipPantsBounds.Width / 2 - this._equippedPants.Width / 2,
                                                                         this.Y + this._equipPantsBounds.Y + this._equipPantsBounds.Height / 2 - this._equippedPants.Height / 2), this._equippedPants.SpriteBounds, Color.White);
            }

            if (this._equippedShoes != null)
            {
                spriteBatch.Draw(this._equippedShoes.Texture, new Vector2(this.X + this._equipShoesBounds.X + this._equipShoesBounds.Width / 2 - this._equippedShoes.Width / 2,
                                                                         this.Y + this._equipShoesBounds.Y + this._equipShoesBounds.Height / 2 - this._equippedShoes.Height / 2), this._equippedShoes.SpriteBounds, Color.White);
            }

            if (this._equippedBelt != null)
            {
                spriteBatch.Draw(this._equippedBelt.Texture, new Vector2(this.X + this._equipBeltBounds.X + this._equipBeltBounds.Width / 2 - this._equippedBelt.Width / 2,
                                                                         this.Y + this._equipBeltBounds.Y + this._equipBeltBounds.Height / 2 - this._equippedBelt.Height / 2), this._equippedBelt.SpriteBounds, Color.White);
            }

            // Ends the batch started at the top of the method, which flushes the sprites queued
            // above.
            spriteBatch.End();
        }

        /// <summary>
        /// Returns true when the argument is held in any of the twelve slots, comparing each slot
        /// with ==. With a null argument, the result is true whenever at least one slot is empty.
        /// </summary>
        public bool IsEquipped(InventoryItem item)
        {
            if (this._equippedHead == item)
                return true;
            if (this._equippedTorso == item)
                return true;
            if (this._equippedLegs == item)
                return true;
            if (this._equippedBack == item)
                return true;
            if (this._equippedHands == item)
                return true;
            if (this._equippedFeet == item)
                return true;
            if (this._equippedArms == item)
                return true;
            if (this._equippedHat == item)
                return true;
            if (this._equippedShirt == item)
                return true;
            if (this._equippedPants == item)
                return true;
            if (this._equippedShoes == item)
                return true;
            if (this._equippedBelt == item)
                return true;
            return false;
        }

        /// <summary>
        /// Removes and returns the item whose slot rectangle contains the screen point, or null if
        /// the point hits no occupied slot. Only the slot field is cleared: unlike the swap in
        /// Equip, unEquipPlayer is not called and the item is not added to the inventory.
        /// </summary>
        public InventoryItem takeEquippedItemAt(float screenMouseX, float screenMouseY)
        {
            // Stays null if no occupied slot contains the point. An empty slot under the point
            // also leaves it null, because each test requires a non-null occupant.
            InventoryItem item = null;

            // All twelve tests run without returning early. Since the starting rectangles do not
            // overlap, at most one of them matches; if they were changed to overlap, a later match
            // would overwrite the item set by an earlier one.
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHeadBounds) && this._equippedHead != null)
            {
                item = this._equippedHead;
                this._equippedHead = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipTorsoBounds) && this._equippedTorso != null)
            {
                item = this._equippedTorso;
                this._equippedTorso = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipLegsBounds) && this._equippedLegs != null)
            {
                item = this._equippedLegs;
                this._equippedLegs = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipFeetBounds) && this._equippedFeet != null)
            {
                item = this._equippedFeet;
                this._equippedFeet = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHandsBounds) && this._equippedHands != null)
            {
                item = this._equippedHands;
                this._equippedHands = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBackBounds) && this._equippedBack != null)
            {
                item = this._equippedBack;
                this._equippedBack = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipArmBounds) && this._equippedArms != null)
            {
                item = this._equippedArms;
                this._equippedArms = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHatBounds) && this._equippedHat != null)
            {
                item = this._equippedHat;
                this._equippedHat = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShirtBounds) && this._equippedShirt != null)
            {
                item = this._equippedShirt;
                this._equippedShirt = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipPantsBounds) && this._equippedPants != null)
            {
                item = this._equippedPants;
                this._equippedPants = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShoesBounds) && this._equippedShoes != null)
            {
                item = this._equippedShoes;
                this._equippedShoes = null;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBeltBounds) && this._equippedBelt != null)
            {
                item = this._equippedBelt;
                this._equippedBelt = null;
            }

            // Returns null for a click on an empty slot, on the background, or outside the window.
            return item;
        }

        /// <summary>
        /// Hit test that takes a screen point and a window-local rectangle. It subtracts the window
        /// origin and uses strict inequalities, so points on the rectangle's edges do not count.
        /// </summary>
        private bool isPointWithinBounds(float mouseX, float mouseY, Rectangle bounds)
        {
            // Example: for the head rectangle (122, 77, 44, 44) on a window at (0, 0), x must be
            // greater than 122 and less than 166. A point at exactly x = 122 or x = 166 misses.
            if (mouseX - this.X > bounds.X && mouseX - this.X < bounds.X + bounds.Width &&
               mouseY - this.Y > bounds.Y && mouseY - this.Y < bounds.Y + bounds.Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the item in the slot under the screen point, or null if the point is over no
        /// slot or over an empty one.
        /// </summary>
        public InventoryItem GetHoveringItem(float screenMouseX, float screenMouseY)
        {
            //Cycle through all the items

            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHeadBounds))
            {
                // This returns as soon as the point is inside the head rectangle, even if the slot
                // is empty. Because the starting rectangles do not overlap, no other slot could
                // have matched anyway.
                return this._equippedHead;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipTorsoBounds))
            {
                return this._equippedTorso;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipLegsBounds))
            {
                return this._equippedLegs;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHandsBounds))
            {
                return this._equippedHands;
            }
            // Hands is tested before feet here, unlike in takeEquippedItemAt; with non-overlapping
            // rectangles the order does not change the result.
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipFeetBounds))
            {
                return this._equippedFeet;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBackBounds))
            {
                return this._equippedBack;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipArmBounds))
            {
                return this._equippedArms;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipHatBounds))
            {
                return this._equippedHat;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShirtBounds))
            {
                return this._equippedShirt;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipPantsBounds))
            {
                return this._equippedPants;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipShoesBounds))
            {
                return this._equippedShoes;
            }
            if (this.isPointWithinBounds(screenMouseX, screenMouseY, this._equipBeltBounds))
            {
                return this._equippedBelt;
            }

            // Reached only when the point is outside all twelve rectangles.
            return null;
        }

        /// <summary>
        /// Collects the occupied slots into a new list through the properties, in the order helmet,
        /// torso, leg, glove, foot, back, arms, hat, shirt, pants, shoes, belt. Empty slots are
        /// skipped.
        /// </summary>
        public List<InventoryItem> GetAllEquipment()
        {
            // A new list is built on every call, so callers can change it without affecting the
            // slots. With nothing equipped, the result is an empty list, not null.
            List<InventoryItem> items = new List<InventoryItem>();

            if (this.Helmet != null)
                items.Add(this.Helmet);
            if (this.Torso != null)
                items.Add(this.Torso);
            if (this.Leg != null)
                items.Add(this.Leg);
            if (this.Glove != null)
                items.Add(this.Glove);
            if (this.Foot != null)
                items.Add(this.Foot);
            if (this.Back != null)
                items.Add(this.Back);
            if (this.Arms != null)
                items.Add(this.Arms);
            if (this.Hat != null)
                items.Add(this.Hat);
            if (this.Shirt != null)
                items.Add(this.Shirt);
            if (this.Pants != null)
                items.Add(this.Pants);
            if (this.Shoes != null)
                items.Add(this.Shoes);
            if (this.Belt != null)
                items.Add(this.Belt);
            // The list has between zero and twelve entries, one per occupied slot.
            return items;
        }

        /// <summary>
        /// Empties all twelve slots through the property setters. No item is unequipped from the
        /// player or returned to the inventory here.
        /// </summary>
        public void ClearAllEquipment()
        {
            this.Helmet = null;
            this.Torso = null;
            this.Leg = null;
            this.Glove = null;
            this.Foot = null;
            this.Back = null;
            this.Arms = null;
            this.Hat = null;
            this.Shirt = null;
            this.Pants = null;
            this.Shoes = null;
            this.Belt = null;
        }

        /// <summary>
        /// Direct access to the head slot field. Like every property below, the setter skips
        /// equipPlayer, unEquipPlayer and the LocalX and LocalY placement done by Equip, and only
        /// stores the reference.
        /// </summary>
        public ArmorItem Helmet
        {
            get { return this._equippedHead; }
            set { this._equippedHead = value; }
        }

        public ArmorItem Torso
        {
            get { return this._equippedTorso; }
            set { this._equippedTorso = value; }
        }

        /// <summary>
        /// Leg reads and writes _equippedLegs, the slot tested against _equipLegsBounds.
        /// </summary>
        public ArmorItem Leg
        {
            get { return this._equippedLegs; }
            set { this._equippedLegs = value; }
        }

        /// <summary>
        /// Glove reads and writes _equippedHands, which is filled by the HANDS case in Equip.
        /// </summary>
        public ArmorItem Glove
        {
            get { return this._equippedHands; }
            set { this._equippedHands = value; }
        }

        /// <summary>
        /// Foot reads and writes _equippedFeet, which is filled by the FEET case; the separate
        /// Shoes property further below uses a different slot.
        /// </summary>
        public ArmorItem Foot
        {
            get { return this._equippedFeet; }
            set { this._equippedFeet = value; }
        }

        public ArmorItem Back
        {
            get { return this._equippedBack; }
            set { this._equippedBack = value; }
        }

        /// <summary>
        /// Arms reads and writes _equippedArms, which is drawn in the _equipArmBounds rectangle.
        /// </summary>
        public ArmorItem Arms
        {
            get { return this._equippedArms; }
            set { this._equippedArms = value; }
        }

        public ArmorItem Hat
        {
            get { return this._equippedHat; }
            set { this._equippedHat = value; }
        }

        public ArmorItem Shirt
        {
            get { return this._equippedShirt; }
            set { this._equippedShirt = value; }
        }

        public ArmorItem Pants
        {
            get { return this._equippedPants; }
            set { this._equippedPants = value; }
        }

        public ArmorItem Shoes
        {
            get { return this._equippedShoes; }
            set { this._equippedShoes = value; }
        }

        /// <summary>
        /// Belt is the last of the twelve properties and reads and writes _equippedBelt.
        /// </summary>
        public ArmorItem Belt
        {
            get { return this._equippedBelt; }
            set { this._equippedBelt = value; }
        }
    }
}
