/*
 * Lays out eight boxes in a two-column grid and fills their options from the hair, facial hair,
 * skin colour and hair colour enums and from every shirt and pants item, then starts the looks at
 * random. Update and Draw pass the menu's position to every box in _optionBoxes, and Draw writes
 * the current message under them. Enter in the name box runs NameEntered, which checks the name
 * and opens a prompt on the start menu state. The prompt's yes runs CreateCharacter, which builds
 * a player from the boxes' choices and hands it over with the chosen clothes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.IO;
using SpaceGame.Items;
using SpaceGame.States;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// Start menu page for a new character: name, face, hair and facial hair, skin and hair
    /// colour, and the shirt and pants to start in. The looks start at random. Enter asks whether
    /// to make the character; on yes the start menu saves it and makes it the current one. A name
    /// that is empty or already taken is refused, as saved characters are found by name.
    /// </summary>
    class CreateCharacterMenu : Menu
    {
        /// <summary>
        /// The box size and gap are in pixels and shared by BoxPosition and LoadContent, so the
        /// grid and the menu's bounds stay in step.
        /// </summary>
        private static int _boxWidth = 210;
        private static int _boxHeight = 80;
        private static int _boxSpacing = 10;
        private static int _colorSwatchSize = 32;

        /// <summary>
        /// Face variations, as the player's head texture names end ("male_head_fair_var_0").
        /// </summary>
        private static string[] _faceVariations = { "var_0", "var_1", "var_2" };

        /// <summary>
        /// Owns the yes-or-no prompt and the final creation; this menu only validates the name and
        /// gathers choices.
        /// </summary>
        private StartMenuState _startMenuState;

        private NameOptionBox _nameBox;
        private FaceOptionBox _faceBox;
        private FaceOptionBox _hairBox;
        private FaceOptionBox _facialHairBox;
        private ImageOptionBox _skinColorBox;
        private ImageOptionBox _hairColorBox;
        private ItemOptionBox _shirtBox;
        private ItemOptionBox _pantsBox;
        /// <summary>
        /// Update and Draw walk this list in order: first the name box, added at once, then the
        /// seven choice boxes, added after they are randomised.
        /// </summary>
        private List<OptionBox> _optionBoxes = new List<OptionBox>();

        /// <summary>
        /// NameEntered replaces this when a name is refused and nothing resets it, so a refusal
        /// stays shown until another replaces it.
        /// </summary>
        private string _message = "Type a name and press Enter";

        public CreateCharacterMenu(StartMenuState startMenuState)
        {
            _startMenuState = startMenuState;

            // The name box spans both columns: 2 * 210 + 10 = 430 pixels, the menu's full width.
            _nameBox = new NameOptionBox(Vector2.Zero, _boxWidth * 2 + _boxSpacing, _boxHeight, "Name", 20);
            _nameBox.EnterPressed += NameEntered;
            _optionBoxes.Add(_nameBox);

            List<string> faceLabels = new List<string>();
            for (int i = 0; i < _faceVariations.Length; i++)
            {
                // Labels count from 1, giving "Face 1" to "Face 3", and stay index for index with
                // the variation strings passed beside them.
                faceLabels.Add("Face " + (i + 1));
            }
            _faceBox = new FaceOptionBox(faceLabels, new List<string>(_faceVariations), BoxPosition(0, 1), _boxWidth, _boxHeight, "Face");

            // A bald style has no texture, which the player takes as no hair.
            List<string> hairLabels = new List<string>();
            List<string> hairVariations = new List<string>();
            // Enum.GetValues yields the styles in value order. Each label comes from MenuLabel and
            // each variation is the style's name lower-cased, so a label and its variation share
            // an index.
            foreach (HairStyle hairStyle in Enum.GetValues(typeof(HairStyle)))
            {
                hairLabels.Add(CreateWorldMenu.MenuLabel(hairStyle));
                hairVariations.Add(hairStyle == HairStyle.BALD ? null : hairStyle.ToString().ToLower());
            }
            _hairBox = new FaceOptionBox(hairLabels, hairVariations, BoxPosition(1, 1), _boxWidth, _boxHeight, "Hair");

            List<string> facialHairLabels = new List<string>();
            List<string> facialHairVariations = new List<string>();
            foreach (FacialHairStyle facialHairStyle in Enum.GetValues(typeof(FacialHairStyle)))
            {
                facialHairLabels.Add(CreateWorldMenu.MenuLabel(facialHairStyle));
                // Only the beardstache maps to a texture name; every other style adds null.
                facialHairVariations.Add(FacialHairVariation(facialHairStyle));
            }
            _facialHairBox = new FaceOptionBox(facialHairLabels, facialHairVariations, BoxPosition(0, 2), _boxWidth, _boxHeight, "Facial Hair");

            // Colours are shown as swatches from the HUD sheet, named after the colour.
            List<Rectangle> skinSwatches = new List<Rectangle>();
            List<object> skinColors = new List<object>();
            foreach (SkinColor skinColor in Enum.GetValues(typeof(SkinColor)))
            {
                // The swatch name is "skinColor_" followed by the lower-cased value name, looked
                // up in the base menu's HUD sheet map.
                skinSwatches.Add(ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "skinColor_" + skinColor.ToString().ToLower()));
                // The boxed enum values line up with the swatches, and CreateCharacter casts them
                // back to SkinColor.
                skinColors.Add(skinColor);
            }
            _skinColorBox = new ImageOptionBox(skinSwatches, skinColors, BoxPosition(1, 2), _boxWidth, _boxHeight, "Skin Colour", _colorSwatchSize, _colorSwatchSize);

            List<Rectangle> hairSwatches = new List<Rectangle>();
            List<object> hairColors = new List<object>();
            foreach (HairColor hairColor in Enum.GetValues(typeof(HairColor)))
            {
                hairSwatches.Add(ContentHandler.GetCompiledRectangle(_hudSpriteSheetMapPath, "hairColor_" + hairColor.ToString().ToLower()));
                hairColors.Add(hairColor);
            }
            _hairColorBox = new ImageOptionBox(hairSwatches, hairColors, BoxPosition(0, 3), _boxWidth, _boxHeight, "Hair Colour", _colorSwatchSize, _colorSwatchSize);

            // Every shirt and every pair of pants the game has.
            List<InventoryItem> shirts = new List<InventoryItem>();
            List<InventoryItem> pants = new List<InventoryItem>();
            foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
            {
                // One fresh item per item type is made only to test its class; items that are
                // neither shirt nor pants are dropped.
                InventoryItem item = InventoryItemHandler.GetNewItemByItemType(itemType);
                if (item is ShirtClothing)
                {
                    shirts.Add(item);
                }
                else if (item is PantsClothing)
                {
                    pants.Add(item);
                }
            }
            _shirtBox = new ItemOptionBox(shirts, BoxPosition(1, 3), _boxWidth, _boxHeight, "Shirt");
            _pantsBox = new ItemOptionBox(pants, BoxPosition(0, 4), _boxWidth, _boxHeight, "Pants");

            // Every look box starts on a random choice; the name box is left out.
            _faceBox.Randomize();
            _hairBox.Randomize();
            _facialHairBox.Randomize();
            _skinColorBox.Randomize();
            _hairColorBox.Randomize();
            _shirtBox.Randomize();
            _pantsBox.Randomize();

            _optionBoxes.Add(_faceBox);
            _optionBoxes.Add(_hairBox);
            _optionBoxes.Add(_facialHairBox);
            _optionBoxes.Add(_skinColorBox);
            _optionBoxes.Add(_hairColorBox);
            _optionBoxes.Add(_shirtBox);
            _optionBoxes.Add(_pantsBox);
        }

        /// <summary>
        /// Rows 0 to 4 sit at y 0, 90, 180, 270 and 360, so the last row ends at 440. The height of
        /// 400 + 40 + 30 = 470 leaves 30 pixels under it, and the width is 430.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Five rows of two columns, and a line for the message.
            _baseMenuBounds = new Rectangle(0, 0, _boxWidth * 2 + _boxSpacing, _boxHeight * 5 + _boxSpacing * 4 + 30);
        }

        /// <summary>
        /// Column 1, row 3 gives (220, 270): each step adds one box and one gap.
        /// </summary>
        private static Vector2 BoxPosition(int column, int row)
        {
            return new Vector2(column * (_boxWidth + _boxSpacing), row * (_boxHeight + _boxSpacing));
        }

        /// <summary>
        /// The beardstache is the facial hair the player wears by default, "borland"; none has no
        /// texture.
        /// </summary>
        private static string FacialHairVariation(FacialHairStyle facialHairStyle)
        {
            switch (facialHairStyle)
            {
                case FacialHairStyle.BEARDSTACHE:
                    return "borland";
                default:
                    return null;
            }
        }

        private void NameEntered(object sender, EventArgs args)
        {
            // While a prompt is up, further Enter presses are ignored, so a second prompt is never
            // stacked on the first.
            if (_startMenuState.IsPromptOpen)
            {
                return;
            }

            string name = _nameBox.Text;
            if (name.Length == 0)
            {
                _message = "The character needs a name";
                return;
            }
            // Names are compared ignoring case, so "Rex" is refused when "REX" is saved.
            foreach (PlayerData playerData in IOHandler.GetExistingPlayersData())
            {
                if (string.Equals(playerData._playerName, name, StringComparison.OrdinalIgnoreCase))
                {
                    _message = "A character of that name exists";
                    return;
                }
            }

            // The lambda captures name now, so typing after the prompt opens does not change the
            // character made; the no choice gets no handler.
            _startMenuState.ShowPrompt("Create " + name + "?", (s, e) => CreateCharacter(name), null);
        }

        private void CreateCharacter(string name)
        {
            // The same size as a saved player gets when it is loaded.
            PlayerEntity playerEntity = new PlayerEntity(0, 0, 37, 112);
            playerEntity.MachineName = name;
            // Each box's choice is read when yes is picked, not when Enter was pressed.
            playerEntity.SetFaceVariation(_faceBox.GetTexture());
            playerEntity.SetHairVariation(_hairBox.GetTexture());
            playerEntity.SetFacialHairVariation(_facialHairBox.GetTexture());
            // These casts hold because the two boxes were filled only with SkinColor and HairColor
            // values.
            playerEntity.SetSkinColor((SkinColor)_skinColorBox.GetSelectedObject());
            playerEntity.SetHairColor((HairColor)_hairColorBox.GetSelectedObject());

            List<ArmorItem> clothes = new List<ArmorItem>();
            foreach (ItemOptionBox clothesBox in new ItemOptionBox[] { _shirtBox, _pantsBox })
            {
                // A choice that is not an ArmorItem, a null included, adds nothing, so the list
                // may hold fewer than two items.
                if (clothesBox.GetItem() is ArmorItem)
                {
                    clothes.Add((ArmorItem)clothesBox.GetItem());
                }
            }

            _startMenuState.CreateCharacter(playerEntity, clothes);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (OptionBox box in _optionBoxes)
            {
                // Box positions are relative to the menu, so each box gets the menu's position
                // every frame.
                box.Update(gameTime, _position);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            foreach (OptionBox box in _optionBoxes)
            {
                box.Draw(spriteBatch, _position);
            }

            Vector2 messageSize = ContentHandler._spriteFont.MeasureString(_message);
            // The message is centred across the menu and 20 pixels above its bottom, and cast to
            // int so the text lands on whole pixels.
            Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, _message,
                new Vector2((int)(X + Width / 2 - messageSize.X / 2), (int)(Y + Height - 20)), Color.Cyan, Color.Black);
        }

        public override void CleanUp()
        {
            base.CleanUp();

            _nameBox.CleanUp();
        }
    }
}
