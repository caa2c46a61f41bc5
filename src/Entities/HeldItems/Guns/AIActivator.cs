/*
 * A gadget the player holds to talk to the AI companion. Each primary-attack update checks the
 * player's AI entity, and only while that AI is inactive does it build a dialogue box from config
 * entry 6, queue it with the dialogue handler, point it at the player, give it a distressed
 * portrait and pass it to the AI's Say with a distressed state. Equipping does nothing, and the
 * only animation loaded is "hold", which reuses the wrist laser's default animation.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Particles;
using SpaceGame.Entities.Items;
using SpaceGame.Dialogue;
using SpaceGame.Items;

namespace SpaceGame.Entities.HeldItems.Guns
{
    class AIActivator : HeldItem
    {

        private static string _itemName = "meg_ai_HUD";
        private static string _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";


        public AIActivator() : base(_itemName)
        {
            Name = "AGIS Portable Holo-Emitter";
            Description = "Allows remote access to the Artificial General Intelligence System of the USS Hephaestus. In the event that the user loses communication with the Hephaestus, the portable holo-emitter's backup AI routines can be used, but he is very stupid, so you might be better off just throwing it away if you get stranded.";
            Category = "Gadget";
            // The HUD shows no ammo count for this item, since it has no ammo.
            DisplayHUDAmmo = false;

            NewInventoryItemType = InventoryItemType.AI_ACTIVATOR;

        }

        protected override void LoadAnimations() {

            AddAnimation("hold", ContentHandler.GetAnimation("Animations/Wrist Tool/wristlaser_default"));

        }

        public override void Equipped(PlayerEntity playerEntity) {
        }

        public override void PrimaryAttackUpdate(GameTime gameTime, PlayerEntity playerEntity) {

            // When the AI is active this method does nothing. While it stays inactive, every call
            // creates and queues another dialogue box.
            if(!playerEntity.AIEntity.IsActive) {


                DialogueData data = Config.GetDialogueData(6);

                DialogueBox dialogueBox = new DialogueBox(data);
                DialogueHandler.AddDialogue(dialogueBox);
                // The target is the static player entity, not the playerEntity argument.
                dialogueBox.SetTargetEntity(SpaceGame._playerEntity);
                dialogueBox.SetPortrait("AI_distressed", "AGIS");
                playerEntity.AIEntity.Say(AIEmotionalStateType.AI_DISTRESSED, dialogueBox);

            }
        }

        private void DetermineContext() {



        }

        /// <summary>
        /// No ammo, cooldown or state check applies, so an attack is allowed at any time.
        /// </summary>
        protected override bool AllowAttack(PlayerEntity playerEntity) {

            return true;
        }




    }
}
