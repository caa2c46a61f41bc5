/*
 * A crafting window that starts hidden. The player picks a blueprint from a scrolling text list,
 * drops items into four material slots, and presses Build once every slot holds enough matching
 * items. Choosing a blueprint clears the preview prefab, which Update then rebuilds and centers in
 * the display area. Every change to slot contents calls UpdateRecipeQuantities, which recounts
 * matches per slot and enables the build button through MeetsRequirements. Required material i is
 * always paired with slot i, so a blueprint may list at most four materials. Building removes the
 * required items, recounts, and hands a newly created prefab to GameInput for placement.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Containers;
using SpaceGame.Crafting;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.Prefabs;
using SpaceGame.Utils;

namespace SpaceGame.UI
{
    class BuildWindow : Container
    {
        private Blueprint _selectedBlueprint;

        /// <summary>
        /// Preview instance shown in the window, separate from the prefab created on Build. Pressed
        /// sets it to null whenever a blueprint is chosen, and Update then creates a replacement.
        /// </summary>
        public StaticPrefab _resultStaticPrefab;

        private SpriteFont _spriteFont;
        private int _textLineHeight;

        private Rectangle _recipeBounds = new Rectangle(8, 56, 132, 250);
        private List<SubContainer> _itemSubContainers = new List<SubContainer>();

        /// <summary>
        /// Window-local centers. The item name and the preview prefab are offset by half their size
        /// so their midpoints land on these points.
        /// </summary>
        private Vector2 _itemNameCenter = new Vector2(286, 42);
        private Vector2 _itemDisplayCenter = new Vector2(286, 112);

        public List<Blueprint> _blueprints = new List<Blueprint>();

        private TextBox _blueprintTextBox;
        /// <summary>
        /// Window-local area that Touched treats as the close control.
        /// </summary>
        private Rectangle _minimizeButtonBounds = new Rectangle(388, 33, 16, 16);

        private GraphicalButton _buildButton;

        public BuildWindow(int posX, int posY)
            : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_build"), new Rectangle(0, 0, 432, 314))
        {
            _spriteFont = ContentHandler.GetFont("Fonts/PFTempestaFiveNormal");
            // The text of the sample string is irrelevant; only its measured height is kept, as
            // the font's line height.
            _textLineHeight = (int)_spriteFont.MeasureString("Butts").Y;

            _blueprintTextBox = new TextBox(new Rectangle(8, 56, 117, 250), new Rectangle(125, 55, 16, 16), new Rectangle(125, 291, 16, 16), new Rectangle(125, 55, 16, 252), new Rectangle(125, 71, 16, 205));

            // Four slots in a row. Their order must match the blueprint's RequiredMaterials order,
            // because every loop below indexes both lists with the same i.
            _itemSubContainers.Add(new SubContainer(new Rectangle(150, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(221, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(293, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(364, 201, 58, 57)));

            _buildButton = new GraphicalButton(new Vector2(218, 267), "SpriteSheets/UISpriteSheet_new", "SpriteSheets/UISpriteSheetMap_new", "BUILD_inactive", "BUILD_inactive_depressed", "BUILD_active", "BUILD_active_depressed");
            // Building is driven by the button's Pressed event, not polled in Update.
            _buildButton.Pressed += new ButtonPressedHandler(BuildButtonPressed);

            // While Hidden is set, Update and Draw return right after their base calls.
            Hidden = true;
        }

        public override void Update(GameTime gameTime, Hud hud)
        {
            base.Update(gameTime, hud);

            if (Hidden)
            {
                return;
            }

            // Mouse converted to window-local coordinates, the space the text box and button test
            // against.
            float localMouseX = GameInput._currentMouseState.X - X;
            float localMouseY = GameInput._currentMouseState.Y - Y;

            // Rebuilds the preview on the first frame after a selection, since Pressed clears it.
            // For a prefab 100 wide with center X 286, X becomes 286 - 50 = 236.
            if (_selectedBlueprint != null && _resultStaticPrefab == null)
            {
                ResultBlueprintStaticPrefab resultBlueprintStaticPysilcFeature = _selectedBlueprint.ResultStaticPrefab;

                StaticPrefabType sType = resultBlueprintStaticPysilcFeature.StaticPrefabType;
                _resultStaticPrefab = StaticPrefabHandler.GetNewStaticPrefabByStaticPrefabType(sType);
                _resultStaticPrefab.X = (int)(_itemDisplayCenter.X - (_resultStaticPrefab.Width / 2));
                _resultStaticPrefab.Y = (int)(_itemDisplayCenter.Y - (_resultStaticPrefab.Height / 2));
            }

            _blueprintTextBox.Update(gameTime, localMouseX, localMouseY);
            _buildButton.Update(gameTime, localMouseX, localMouseY);
        }

        public override void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            base.Draw(spriteBatch, item);

            if (Hidden)
            {
                return;
            }

            // Drawn before this method's Begin, outside the batch opened below.
            _blueprintTextBox.Draw(spriteBatch, new Vector2(X, Y));

            spriteBatch.Begin();

            // item name
            if (_resultStaticPrefab != null)
            {
                string itemName = _resultStaticPrefab.Name;
                Vector2 itemNameVector = _spriteFont.MeasureString(itemName);
                // Centered by subtracting half the measured size, then truncated to whole pixels.
                // A name 60 wide starts at X + 256.
                DrawStrokedString(spriteBatch, _spriteFont, itemName, new Vector2((int)(X + _itemNameCenter.X - (itemNameVector.X / 2)), (int)(Y + _itemNameCenter.Y - (itemNameVector.Y / 2))), Color.Cyan);
            }

            if (_selectedBlueprint != null)
            {
                List<RequiredRecipeMaterial> requiredMaterials = _selectedBlueprint.RequiredMaterials;
                int numMaterials = requiredMaterials.Count;

                for (int i = 0; i < numMaterials; i++)
                {
                    RequiredRecipeMaterial requiredMaterial = requiredMaterials[i];

                    // Slot i holds the items counted against material i; a blueprint with more
                    // than four materials indexes past the list and throws.
                    SubContainer materialSubcontainer = _itemSubContainers[i];

                    string materialName;
                    // Materials with a MaterialType are labelled by that type's name; the others
                    // use the recipe entry's own Name.
                    if (requiredMaterial.MaterialType != null)
                    {
                        materialName = requiredMaterial.MaterialType.ToString();
                    }
                    else
                    {
                        materialName = requiredMaterial.Name;
                    }
                    Vector2 itemNameVector = _spriteFont.MeasureString(materialName);

                    Rectangle bounds = materialSubcontainer.Bounds;

                    int numMatching = materialSubcontainer.NumMatching;
                    int requiredAmount = requiredMaterial.RequiredAmount;

                    Color drawColor = Color.Cyan;
                    float depth = 1;
                    // Unmet slots are drawn at 0.65. Color * float scales every channel, so the
                    // text both dims and fades.
                    if (numMatching < requiredAmount)
                    {
                        depth = .65f;
                    }

                    DrawStrokedString(spriteBatch, _spriteFont, materialName, new Vector2((int)(X + bounds.X + bounds.Width / 2 - (itemNameVector.X / 2)), (int)(Y + bounds.Y)), drawColor * depth);

                    // Shows progress, for example "3 / 5" when three of five required items are
                    // present.
                    string materialMatchCount = numMatching + " / " + requiredAmount;
                    Vector2 amountNameVector = _spriteFont.MeasureString(materialMatchCount);

                    // The count line starts one text height below the name, raised 4 pixels to
                    // tighten the gap.
                    DrawStrokedString(spriteBatch, _spriteFont, materialMatchCount, new Vector2((int)(X + bounds.X + bounds.Width / 2 - (amountNameVector.X / 2)), (int)(Y + bounds.Y + itemNameVector.Y - 4)), drawColor * depth);
                }
            }

            _buildButton.Draw(spriteBatch, X, Y);

            // The batch is closed before the preview, which is drawn with its own transformation
            // matrix.
            spriteBatch.End();

            if (_resultStaticPrefab != null)
            {
                // Only shrinks, never enlarges. Width over 420 scales to fit 420; otherwise height
                // over 110 scales to fit 110. Width wins, so a prefab 500 by 300 gets 0.84 and is
                // still drawn 252 tall.
                float scale = 1;
                if (_resultStaticPrefab.Width > 420)
                {
                    scale = 420f / _resultStaticPrefab.Width;
                }
                else
                {
                    if (_resultStaticPrefab.Height > 110)
                    {
                        scale = 110f / _resultStaticPrefab.Height;
                    }
                }

                Matrix smallTransformationMatrix = Matrix.Identity * Matrix.CreateScale(scale);
                // The position is divided by scale because the matrix multiplies it back. With
                // width 840 the scale is 0.5, so the prefab is drawn at X + 76 on screen.
                _resultStaticPrefab.Draw(spriteBatch, (X + _itemDisplayCenter.X - (_resultStaticPrefab.Width * scale / 2)) / scale, (Y + _itemDisplayCenter.Y - (_resultStaticPrefab.Height * scale / 2)) / scale, Color.White, smallTransformationMatrix);
            }
        }

        public override void Touched(float mouseX, float mouseY)
        {
            float localMouseX = mouseX - X;
            float localMouseY = mouseY - Y;

            // The close area removes the window from the HUD instead of setting Hidden.
            if (GeomUtils.IsWithinBounds(localMouseX, localMouseY, _minimizeButtonBounds))
            {
                SpaceGame._hud.RemoveElement(this);
            }
        }

        /// <summary>
        /// Takes window-local coordinates. Returns true whenever a list line was hit, even if no
        /// blueprint name matches that line.
        /// </summary>
        public bool Pressed(float localMouseX, float localMouseY)
        {
            ChatLine selectedChatLine = _blueprintTextBox.GetChatLineAtPoint(localMouseX, localMouseY);

            if (selectedChatLine != null)
            {
                _blueprintTextBox.SelectedChatLine = selectedChatLine;

                foreach (Blueprint blueprint in _blueprints)
                {
                    // Matches by exact name, so of two blueprints sharing a name only the first
                    // added is ever selected.
                    if (selectedChatLine.ChatString == blueprint.Name)
                    {
                        _selectedBlueprint = blueprint;
                        // Clearing the preview makes Update build one for the new blueprint. The
                        // recount re-evaluates the button against the new recipe's amounts.
                        _resultStaticPrefab = null;

                        UpdateRecipeQuantities();

                        break;
                    }
                }

                return true;
            }

            return false;
        }

        private void BuildButtonPressed(object sender, EventArgs e)
        {
            // consume items...
            if (_selectedBlueprint != null && MeetsRequirements())
            {
                int numRequiredMaterials = _selectedBlueprint.RequiredMaterials.Count;
                for (int i = 0; i < numRequiredMaterials; i++)
                {
                    RequiredRecipeMaterial requiredMaterial = _selectedBlueprint.RequiredMaterials[i];

                    SubContainer materialSubcontainer = _itemSubContainers[i];

                    int requiredAmount = requiredMaterial.RequiredAmount;
                    if (requiredMaterial.MaterialType != null)
                    {
                        // Removes by the same type each slot was counted against, mirroring
                        // UpdateRecipeQuantities.
                        materialSubcontainer.RemoveMatching(requiredMaterial.MaterialType, requiredAmount, this);
                    }
                    else
                    {
                        materialSubcontainer.RemoveMatching(requiredMaterial.InventoryItemType, requiredAmount, this);
                    }
                }

                // Recount after removal so the button deactivates if the slots no longer cover
                // another build.
                UpdateRecipeQuantities();

                ResultBlueprintStaticPrefab resultBlueprintStaticPysilcFeature = _selectedBlueprint.ResultStaticPrefab;

                // A new prefab is created for placement; the preview instance stays in the window.
                StaticPrefab selectedStaticPrefab = StaticPrefabHandler.GetNewStaticPrefabByStaticPrefabType(resultBlueprintStaticPysilcFeature.StaticPrefabType);

                if (selectedStaticPrefab != null)
                {
                    GameInput.StartPlacingPrefab(selectedStaticPrefab);

                    selectedStaticPrefab.Print(SpaceGame._playerEntity);
                }
                else
                {
                    Console.WriteLine("NULL SP");
                }
            }
        }

        public void MouseDown(float localMouseX, float localMouseY)
        {
            _blueprintTextBox.MouseDown(localMouseX, localMouseY);
            _buildButton.MouseDown(localMouseX, localMouseY);
        }

        public void MouseUp(float localMouseX, float localMouseY)
        {
            _blueprintTextBox.MouseUp();
            _buildButton.MouseUp(localMouseX, localMouseY);
        }

        public void AddBlueprint(Blueprint blueprint)
        {
            _blueprints.Add(blueprint);

            _blueprintTextBox.AddChatLine(blueprint.Name);
        }

        /// <summary>
        /// Sets the item to the given local position, then snaps it inside the first slot under the
        /// mouse. Dropped outside every slot, it keeps the raw position, joins no slot, and no
        /// recount happens.
        /// </summary>
        public override void moveItem(InventoryItem item, int localX, int localY)
        {
            float mouseX = GameInput._currentMouseState.X;
            float mouseY = GameInput._currentMouseState.Y;

            float localMouseX = mouseX - X;
            float localMouseY = mouseY - Y;

            item.LocalX = localX;
            item.LocalY = localY;

            foreach (SubContainer subContainer in _itemSubContainers)
            {
                Rectangle bounds = subContainer.Bounds;
                if (IsWithinBounds(localMouseX, localMouseY, bounds))
                {
                    MoveWithinBounds(item, bounds, subContainer);
                    break;
                }
            }
        }

        /// <summary>
        /// Drops are accepted only over a slot. The test is strict, so a point exactly on a slot's
        /// edge is rejected.
        /// </summary>
        public bool CanDropAt(float mouseX, float mouseY)
        {
            float localMouseX = mouseX - X;
            float localMouseY = mouseY - Y;

            foreach (SubContainer subContainer in _itemSubContainers)
            {
                Rectangle bounds = subContainer.Bounds;
                if (IsWithinBounds(localMouseX, localMouseY, bounds))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strict test against the window's own rectangle; edge points count as outside.
        /// </summary>
        public bool IsAtPoint(float localMouseX, float localMouseY)
        {
            if (localMouseX > X && localMouseY > Y && localMouseX < X + Width && localMouseY < Y + Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if the mouse is over a text box control or the build button.
        /// </summary>
        public bool IsButtonAtPoint(float localMouseX, float localMouseY)
        {
            if (_blueprintTextBox.IsButtonAtPoint(localMouseX, localMouseY))
            {
                return true;
            }

            if( _buildButton.IsAtPoint( localMouseX, localMouseY ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clamps the left and top first, then the right and bottom. An item wider than its slot
        /// therefore ends with its right edge on the slot's right edge. For a slot at X 150, 58
        /// wide, an item 20 wide at LocalX 200 moves to 188.
        /// </summary>
        private void MoveWithinBounds(InventoryItem item, Rectangle bounds, SubContainer subContainer)
        {
            // check negative bounds
            if (item.LocalX < bounds.X)
            {
                item.LocalX = bounds.X;
            }

            // check positive bounds
            if (item.LocalX + item.Width > bounds.X + bounds.Width)
            {
                item.LocalX = bounds.X + bounds.Width - item.Width;
            }

            // check negative bounds
            if (item.LocalY < bounds.Y)
            {
                item.LocalY = bounds.Y;
            }

            // check positive bounds
            if (item.LocalY + item.Height > bounds.Y + bounds.Height)
            {
                item.LocalY = bounds.Y + bounds.Height - item.Height;
            }

            if (subContainer != null)
            {
                subContainer.AddItem(item);
            }

            // The recount runs after AddItem so the new item is included.
            UpdateRecipeQuantities();
        }

        /// <summary>
        /// Which slot holds the item is not tracked, so removal is tried on all four, then counts
        /// and the button are refreshed.
        /// </summary>
        public override void GrabbedItem(InventoryItem item)
        {
            foreach (SubContainer subContainer in _itemSubContainers)
            {
                subContainer.RemoveItem(item);
            }

            UpdateRecipeQuantities();
        }

        /// <summary>
        /// Strict inequalities: a point exactly on an edge is outside.
        /// </summary>
        private bool IsWithinBounds(float mouseX, float mouseY, Rectangle bounds)
        {
            if (mouseX > bounds.X && mouseX < bounds.X + bounds.Width)
            {
                if (mouseY > bounds.Y && mouseY < bounds.Y + bounds.Height)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// CountMatching refreshes each slot's NumMatching, which Draw and MeetsRequirements read
        /// afterwards. With no blueprint selected, only the button is updated, to inactive.
        /// </summary>
        private void UpdateRecipeQuantities()
        {
            if (_selectedBlueprint != null)
            {
                int numRequiredMaterials = _selectedBlueprint.RequiredMaterials.Count;
                for (int i = 0; i < numRequiredMaterials; i++)
                {
                    RequiredRecipeMaterial requiredMaterial = _selectedBlueprint.RequiredMaterials[i];

                    SubContainer materialSubcontainer = _itemSubContainers[i];

                    if (requiredMaterial.MaterialType != null)
                    {
                        materialSubcontainer.CountMatching(requiredMaterial.MaterialType);
                    }
                    else
                    {
                        materialSubcontainer.CountMatching(requiredMaterial.InventoryItemType);
                    }
                }
            }

            _buildButton.Active = MeetsRequirements();
        }

        /// <summary>
        /// False with no blueprint and on the first slot short of its amount. A blueprint with no
        /// materials passes.
        /// </summary>
        private bool MeetsRequirements()
        {
            if (_selectedBlueprint != null)
            {
                int numRequiredMaterials = _selectedBlueprint.RequiredMaterials.Count;
                for (int i = 0; i < numRequiredMaterials; i++)
                {
                    RequiredRecipeMaterial requiredMaterial = _selectedBlueprint.RequiredMaterials[i];

                    SubContainer materialSubcontainer = _itemSubContainers[i];
                    if (materialSubcontainer.NumMatching < requiredMaterial.RequiredAmount)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Four black copies, offset one pixel left, right, up and down, form an outline; the
        /// colored text is drawn last on top. Needs an open batch.
        /// </summary>
        private void DrawStrokedString(SpriteBatch spriteBatch, SpriteFont spriteFont, string message, Vector2 position, Color color)
        {
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X - 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X + 1, position.Y), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y - 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, new Vector2(position.X, position.Y + 1), Color.Black);
            spriteBatch.DrawString(spriteFont, message, position, color);
        }
    }
}
