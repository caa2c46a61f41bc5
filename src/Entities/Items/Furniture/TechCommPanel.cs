/*
 * A placeable communications panel that starts a powering sequence when used. Use only sets
 * _active; Update then fades in a powering overlay, then a powered overlay, at 3 alpha units per
 * second, about a third of a second each. Once both are opaque, a companion AIEntity is shown
 * once, turned toward the nearest player and given a dialogue box. When that dialogue dies, the
 * panel resets and fades both overlays out in reverse order. Draw layers the two overlays over the
 * base sprite and then draws the AI entity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Dialogue;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.Entities.Items.Furniture {
    class TechCommPanel : Placeable {
        private AIEntity _aiEntity;

        private bool _active;
        /// <summary>
        /// Ensures the AI and its dialogue are started only once per activation. It is cleared
        /// again when the dialogue dies.
        /// </summary>
        private bool _poppedAI;
        private float _poweringAlpha;
        private float _poweredAlpha;

        private Rectangle _poweringBounds;
        private Rectangle _poweredBounds;

        private DialogueBox _curDialogBox;

        public TechCommPanel() : base(0, 0, ContentHandler.GetItemTextureBounds("comm_panel_unpowered")) {
            Name = "Communications Panel";
            Description = "An.";

            NewInventoryItemType = InventoryItemType.TECH_COMM_PANEL;
            CanAttachBackground = true;

            // Every attachment mode uses the unpowered sprite's bounds.
            _defaultBounds = _spriteBounds;
            _attachedBackgroundBounds = _spriteBounds;
            _attachedGroundBounds = _spriteBounds;
            _attachedRight = _spriteBounds;
            _currentBounds = _defaultBounds;

            // The glow position set here is overwritten on every Update to follow the panel.
            _aiEntity = new AIEntity(null);
            _aiEntity._glowEmitPosition = new Vector2(0, 0);

            _poweringBounds = ContentHandler.GetItemTextureBounds("comm_panel_powering");
            _poweredBounds = ContentHandler.GetItemTextureBounds("comm_panel");
        }

        public override void Update(GameTime gameTime, Map map) {
            base.Update(gameTime, map);

            // The AI is repositioned every frame to follow the panel: 5 left of X or 30 right of
            // it depending on facing, and always 8 above Y.
            _aiEntity._glowEmitPosition.X = X + 15;
            _aiEntity._glowEmitPosition.Y = Y - 1;

            if(_aiEntity._facingLeft) {
                _aiEntity.X = X - 5;
                _aiEntity.Y = Y - 8;
            } else {
                _aiEntity.X = X + 30;
                _aiEntity.Y = Y - 8;
            }

            if(_active) {
                if(_poweringAlpha < 1.0f) {
                    // At 60 fps this adds about 0.05 per frame, so the overlay is opaque after
                    // about 20 frames. The clamp caps it at exactly 1.0f.
                    _poweringAlpha += (float)(gameTime.ElapsedGameTime.TotalSeconds) * 3;
                    if(_poweringAlpha > 1.0f) _poweringAlpha = 1.0f;
                }

                // The exact equality check works because the clamp above sets the value to exactly
                // 1.0f.
                if(_poweringAlpha == 1.0f && _poweredAlpha < 1.0f) {
                    _poweredAlpha += (float)(gameTime.ElapsedGameTime.TotalSeconds) * 3;
                    if(_poweredAlpha > 1.0f) _poweredAlpha = 1.0f;
                }

                if(_poweredAlpha == 1.0f && !_poppedAI) {
                    _poppedAI = true;
                    _aiEntity.IsActive = true;

                    //Find the nearest player
                    var playerList = _map.Players;
                    // Distance is measured from each player's X,Y to the panel's center. If there
                    // are no players, foundPlayer stays null and the AI keeps its current facing.
                    float shortestDistance = float.MaxValue;
                    PlayerEntity foundPlayer = null;
                    foreach(PlayerEntity curPlayer in playerList) {
                        float distance = GeomUtils.distance(curPlayer.X, curPlayer.Y, CurGlobalCenter.X, CurGlobalCenter.Y);
                        if(distance < shortestDistance) {
                            shortestDistance = distance;
                            foundPlayer = curPlayer;
                        }
                    }

                    //Point A.I. in direction of player
                    if(foundPlayer != null) {
                        if(foundPlayer.CurGlobalCenter.X > X + Width / 2) {
                            _aiEntity._facingLeft = false;
                        } else {
                            _aiEntity._facingLeft = true;
                        }
                    }

                    // Repeats the positioning so the AI appears on its new side in this same frame
                    // rather than the next.
                    if(_aiEntity._facingLeft) {
                        _aiEntity.X = X - 5;
                        _aiEntity.Y = Y - 8;
                    } else {
                        _aiEntity.X = X + 30;
                        _aiEntity.Y = Y - 8;
                    }

                    var dialogBox = new DialogueBox(Config.GetDialogueData(7));
                    _curDialogBox = dialogBox;
                    dialogBox.SetTargetEntity(_aiEntity);
                    dialogBox.SetPortrait("AI_normal", "A.G.I.S.");

                    _aiEntity.SetEmotionalState(AIEmotionalStateType.AI_NORMAL);

                    DialogueHandler.AddDialogue(dialogBox);

                    dialogBox.Update(gameTime);
                }

                //Handle dying
                if(_curDialogBox != null && _curDialogBox.IsDead) {
                    _active = false;
                    _poppedAI = false;
                    _curDialogBox = null;
                    _aiEntity.IsActive = false;
                }
            } else { //Shut down
                // Fades out in reverse order: the powered overlay goes first, and the powering
                // overlay starts fading only once the powered one reaches 0.
                if(_poweredAlpha > 0) {
                    _poweredAlpha -= (float)(gameTime.ElapsedGameTime.TotalSeconds) * 3;
                    if(_poweredAlpha <= 0) _poweredAlpha = 0;
                }

                if(_poweredAlpha == 0 && _poweringAlpha > 0) {
                    _poweringAlpha -= (float)(gameTime.ElapsedGameTime.TotalSeconds) * 3;
                    if(_poweringAlpha < 0) _poweringAlpha = 0;
                }
            }

            // The AI entity is updated every frame, whether or not it is active.
            _aiEntity.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition) {
            base.Draw(spriteBatch, screenGameFieldPosition);

            if(_poweringAlpha > 0) {
                // Each overlay is drawn slightly above the base sprite, 2 and 3 pixels up. Its
                // alpha scales Color.White, so 0.5 draws it half transparent.
                spriteBatch.Draw(ad, _pos - screenGameFieldPosition + new Vector2(0, -2), _poweringBounds, Color.White * _poweringAlpha);
            }

            if(_poweredAlpha > 0) {
                spriteBatch.Draw(ad, _pos - screenGameFieldPosition + new Vector2(0, -3), _poweredBounds, Color.White * _poweredAlpha);
            }

            _aiEntity.Draw(spriteBatch, screenGameFieldPosition, false);
        }

        public override void Use(PlayerEntity playerEntity) {
            base.Use(playerEntity);

            // Using the panel again while it is active does nothing, so a running sequence is not
            // restarted.
            if(!_active) {
                _active = true;
            }
        }
    }
}
