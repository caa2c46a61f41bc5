/*
 * Defines a small wall display that can attach to the background. It loads the wall_display_small
 * sprite bounds and reuses them for every attach state.
 */
using SpaceGame.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SpaceGame.Items;
using Microsoft.Xna.Framework.Input;
using Demina;
using SpaceGame.Network;
using Lidgren.Network;
using System.Data.SQLite;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using log4net;
using SpaceGame.Audio;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.Entities.Items.Consumables.Potions;
using SpaceGame.Effects;
using log4net.Config;
using SpaceGame.Utils;
using SpaceGame.Entities.Items.HeldItems.Guns;
using SpaceGame.Entities.Items.Tools;
using SpaceGame.Crafting;
using SpaceGame.Particles;
using SpaceGame.Entities.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechWallDisplaySmall : Placeable
    {
        public TechWallDisplaySmall()
            : base(0, 0, ContentHandler.GetItemTextureBounds("wall_display_small"))
        {
            this.Name = "Small Wall Display";
            this.Description = "An.";
            this.NewInventoryItemType = InventoryItemType.TECH_WALL_DISPLAY_SMALL;

            this.CanAttachBackground = true;

            // Every bounds variant is the same rectangle, so attaching or detaching never changes
            // the sprite area. In Placeable.IsAtPointInWorld the hit box therefore sits exactly at
            // X and Y, because the current and default widths match.
            _defaultBounds = this._spriteBounds;
            _attachedBackgroundBounds = this._spriteBounds;
            _attachedGroundBounds = this._spriteBounds;
            _attachedRight = this._spriteBounds;
            this._currentBounds = this._defaultBounds;
        }
    }
}
