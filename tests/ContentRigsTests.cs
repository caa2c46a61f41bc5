/*
 * Drives the player's and a sword's rigs with the started game's content. The player is drawn once
 * per armour piece and once per combination of skin colour, hair colour and face. The draw test
 * has no assertions, so it passes as long as no equip or DrawPlayer call throws. The sword's
 * attack is started and then stepped frame by frame until it falls back to its hold animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Weapons.Melee.Swords;
using Xunit;

namespace SpaceGame.Tests
{
    /// <summary>
    /// The rigs of Content/ (Content/Rigs/) as the game's code plays and draws them.
    /// </summary>
    [Collection(StartedGameCollection.Name)]
    public class ContentRigsTests
    {
        private readonly StartedGame _game;

        public ContentRigsTests(StartedGame game)
        {
            _game = game;
        }

        private static GameTime Frame()
        {
            // A 33 ms step, about one frame at 30 per second; the total time is left at zero.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(33));
        }

        [Fact]
        public void ThePlayerDrawsInEachPieceOfArmourAndClothingAndWithEachLook()
        {
            // Every piece is drawn on its bones from the regions of the player's default animation,
            // as are the skin, head, hair and facial hair of each colour and face.
            PlayerEntity player = new PlayerEntity(0, 0, 37, 112);
            SpriteBatch spriteBatch = new SpriteBatch(_game.Game.GraphicsDevice);
            Vector2 screen = Vector2.Zero;
            // Every item type is built and only the ArmorItem ones are kept. Each piece is
            // equipped onto the same player and drawn at once.
            foreach (InventoryItemType type in Enum.GetValues(typeof(InventoryItemType)))
            {
                ArmorItem armor = InventoryItemHandler.GetNewItemByItemType(type) as ArmorItem;
                if (armor != null)
                {
                    armor.equipPlayer(player, false);
                    player.DrawPlayer(ref spriteBatch, ref screen, true, true);
                }
            }
            foreach (SkinColor skinColor in Enum.GetValues(typeof(SkinColor)))
            {
                foreach (HairColor hairColor in Enum.GetValues(typeof(HairColor)))
                {
                    // The faces of the character menu.
                    foreach (string face in new[] { "var_0", "var_1", "var_2" })
                    {
                        // All three setters run before each draw, so every colour and face
                        // combination is drawn once.
                        player.SetSkinColor(skinColor);
                        player.SetHairColor(hairColor);
                        player.SetFaceVariation(face);
                        player.DrawPlayer(ref spriteBatch, ref screen, true, true);
                    }
                }
            }
        }

        [Fact]
        public void ASwingTakesTheAttackPostureAndEndsBackOnHold()
        {
            IronSword sword = new IronSword();
            // The attack is started on the sword, and the hold player it exposes is the one
            // stepped below.
            sword.PlayAnimation("primaryAttack", 1f);

            // After a single frame the sword must already report its attack posture and still be
            // playing the attack.
            sword.GetHoldAnimationPlayer().Update(Frame());
            Assert.True(sword.AttackPosture);
            Assert.Equal("primaryAttack", sword.GetHoldAnimationPlayer().CurrentAnimation);

            // Thirty 33 ms frames, about a second, must be enough for the attack to finish and
            // return to hold.
            for (int i = 0; i < 30; i++)
            {
                sword.GetHoldAnimationPlayer().Update(Frame());
            }
            Assert.Equal("hold", sword.GetHoldAnimationPlayer().CurrentAnimation);
        }
    }
}
