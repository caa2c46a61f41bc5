/*
 * Runs a smelting furnace window with four drop areas: material, additive, fuel and result. Each
 * Update looks for a recipe in Config._smeltingRecipes that matches the material and additive
 * contents. It enables the smelt button only when such a recipe exists and a fuel item with
 * FuelValue above zero is present. While fuel burns, Update drains it and advances the running
 * recipe. On completion it removes the inputs, adds or stacks the result, and restarts at once if
 * the inputs still match. Pressing the button burns one fuel unit and starts the recipe. Draw
 * renders the overlay, fuel bar and progress bar from the state Update leaves.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.XML;
using SpaceGame.Utils;
using SpaceGame.UI.Gumps;

namespace SpaceGame.UI {
    class GUMP_SmeltingFurnace : PrefabGump {
        private static string _spriteSheetPath = "SpriteSheets/UISpriteSheet_new";
        private static string _spriteSheetMapPath = "SpriteSheets/UISpriteSheetMap_new";
        private static Texture2D _uiTexture;
        private SubContainer _primaryMaterialSC;
        private SubContainer _additiveSC;
        private SubContainer _fuelSC;
        private SubContainer _resultSC;
        /// <summary>
        /// Order matters: moveItem and CanDropAt use the first container whose bounds contain the
        /// cursor.
        /// </summary>
        private List<SubContainer> _itemSubContainers = new List<SubContainer>();
        /// <summary>
        /// The minimize button area is in gump-local coordinates; Touched closes the gump when it
        /// is hit.
        /// </summary>
        private Rectangle _minimizeButtonBounds = new Rectangle(233, 33, 16, 16);
        private GraphicalButton _smeltButton;

        /// <summary>
        /// Source rectangles in the compiled sprite sheet, loaded by the constructor.
        /// </summary>
        private Rectangle _overlay0Bounds = new Rectangle();

        private Rectangle _fuelIndicatorTopBounds = new Rectangle();
        private Rectangle _fuelIndicatorMiddleBounds = new Rectangle();

        private Rectangle _progressIndicatorMiddleBounds = new Rectangle();

        private Texture2D _spritesTexture;
        /// <summary>
        /// Set by ConsumeFuel. Cleared when _fuelRemaining reaches zero and either no recipe is
        /// running or no further fuel unit can be taken.
        /// </summary>
        private bool _burningFuel;
        /// <summary>
        /// Ranges from 0 to 1. While burning it pulses between _overlayActiveMinAlpha and 1;
        /// otherwise it fades to 0.
        /// </summary>
        private float _overlayAlpha;
        private float _overlayActiveMinAlpha = .75f;
        /// <summary>
        /// True while the pulse is fading down toward _overlayActiveMinAlpha; false while it rises
        /// toward 1.
        /// </summary>
        private bool _overlayBounce;
        /// <summary>
        /// Starts at the consumed item's FuelValue and drops by _fuelDrainRatePerSecond each
        /// second. For example, a FuelValue of 5 burns for 20 seconds at 0.25 per second.
        /// </summary>
        private float _fuelRemaining;
        /// <summary>
        /// Holds the FuelValue of the last consumed unit and serves as the denominator of the fuel
        /// bar in Draw.
        /// </summary>
        private float _curFuelMax;
        private SmeltingRecipe _curRecipe;
        /// <summary>
        /// _curProgressTime counts seconds toward _totalProgressTime, the recipe's processing time.
        /// _progressPercent is their ratio, from 0 to 1, and drives the progress bar.
        /// </summary>
        private float _curProgressTime = 0f;
        private float _totalProgressTime = 0f;
        private float _progressPercent = 0f;
        private float _fuelDrainRatePerSecond = .25f;
        private Color _textColor = new Color(255, 102, 0);

        public GUMP_SmeltingFurnace(int posX, int posY) : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_refinement_smelt")) {
            _uiTexture = ContentHandler.GetTexture(_spriteSheetPath);

            // The sub-container rectangles are gump-local pixels and double as the drop and clamp
            // areas.
            _primaryMaterialSC = new SubContainer(new Rectangle(68, 47, 50, 50));
            _additiveSC = new SubContainer(new Rectangle(138, 47, 50, 50));
            _fuelSC = new SubContainer(new Rectangle(183, 131, 50, 50));
            _resultSC = new SubContainer(new Rectangle(88, 217, 80, 44));

            _itemSubContainers.Add(_primaryMaterialSC);
            _itemSubContainers.Add(_additiveSC);
            _itemSubContainers.Add(_fuelSC);
            _itemSubContainers.Add(_resultSC);

            _spritesTexture = ContentHandler.GetTexture("SpriteSheets/Gumps/gump_refinement_smeltCompiled");
            _overlay0Bounds = ContentHandler.GetCompiledRectangle("SpriteSheets/Gumps/gump_refinement_smeltMap", "working_overlay_0");
            _fuelIndicatorTopBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/Gumps/gump_refinement_smeltMap", "fuelIndicatorTop");
            _fuelIndicatorMiddleBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/Gumps/gump_refinement_smeltMap", "fuelIndicatorMiddle");
            // Draw stretches a one-pixel-high row of the bar graphic to the bar height. Shifting
            // down by one skips the first row, and height 1 takes just that row.
            _fuelIndicatorMiddleBounds.Y += 1;
            _fuelIndicatorMiddleBounds.Height = 1;

            _progressIndicatorMiddleBounds = ContentHandler.GetCompiledRectangle("SpriteSheets/Gumps/gump_refinement_smeltMap", "smelting_progress_bar");
            // The progress bar uses the same one-pixel-row slice as the fuel bar.
            _progressIndicatorMiddleBounds.Y += 1;
            _progressIndicatorMiddleBounds.Height = 1;

            _smeltButton = new GraphicalButton(new Vector2(108, 170),
                "SpriteSheets/Gumps/gump_refinement_smeltCompiled", "SpriteSheets/Gumps/gump_refinement_smeltMap", 
                "smelt_up_inactive", "smelt_down_inactive", "smelt_up", "smelt_down");

            _smeltButton.Pressed += new ButtonPressedHandler(SmeltButtonPressed);
        }

        public override void Update(GameTime gameTime, Hud hud) {
            base.Update(gameTime, hud);

            // The button is positioned relative to the gump's current screen position.
            _smeltButton.UpdateNew(gameTime, base.X, base.Y);

            bool isValidBurnNeeded = false;
            bool hasFuel = false;

            // Repeats the IsFuelValid test: any fuel item with FuelValue above zero counts.
            if (_fuelSC.Contents.Count > 0) {
                foreach (InventoryItem item in _fuelSC.Contents) {
                    if (item.FuelValue > 0) {
                        hasFuel = true;
                        break;
                    }
                }
            }

            // Computed once per frame. It is used both to enable the button and to check that the
            // running recipe still matches the current contents.
            SmeltingRecipe matchingRecipe = GetMatchingRecipe();

            if (hasFuel && matchingRecipe != null) {
                isValidBurnNeeded = true;
            }

            if (isValidBurnNeeded) {
                _smeltButton.Active = true;
            } else {
                _smeltButton.Active = false;
            }

            // The alpha changes by 0.5 per second. A swing between 0.75 and 1 takes half a second
            // each way, and a full fade from 1 to 0 after burning stops takes two seconds.
            if (_burningFuel) {
                if (_overlayBounce) {
                    if (_overlayAlpha > _overlayActiveMinAlpha) {
                        _overlayAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * .5f;
                        if (_overlayAlpha <= _overlayActiveMinAlpha) {
                            _overlayAlpha = _overlayActiveMinAlpha;
                            _overlayBounce = false;
                        }
                    } else {
                        _overlayBounce = false;
                    }
                } else {
                    if (_overlayAlpha < 1d) {
                        _overlayAlpha += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * .5f;
                        if (_overlayAlpha >= 1f) {
                            _overlayAlpha = 1.0f;
                            _overlayBounce = true;
                        }
                    }
                }
            } else {
                if (_overlayAlpha > 0d) {
                    _overlayAlpha -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * .5f;
                    if (_overlayAlpha < 0d) {
                        _overlayAlpha = 0f;
                    }
                }
            }

            if (_burningFuel) {
                _fuelRemaining -= (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0) * _fuelDrainRatePerSecond;

                // When a unit burns out during a recipe, the next fuel unit is taken so smelting
                // continues. With no fuel left, ConsumeFuel leaves _fuelRemaining at or below zero
                // and burning stops. With no recipe running, fuel is not replenished.
                if (_fuelRemaining <= 0) {
                    if (_curRecipe == null) {
                        _burningFuel = false;
                    } else {
                        // ConsumeFuel replaces _fuelRemaining with the new unit's FuelValue, so
                        // any overshoot below zero from this frame is not carried over.
                        ConsumeFuel();

                        if (_fuelRemaining <= 0) {
                            _burningFuel = false;
                        }
                    }
                }
            }

            if (_curRecipe != null) {
                //check matching recipe, if not match, null _curRecipe, progresstime, totaltime.
                if (matchingRecipe != _curRecipe) {
                    _curRecipe = null;
                    _curProgressTime = 0;
                    _totalProgressTime = 0;
                    _progressPercent = 0;
                    return;
                }

                // Progress is discarded, not paused, when fuel runs out.
                if (!_burningFuel) {
                    _curRecipe = null;
                    _curProgressTime = 0;
                    _totalProgressTime = 0;
                    _progressPercent = 0;
                    return;
                }

                // Example: with a processing time of 3 seconds, 1.5 seconds of frames gives
                // _progressPercent 0.5.
                _curProgressTime += (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f);
                if (_curProgressTime >= _totalProgressTime) {
                    _curProgressTime = _totalProgressTime;
                    CompleteCurRecipe();

                    // The next batch starts only if the leftover inputs still satisfy a recipe.
                    // StartRecipe zeroes the progress, so the bar restarts from empty.
                    SmeltingRecipe matchingRecipe2 = GetMatchingRecipe();
                    if (matchingRecipe2 != null) {
                        StartRecipe(matchingRecipe2);
                    }
                }

                // In a frame where a recipe completes and nothing new starts, this yields 1. Next
                // frame _curRecipe no longer matches and the state is reset.
                _progressPercent = _curProgressTime / _totalProgressTime;
            }
        }

        /// <summary>
        /// Removes the recipe's inputs and credits its output. It is called only from Update once
        /// progress reaches the processing time.
        /// </summary>
        private void CompleteCurRecipe() {
            int remainingRequiredQuantity = _curRecipe._requiredMaterialQuantity;
            int remainingAdditiveQuantity = _curRecipe._additiveMaterialQuantity;

            int count = _primaryMaterialSC.Contents.Count;
            // Walks backwards so removing an item does not shift the entries still to be visited.
            // Stacks are taken whole until the need is met, then the last one is reduced. Example:
            // need 5 with stacks 3 and 4; the 4-stack, visited first, is removed (1 left), then
            // the 3-stack becomes 2.
            for (int i = count - 1; i >= 0; i--) {
                InventoryItem item = _primaryMaterialSC.Contents[i];

                if (item.NewInventoryItemType == _curRecipe._requiredMaterial) {
                    if (item.Amount > remainingRequiredQuantity) {
                        item.Amount -= remainingRequiredQuantity;
                        remainingRequiredQuantity = 0;
                    } else {
                        remainingRequiredQuantity -= item.Amount;
                        // Removes the item both from the gump's own item set and from the
                        // sub-container.
                        RemoveItem(item);
                        _primaryMaterialSC.RemoveItem(item);
                    }
                }

                if (remainingRequiredQuantity <= 0) {
                    break;
                }
            }

            int count2 = _additiveSC.Contents.Count;
            // Uses the same backward partial-stack removal for the additive. When a recipe matched
            // with the additive area empty, this loop has nothing to visit.
            for (int i = count2 - 1; i >= 0; i--) {
                InventoryItem item = _additiveSC.Contents[i];
                if (item.NewInventoryItemType == _curRecipe._additiveMaterial) {
                    if (item.Amount > remainingAdditiveQuantity) {
                        item.Amount -= remainingAdditiveQuantity;
                        remainingAdditiveQuantity = 0;
                    } else {
                        remainingAdditiveQuantity -= item.Amount;
                        RemoveItem(item);
                        _additiveSC.RemoveItem(item);
                    }
                }

                if (remainingAdditiveQuantity <= 0) {
                    break;
                }
            }

            bool foundExistingItem = false;
            // Output is stacked onto the first result item of the same type, if there is one.
            foreach (InventoryItem item in _resultSC.Contents) {
                if (item.NewInventoryItemType == _curRecipe._result) {
                    item.Amount += _curRecipe._resultQuantity;
                    foundExistingItem = true;
                    break;
                }
            }

            if (!foundExistingItem) {
                // Otherwise a new item is placed at a random spot inside the result area.
                // Random.Next's upper bound is exclusive, so the item's right and bottom edges
                // stay inside the area.
                InventoryItem earnedItem = InventoryItemHandler.GetNewItemByItemType(_curRecipe._result);
                earnedItem.Amount = _curRecipe._resultQuantity;
                earnedItem.LocalX = MathUtils.random.Next(_resultSC.X, _resultSC.X + _resultSC.Width - earnedItem.Width);
                earnedItem.LocalY = MathUtils.random.Next(_resultSC.Y, _resultSC.Y + _resultSC.Height - earnedItem.Height);

                this.AddItem(earnedItem);
                _resultSC.AddItem(earnedItem);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, InventoryItem item) {
            base.Draw(spriteBatch, item);

            // Opens its own batch after base.Draw and closes it at the end, so these sprites draw
            // over the gump background.
            spriteBatch.Begin();

            _smeltButton.Draw(spriteBatch, base.X, base.Y);

            if (_overlayAlpha > 0) {
                spriteBatch.Draw(_spritesTexture, new Vector2(base.X + 97, base.Y + 124), _overlay0Bounds, Color.White * _overlayAlpha);
            }

            if (_fuelRemaining > 0) {
                //46 max.
                int max = 46;
                // The bar is up to 46 pixels tall and grows upward from a bottom edge at Y+173.
                // For example, 2.5 fuel left of 5 gives 23 pixels starting at Y+150. The top cap
                // is drawn just above that point.
                int indicatorHeight = (int)(max * (_fuelRemaining / _curFuelMax));
                spriteBatch.Draw(_spritesTexture, new Vector2(base.X + 47, base.Y + (173 - indicatorHeight)), _fuelIndicatorMiddleBounds, Color.White, 0, Vector2.Zero, new Vector2(1, indicatorHeight), SpriteEffects.None, 0);
                spriteBatch.Draw(_spritesTexture, new Vector2(base.X + 47, base.Y + (173 - indicatorHeight) - _fuelIndicatorTopBounds.Height), _fuelIndicatorTopBounds, Color.White);
            }

            if (_progressPercent > 0) {
                int max = 28;
                // The progress bar is up to 28 pixels tall, with its bottom at Y+159. For example,
                // 0.5 progress draws 14 pixels from Y+145.
                int indicatorHeight = (int)(max * _progressPercent);
                spriteBatch.Draw(_spritesTexture, new Vector2(base.X + 125, base.Y + (131 + max - indicatorHeight)), _progressIndicatorMiddleBounds, Color.White, 0, Vector2.Zero, new Vector2(1, indicatorHeight), SpriteEffects.None, 0);
            }

            Graphics.DrawStrokedString(spriteBatch, "Material", new Vector2(base.X + 71, base.Y + 46), _textColor);
            Graphics.DrawStrokedString(spriteBatch, "Additive", new Vector2(base.X + 143, base.Y + 46), _textColor);
            Graphics.DrawStrokedString(spriteBatch, "Fuel", new Vector2(base.X + 196, base.Y + 130), _textColor);
            Graphics.DrawStrokedString(spriteBatch, "Result", new Vector2(base.X + 111, base.Y + 216), _textColor);

            spriteBatch.End();
        }

        /// <summary>
        /// Returns the first recipe, in config order, matching the two containers. Each container
        /// must hold a single item type, and amounts are summed across its stacks. An empty
        /// material area never matches. An empty additive area matches only recipes whose additive
        /// is NULL, and a filled one matches only recipes needing that additive. Quantities only
        /// have to reach the requirement; for example, 7 units against a requirement of 5 match and
        /// leave 2 after completion.
        /// </summary>
        private SmeltingRecipe GetMatchingRecipe() {
            SmeltingRecipe matchingRecipe = null;

            bool hasMaterial1 = false;
            bool hasMaterial2 = false;

            //material1 details
            InventoryItemType material1Type = InventoryItemType.NULL; //store this for comparison vs recipes.
            InventoryItemType material2Type = InventoryItemType.NULL;

            int material1Quantity = 0; //will compare this to the recipe amount.
            int material2Quantity = 0;

            bool is1ItemTypeSame = false;
            bool is2ItemTypeSame = false;

            if (_primaryMaterialSC.Contents.Count > 0) {
                hasMaterial1 = true;
                // The single-type flag starts true only when there are materials, so an empty
                // material area fails the check below. The additive flag starts true
                // unconditionally, because an empty additive area is allowed.
                is1ItemTypeSame = true;

                foreach (InventoryItem item in _primaryMaterialSC.Contents) {
                    if (material1Type == InventoryItemType.NULL) {
                        material1Type = item.NewInventoryItemType;
                        material1Quantity += item.Amount;
                    } else {
                        if (material1Type == item.NewInventoryItemType) {
                            material1Quantity += item.Amount;
                        } else {
                            is1ItemTypeSame = false;
                        }
                    }
                }
            }

            is2ItemTypeSame = true;
            if (_additiveSC.Contents.Count > 0) {
                hasMaterial2 = true;
                foreach (InventoryItem item in _additiveSC.Contents) {
                    if (material2Type == InventoryItemType.NULL) {
                        material2Type = item.NewInventoryItemType;
                        material2Quantity += item.Amount;
                    } else {
                        if (material2Type == item.NewInventoryItemType) {
                            material2Quantity += item.Amount;
                        } else {
                            is2ItemTypeSame = false;
                        }
                    }
                }
            }

            //first, we have to check the composition and see if there are item types that don't match
            if (is1ItemTypeSame) {
                if (is2ItemTypeSame) {
                    if (hasMaterial1) {
                        foreach (SmeltingRecipe recipe in Config._smeltingRecipes) {
                            if (recipe._requiredMaterial == material1Type && material1Quantity >= recipe._requiredMaterialQuantity) {
                                //material 1 passed. need to check material 2.
                                if (hasMaterial2) {
                                    if (recipe._additiveMaterial == material2Type && material2Quantity >= recipe._additiveMaterialQuantity) {
                                        matchingRecipe = recipe;
                                        break;
                                    } else {
                                        continue;
                                    }
                                } else {
                                    if (recipe._additiveMaterial == InventoryItemType.NULL) {
                                        matchingRecipe = recipe;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return matchingRecipe;
        }

        /// <summary>
        /// If nothing is burning, fuel is consumed only when a recipe also matches, so pressing
        /// never wastes fuel. Then, if burning, the recipe starts; pressing again while a recipe
        /// runs restarts it at zero progress.
        /// </summary>
        private void SmeltButtonPressed(object sender, EventArgs e) {
            SmeltingRecipe matchingRecipe = GetMatchingRecipe();

            if (!_burningFuel) {
                bool _isNewFuelValid = IsFuelValid();
                if (_isNewFuelValid) {
                    if (matchingRecipe != null) {
                        ConsumeFuel();
                    }
                }
            }

            if (_burningFuel) {
                if (matchingRecipe != null) {
                    StartRecipe(matchingRecipe);
                }
            }
        }

        /// <summary>
        /// Resets progress and takes the total time from the recipe. Update advances progress only
        /// while _curRecipe is non-null.
        /// </summary>
        private void StartRecipe(SmeltingRecipe matchingRecipe) {
            this._curRecipe = matchingRecipe;
            _curProgressTime = 0;
            _totalProgressTime = _curRecipe._processingTime;
            _progressPercent = 0;
        }

        private bool IsFuelValid() {
            foreach (InventoryItem item in _fuelSC.Contents) {
                if (item.FuelValue > 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches from the end and takes one unit from the first fuel item found: it decrements
        /// the stack or removes the last unit. If no fuel item exists, the burn state is left
        /// unchanged.
        /// </summary>
        private void ConsumeFuel() {
            int count = _fuelSC.Contents.Count;
            for (int i = count - 1; i >= 0; i--) {
                InventoryItem item = _fuelSC.Contents[i];
                if (item.FuelValue > 0) {
                    if (item.Amount > 1) {
                        item.Amount -= 1;
                    } else {
                        _fuelSC.RemoveItem(item);
                        RemoveItem(item);
                    }

                    // The FuelValue is read after removal and becomes both the remaining amount
                    // and the bar's maximum.
                    _fuelRemaining = item.FuelValue;
                    _curFuelMax = _fuelRemaining;
                    _burningFuel = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Converts to gump-local coordinates; only the minimize area reacts.
        /// </summary>
        public override void Touched(float mouseX, float mouseY) {
            float localMouseX = mouseX - base.X;
            float localMouseY = mouseY - base.Y;

            if (GeomUtils.IsWithinBounds(localMouseX, localMouseY, _minimizeButtonBounds)) {
                SpaceGame._hud.RemoveElement(this);
            }
        }

        /// <summary>
        /// The target container is chosen from the current mouse position, not from localX/localY.
        /// If the cursor is over no container, the item keeps the given position and joins no
        /// sub-container.
        /// </summary>
        public override void moveItem(InventoryItem item, int localX, int localY) {
            float mouseX = GameInput._currentMouseState.X;
            float mouseY = GameInput._currentMouseState.Y;
            float subMouseX = mouseX - base.X;
            float subMouseY = mouseY - base.Y;

            item.LocalX = localX;
            item.LocalY = localY;

            foreach (SubContainer subContainer in _itemSubContainers) {
                if (IsWithinBounds(subMouseX, subMouseY, subContainer.Bounds)) {
                    MoveWithinBounds(item, subContainer.Bounds, subContainer);
                    break;
                }
            }
        }

        /// <summary>
        /// Drops are accepted only over one of the four sub-containers.
        /// </summary>
        public override bool CanDropAt(float mouseX, float mouseY) {
            float subMouseX = mouseX - base.X;
            float subMouseY = mouseY - base.Y;

            foreach (SubContainer subContainer in _itemSubContainers) {
                if (IsWithinBounds(subMouseX, subMouseY, subContainer.Bounds)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares against the gump's own X, Y and size, so the point is expected in the same
        /// coordinate space as X. Strict comparisons exclude the edges.
        /// </summary>
        public bool IsAtPoint(float localMouseX, float localMouseY) {
            if (localMouseX > this.X && localMouseY > this.Y &&
                localMouseX < this.X + base.Width && localMouseY < this.Y + base.Height) {
                    return true;
            }

            return false;
        }

        public bool IsButtonAtPoint(float localMouseX, float localMouseY) {
            return false;
        }

        /// <summary>
        /// Clamps left, then right, then top, then bottom. An item larger than the bounds ends up
        /// aligned to the right or bottom edge and overhangs the left or top. The item is then
        /// added to the container.
        /// </summary>
        private void MoveWithinBounds(InventoryItem item, Rectangle bounds, SubContainer subContainer) {
            if (item.LocalX < bounds.X) {
                item.LocalX = bounds.X;
            }

            if (item.LocalX + item.Width > bounds.X + bounds.Width) {
                item.LocalX = bounds.X + bounds.Width - item.Width;
            }

            if (item.LocalY < bounds.Y) {
                item.LocalY = bounds.Y;
            }

            if (item.LocalY + item.Height > bounds.Y + bounds.Height) {
                item.LocalY = bounds.Y + bounds.Height - item.Height;
            }

            if (subContainer != null) {
                subContainer.AddItem(item);
            }
        }

        /// <summary>
        /// The item is removed from every sub-container because the gump does not track which one
        /// held it.
        /// </summary>
        public override void GrabbedItem(InventoryItem item) {
            foreach (SubContainer subContainer in _itemSubContainers) {
                subContainer.RemoveItem(item);
            }
        }
        
        /// <summary>
        /// Strict comparisons mean a point exactly on an edge counts as outside.
        /// </summary>
        private bool IsWithinBounds(float mouseX, float mouseY, Rectangle bounds) {
            if (mouseX > bounds.X && mouseX < bounds.X + bounds.Width && 
                mouseY > bounds.Y && mouseY < bounds.Y + bounds.Height) {
                    return true;
            }

            return false;
        }
    }
}
