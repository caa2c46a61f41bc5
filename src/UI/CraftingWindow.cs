/*
 * Recipes come in through AddRecipe and AddNewRecipe, which fill both the window's own list and
 * the recipe box. Each frame Update turns a fresh left click on this window into Pressed, which
 * selects a recipe and builds the result and tool previews. Items dropped into the window go
 * through moveItem, which places them in a slot and recounts. The four slots line up by index with
 * the selected recipe's RequiredMaterials, so slot i only ever counts requirement i's item type.
 * MeetsRequirements reads those counts to set the craft button's look every frame, and
 * CraftButtonPressed checks it again before it uses up materials.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Containers;
using SpaceGame.Crafting;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Items;
using SpaceGame.Utils;

namespace SpaceGame.UI
{
    /// <summary>
    /// Crafting window: the player picks a recipe from the list (grouped under collapsible
    /// category headers), drops the materials into up to four slots, and crafts once every slot
    /// holds its amount and a required tool, if any, is in the inventory. The made items go to the
    /// player's inventory. The window reads the mouse itself in Update, as the smelting furnace
    /// does.
    /// </summary>
    class CraftingWindow : Container
    {
        /// <summary>
        /// Null until a recipe line is clicked; while null, nothing is counted, no previews are
        /// drawn and crafting is refused.
        /// </summary>
        private Recipe _selectedRecipe;

        /// <summary>
        /// Shown for the selected recipe only: the item it makes and the tool it needs. Neither is
        /// in the window's contents, so neither can be taken out or is saved with it.
        /// </summary>
        public InventoryItem _resultItem;
        public InventoryItem _requiredTool;

        /// <summary>
        /// Used to measure strings so they can be centred, as well as to draw them.
        /// </summary>
        private SpriteFont _spriteFont;

        /// <summary>
        /// The list has four slots, so MeetsRequirements refuses any recipe with more than four
        /// requirements.
        /// </summary>
        private List<SubContainer> _itemSubContainers = new List<SubContainer>();

        /// <summary>
        /// Window-local centre points for the recipe name, the result preview and the tool preview;
        /// Draw adds the window's X and Y.
        /// </summary>
        private Vector2 _itemNameCenter = new Vector2(286, 42);
        private Vector2 _itemDisplayCenter = new Vector2(286, 112);
        private Vector2 _toolDisplayCenter = new Vector2(390, 112);

        /// <summary>
        /// Every recipe known to the window; Pressed searches it by display name.
        /// </summary>
        private List<Recipe> _recipes = new List<Recipe>();
        /// <summary>
        /// Recipes learned during play; their lines are drawn highlighted until first picked.
        /// </summary>
        private List<Recipe> _newRecipes = new List<Recipe>();

        /// <summary>
        /// Pressed asks the box which line lies under the mouse, and it also gets the mouse press,
        /// release and movement in window-local coordinates.
        /// </summary>
        private RecipeBox _recipeBox;
        /// <summary>
        /// Window-local area that Touched checks before it removes the window from the HUD.
        /// </summary>
        private Rectangle _minimizeButtonBounds = new Rectangle(388, 33, 16, 16);

        /// <summary>
        /// Its Active flag is reset from MeetsRequirements on every visible frame, so its look
        /// follows the slot contents.
        /// </summary>
        private GraphicalButton _craftButton;

        public CraftingWindow(int posX, int posY)
            : base(posX, posY, ContentHandler.GetTexture("Sprites/Gumps/gump_crafting"), new Rectangle(0, 0, 432, 314))
        {
            _spriteFont = ContentHandler.GetFont("Fonts/PFTempestaFiveNormal");

            _recipeBox = new RecipeBox(new Rectangle(8, 56, 117, 250), new Rectangle(125, 55, 16, 16), new Rectangle(125, 291, 16, 16), new Rectangle(125, 55, 16, 252), new Rectangle(125, 71, 16, 205));

            // Slot i holds the material for the recipe's requirement i.
            _itemSubContainers.Add(new SubContainer(new Rectangle(150, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(221, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(293, 201, 58, 57)));
            _itemSubContainers.Add(new SubContainer(new Rectangle(364, 201, 58, 57)));

            _craftButton = new GraphicalButton(new Vector2(218, 267), "SpriteSheets/UISpriteSheet_new", "SpriteSheets/UISpriteSheetMap_new", "CRAFT_inactive", "CRAFT_inactive_depressed", "CRAFT_active", "CRAFT_active_depressed");
            // Crafting happens only through this handler.
            _craftButton.Pressed += new ButtonPressedHandler(CraftButtonPressed);
        }

        public override void Update(GameTime gameTime, Hud hud)
        {
            base.Update(gameTime, hud);

            if (Hidden)
            {
                return;
            }

            // Mouse position relative to the window's top-left corner, the frame used by the
            // recipe box and every bounds rectangle here.
            float localMouseX = GameInput._currentMouseState.X - X;
            float localMouseY = GameInput._currentMouseState.Y - Y;
            bool leftDown = GameInput._currentMouseState.LeftButton == ButtonState.Pressed;
            bool leftWasDown = GameInput._oldMouseState.LeftButton == ButtonState.Pressed;

            // Only the frame on which the button goes down counts, and only when the HUD reports
            // this window as the element under the mouse, so a click on a window lying on top of
            // it does nothing here.
            if (leftDown && !leftWasDown && hud.getUIElementAtPoint(GameInput._currentMouseState.X, GameInput._currentMouseState.Y) == this)
            {
                Pressed(localMouseX, localMouseY);
                _recipeBox.MouseDown(localMouseX, localMouseY);
            }
            else if (!leftDown)
            {
                // Sent on every frame the button is up, wherever the mouse is, so the recipe box
                // sees a release that happens outside the window.
                _recipeBox.MouseUp();
            }

            _recipeBox.Update(gameTime, localMouseX, localMouseY);
            _craftButton.UpdateNew(gameTime, X, Y);
            // Checked every frame rather than on change, because the tool rule depends on the
            // player's inventory, which can change outside this window.
            _craftButton.Active = MeetsRequirements();
        }

        public override void Draw(SpriteBatch spriteBatch, InventoryItem item)
        {
            // The base draw runs before the Hidden check; everything after it is drawn only while
            // the window is shown.
            base.Draw(spriteBatch, item);

            if (Hidden)
            {
                return;
            }

            _recipeBox.Draw(spriteBatch, new Vector2(X, Y), _newRecipes);

            spriteBatch.Begin();

            if (_selectedRecipe != null)
            {
                // Measured first so the name can be centred on _itemNameCenter; the position is
                // cast to int to keep the text on whole pixels.
                Vector2 nameSize = _spriteFont.MeasureString(_selectedRecipe.Name);
                Graphics.DrawStrokedString(spriteBatch, _spriteFont, _selectedRecipe.Name, new Vector2((int)(X + _itemNameCenter.X - nameSize.X / 2), (int)(Y + _itemNameCenter.Y - nameSize.Y / 2)), Color.Cyan, Color.Black);

                DrawCentered(spriteBatch, _resultItem, _itemDisplayCenter);
                DrawCentered(spriteBatch, _requiredTool, _toolDisplayCenter);

                // Requirements beyond the fourth get no label, which matches the craft check
                // refusing such recipes.
                int numMaterials = Math.Min(_selectedRecipe.RequiredMaterials.Count, _itemSubContainers.Count);
                for (int i = 0; i < numMaterials; i++)
                {
                    RequiredRecipeMaterial requiredMaterial = _selectedRecipe.RequiredMaterials[i];
                    SubContainer materialSubcontainer = _itemSubContainers[i];
                    Rectangle bounds = materialSubcontainer.Bounds;

                    // A requirement with no name is labelled with its item type's enum name.
                    string materialName = requiredMaterial.Name ?? requiredMaterial.InventoryItemType.ToString();
                    Vector2 nameVector = _spriteFont.MeasureString(materialName);

                    // A requirement that its slot does not yet meet is dimmed.
                    Color drawColor = Color.Cyan;
                    if (materialSubcontainer.NumMatching < requiredMaterial.RequiredAmount)
                    {
                        // Multiplying a Color scales every channel, alpha included, so an unmet
                        // requirement's text looks faded.
                        drawColor *= .65f;
                    }

                    Graphics.DrawStrokedString(spriteBatch, _spriteFont, materialName, new Vector2((int)(X + bounds.X + bounds.Width / 2 - nameVector.X / 2), (int)(Y + bounds.Y)), drawColor, Color.Black);

                    // For example "2 / 5" when slot i holds two matching items of the five needed.
                    string matchCount = materialSubcontainer.NumMatching + " / " + requiredMaterial.RequiredAmount;
                    Vector2 countVector = _spriteFont.MeasureString(matchCount);
                    // Placed just under the material name, raised 4 pixels so the two lines sit
                    // close together.
                    Graphics.DrawStrokedString(spriteBatch, _spriteFont, matchCount, new Vector2((int)(X + bounds.X + bounds.Width / 2 - countVector.X / 2), (int)(Y + bounds.Y + nameVector.Y - 4)), drawColor, Color.Black);
                }
            }

            _craftButton.Draw(spriteBatch, X, Y);

            spriteBatch.End();
        }

        private void DrawCentered(SpriteBatch spriteBatch, InventoryItem displayItem, Vector2 center)
        {
            if (displayItem != null)
            {
                displayItem.Draw(spriteBatch, X + center.X, Y + center.Y, 1);
            }
        }

        public override void Touched(float mouseX, float mouseY)
        {
            // Touched gets screen coordinates, so the window position is subtracted before the
            // test.
            if (GeomUtils.IsWithinBounds(mouseX - X, mouseY - Y, _minimizeButtonBounds))
            {
                SpaceGame._hud.RemoveElement(this);
            }
        }

        /// <summary>
        /// A header line opens or closes its category; a recipe line selects that recipe.
        /// </summary>
        private void Pressed(float localMouseX, float localMouseY)
        {
            ChatLine chatLine = _recipeBox.GetChatLineAtPoint(localMouseX, localMouseY);
            if (chatLine == null)
            {
                return;
            }

            // A header line's ChatString is its category name, which ToggleCategory takes as the
            // key.
            if (chatLine.IsCategory)
            {
                _recipeBox.ToggleCategory(chatLine.ChatString);
                return;
            }

            // When two recipes share a name, the first one added wins.
            foreach (Recipe recipe in _recipes)
            {
                // Recipes are matched by display name, as the list shows only names.
                if (recipe.Name == chatLine.ChatString)
                {
                    _recipeBox.SelectedChatLine = chatLine;
                    SelectRecipe(recipe);
                    break;
                }
            }
        }

        private void SelectRecipe(Recipe recipe)
        {
            _selectedRecipe = recipe;
            // Picking a recipe clears its highlight; removing a recipe that is not in the list
            // does nothing.
            _newRecipes.Remove(recipe);

            // The preview is a new item that is never added to the window, so it cannot be taken;
            // a type without an item class leaves it null, and CraftButtonPressed then refuses to
            // craft.
            _resultItem = InventoryItemHandler.GetNewItemByItemType(recipe.ResultItem.InventoryItemType);
            if (_resultItem != null)
            {
                _resultItem.Amount = recipe.ResultItem.Amount;
            }

            // Cleared first, so a recipe with no tool does not keep the previous recipe's tool
            // preview.
            _requiredTool = null;
            if (recipe.RequiredToolType != InventoryItemType.NULL)
            {
                _requiredTool = InventoryItemHandler.GetNewItemByItemType(recipe.RequiredToolType);
            }

            // The slots may already hold items, so they are counted again for the new recipe's
            // types.
            UpdateRecipeQuantities();
        }

        public void AddRecipe(Recipe recipe)
        {
            _recipes.Add(recipe);
            _recipeBox.AddRecipe(recipe);
        }

        /// <summary>
        /// A recipe learned during play: added like the others and highlighted until picked.
        /// </summary>
        public void AddNewRecipe(Recipe recipe)
        {
            AddRecipe(recipe);
            // Added to the highlight list after AddRecipe, so it shows in the recipe box right
            // away.
            _newRecipes.Add(recipe);
        }

        public void CollapseAllCategories()
        {
            _recipeBox.CollapseAllCategories();
        }

        /// <summary>
        /// Puts the item in the slot that holds its centre, clamped inside that slot; outside every
        /// slot it stays where it was put.
        /// </summary>
        public override void moveItem(InventoryItem item, int localX, int localY)
        {
            item.LocalX = localX;
            item.LocalY = localY;

            // The centre, not the corner, decides which slot takes the item.
            float centerX = localX + item.Width / 2;
            float centerY = localY + item.Height / 2;

            foreach (SubContainer subContainer in _itemSubContainers)
            {
                // Taken out of every slot first, so an item moved from one slot to another, or out
                // of all of them, is counted in at most one.
                subContainer.RemoveItem(item);
            }

            foreach (SubContainer subContainer in _itemSubContainers)
            {
                Rectangle bounds = subContainer.Bounds;
                if (GeomUtils.IsWithinBounds(centerX, centerY, bounds))
                {
                    // Clamps the item inside the slot. For example, in the slot at X 150 with
                    // width 58, an item 32 wide dropped at 185 has its centre at 201, so it goes
                    // in this slot, but 185 + 32 passes 208 and the item is moved to 176.
                    if (item.LocalX < bounds.X) { item.LocalX = bounds.X; }
                    if (item.LocalX + item.Width > bounds.X + bounds.Width) { item.LocalX = bounds.X + bounds.Width - item.Width; }
                    if (item.LocalY < bounds.Y) { item.LocalY = bounds.Y; }
                    if (item.LocalY + item.Height > bounds.Y + bounds.Height) { item.LocalY = bounds.Y + bounds.Height - item.Height; }

                    subContainer.AddItem(item);
                    break;
                }
            }

            // The counts are refreshed whether or not the item landed in a slot.
            UpdateRecipeQuantities();
        }

        public override void GrabbedItem(InventoryItem item)
        {
            // An item picked up by the mouse stops counting toward the recipe at once, so the
            // craft check fails while it is held.
            foreach (SubContainer subContainer in _itemSubContainers)
            {
                subContainer.RemoveItem(item);
            }

            UpdateRecipeQuantities();
        }

        public override void RemoveItem(InventoryItem item)
        {
            base.RemoveItem(item);

            foreach (SubContainer subContainer in _itemSubContainers)
            {
                subContainer.RemoveItem(item);
            }
        }

        private void UpdateRecipeQuantities()
        {
            if (_selectedRecipe == null)
            {
                return;
            }

            int numMaterials = Math.Min(_selectedRecipe.RequiredMaterials.Count, _itemSubContainers.Count);
            for (int i = 0; i < numMaterials; i++)
            {
                _itemSubContainers[i].CountMatching(_selectedRecipe.RequiredMaterials[i].InventoryItemType);
            }
        }

        /// <summary>
        /// False with no recipe picked, or when a recipe needs more materials than there are slots.
        /// </summary>
        private bool MeetsRequirements()
        {
            // With more requirements than slots, the loop below would index past the last slot, so
            // such recipes are refused here.
            if (_selectedRecipe == null || _selectedRecipe.RequiredMaterials.Count > _itemSubContainers.Count)
            {
                return false;
            }

            for (int i = 0; i < _selectedRecipe.RequiredMaterials.Count; i++)
            {
                if (_itemSubContainers[i].NumMatching < _selectedRecipe.RequiredMaterials[i].RequiredAmount)
                {
                    return false;
                }
            }

            // The tool only has to be somewhere in the player's inventory; crafting does not use
            // it up.
            if (_selectedRecipe.RequiredToolType != InventoryItemType.NULL &&
                SpaceGame._playerEntity.GetInventory().FindMatchingItem(_selectedRecipe.RequiredToolType) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes each requirement's amount out of its slot and puts the made items in the player's
        /// inventory.
        /// </summary>
        private void CraftButtonPressed(object sender, EventArgs e)
        {
            // Checked again at press time. A null preview means the result type has no item class,
            // so nothing would be made.
            if (!MeetsRequirements() || _resultItem == null)
            {
                return;
            }

            for (int i = 0; i < _selectedRecipe.RequiredMaterials.Count; i++)
            {
                RequiredRecipeMaterial requiredMaterial = _selectedRecipe.RequiredMaterials[i];
                // Each requirement's amount is taken from its own slot only, even if other slots
                // hold the same item type.
                _itemSubContainers[i].RemoveMatching(requiredMaterial.InventoryItemType, requiredMaterial.RequiredAmount, this);
            }

            // A new item is made for the player, so the preview in _resultItem stays on screen for
            // the next craft.
            InventoryItem craftedItem = InventoryItemHandler.GetNewItemByItemType(_selectedRecipe.ResultItem.InventoryItemType);
            craftedItem.Amount = _selectedRecipe.ResultItem.Amount;
            SpaceGame._playerEntity.GetInventory().AddItemRandom(craftedItem);

            // After materials are taken out, the counts go down, so the button turns inactive
            // again if the slots no longer hold enough.
            UpdateRecipeQuantities();
        }
    }
}
