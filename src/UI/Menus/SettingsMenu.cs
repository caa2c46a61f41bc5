/*
 * Builds the resolution choices from the graphics adapter and makes twelve volume labels. It
 * places six FaceOptionBoxes in a grid through AddBox and starts each box at its current setting,
 * clamped to the box's range. Each Update lets every box take input, then ApplyChanges compares
 * each box's index with its setting and applies any differences. The resolution box's index also
 * picks the matching entry of _displayModes, which runs in step with its labels.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Audio;
using SpaceGame.IO;

namespace SpaceGame.UI.Menus
{
    /// <summary>
    /// The settings of IO.Settings, one option box each: resolution, screen mode, anti-aliasing,
    /// shadow quality and the music and sound volumes. A change takes effect at once through
    /// SpaceGame (or the audio handler for the volumes) and is written to the settings database
    /// through IOHandler, so it is kept for the next start.
    /// </summary>
    class SettingsMenu : Menu
    {
        /// <summary>
        /// Sizes and gap in pixels, used both to place the boxes and to size the menu's base
        /// bounds.
        /// </summary>
        private static int _boxWidth = 210;
        private static int _boxHeight = 80;
        private static int _boxSpacing = 10;

        /// <summary>
        /// Volume levels run from 0 to 11; the stored level is divided by 11 to give the volume.
        /// </summary>
        private static int _maxVolume = 11;

        /// <summary>
        /// One entry per resolution label in the same order; a null entry stands for a current
        /// resolution the adapter does not list, and ApplyChanges never applies it.
        /// </summary>
        private List<DisplayMode> _displayModes = new List<DisplayMode>();

        private FaceOptionBox _resolutionBox;
        private FaceOptionBox _screenModeBox;
        private FaceOptionBox _antiAliasingBox;
        private FaceOptionBox _shadowQualityBox;
        private FaceOptionBox _musicVolumeBox;
        private FaceOptionBox _soundFXVolumeBox;

        /// <summary>
        /// Every box in the order it was made, for Update and Draw.
        /// </summary>
        private List<OptionBox> _optionBoxes = new List<OptionBox>();

        public SettingsMenu()
        {
            // The resolutions offered are the display adapter's modes, one per size, and the
            // current one if the adapter does not list it.
            List<string> resolutionLabels = new List<string>();
            // Stays -1 until a listed mode matches the current resolution.
            int resolutionIndex = -1;
            foreach (DisplayMode displayMode in SpaceGame.GetGraphicsAdapter().SupportedDisplayModes)
            {
                string label = ResolutionLabel(displayMode.Width, displayMode.Height);
                if (resolutionLabels.Contains(label))
                {
                    continue;
                }
                // The index is the count before the add, which is where the label is about to go:
                // with two labels already listed, a match gets index 2.
                if (displayMode.Width == Settings.ResolutionX && displayMode.Height == Settings.ResolutionY)
                {
                    resolutionIndex = resolutionLabels.Count;
                }
                resolutionLabels.Add(label);
                _displayModes.Add(displayMode);
            }
            // An unlisted current resolution becomes the last label, paired with a null mode.
            if (resolutionIndex == -1)
            {
                resolutionIndex = resolutionLabels.Count;
                resolutionLabels.Add(ResolutionLabel(Settings.ResolutionX, Settings.ResolutionY));
                _displayModes.Add(null);
            }

            List<string> volumeLabels = new List<string>();
            // Uses <= so there are twelve labels, 0 to 11, and label i sits at index i, so a box's
            // index is the stored level itself.
            for (int i = 0; i <= _maxVolume; i++)
            {
                volumeLabels.Add(i.ToString());
            }

            // The labels serve as the boxes' texture names too; these boxes only show text.
            _resolutionBox = AddBox(resolutionLabels, 0, 0, "Resolution");
            // Index 1 is "Fullscreen", which ApplyChanges turns into SetFullscreen(true).
            _screenModeBox = AddBox(new List<string>() { "Windowed", "Fullscreen" }, 1, 0, "Screen Mode");
            _antiAliasingBox = AddBox(new List<string>() { "Off", "On" }, 0, 1, "Anti-Aliasing");
            _shadowQualityBox = AddBox(new List<string>() { "Low", "High" }, 1, 1, "Shadow Quality");
            _musicVolumeBox = AddBox(volumeLabels, 0, 2, "Music Volume");
            _soundFXVolumeBox = AddBox(volumeLabels, 1, 2, "Sound Volume");

            _resolutionBox.OptionIndex = resolutionIndex;
            // A stored value outside the range is clamped, so it differs from the setting. On the
            // first Update, ApplyChanges then writes the clamped value back: a stored screen mode
            // of 5 becomes 1 and is applied and saved.
            _screenModeBox.OptionIndex = ClampIndex(Settings.ScreenModeIndex, 1);
            _antiAliasingBox.OptionIndex = ClampIndex(Settings.AntiAliasingIndex, 1);
            _shadowQualityBox.OptionIndex = ClampIndex(Settings.ShadowQualityIndex, 1);
            _musicVolumeBox.OptionIndex = ClampIndex(Settings.MusicVolume, _maxVolume);
            _soundFXVolumeBox.OptionIndex = ClampIndex(Settings.SoundFXVolume, _maxVolume);
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // Two columns of three boxes.
            _baseMenuBounds = new Rectangle(0, 0, _boxWidth * 2 + _boxSpacing, _boxHeight * 3 + _boxSpacing * 2);
        }

        /// <summary>
        /// Places the box at column*(210+10), row*(80+10); column 1, row 2 gives (220, 180). The
        /// box is also added to _optionBoxes, which is how Update and Draw reach it.
        /// </summary>
        private FaceOptionBox AddBox(List<string> labels, int column, int row, string title)
        {
            FaceOptionBox box = new FaceOptionBox(labels, labels,
                new Vector2(column * (_boxWidth + _boxSpacing), row * (_boxHeight + _boxSpacing)), _boxWidth, _boxHeight, title);
            _optionBoxes.Add(box);
            return box;
        }

        private static string ResolutionLabel(int width, int height)
        {
            return width + " x " + height;
        }

        /// <summary>
        /// For example, ClampIndex(-3, 1) gives 0 and ClampIndex(14, 11) gives 11.
        /// </summary>
        private static int ClampIndex(int index, int max)
        {
            if (index < 0)
            {
                return 0;
            }
            if (index > max)
            {
                return max;
            }
            return index;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (OptionBox box in _optionBoxes)
            {
                box.Update(gameTime, _position);
            }

            // Runs after the boxes update, so a pick made this frame is applied in the same frame.
            ApplyChanges();
        }

        /// <summary>
        /// Applies every box that no longer shows its setting's value and, if any did, writes the
        /// settings out.
        /// </summary>
        private void ApplyChanges()
        {
            bool changed = false;

            // The index points into the list that runs in step with the labels; the null entry for
            // an unlisted resolution is skipped, so choosing it changes nothing.
            DisplayMode displayMode = _displayModes[_resolutionBox.OptionIndex];
            if (displayMode != null && (displayMode.Width != Settings.ResolutionX || displayMode.Height != Settings.ResolutionY))
            {
                Settings.ResolutionX = displayMode.Width;
                Settings.ResolutionY = displayMode.Height;
                SpaceGame.ChangeResolution(displayMode.Width, displayMode.Height);
                changed = true;
            }

            if (_screenModeBox.OptionIndex != Settings.ScreenModeIndex)
            {
                Settings.ScreenModeIndex = _screenModeBox.OptionIndex;
                // Index 1 is "Fullscreen".
                SpaceGame.SetFullscreen(Settings.ScreenModeIndex == 1);
                changed = true;
            }

            if (_antiAliasingBox.OptionIndex != Settings.AntiAliasingIndex)
            {
                Settings.AntiAliasingIndex = _antiAliasingBox.OptionIndex;
                SpaceGame.SetAntiAliasing(Settings.AntiAliasingIndex);
                changed = true;
            }

            if (_shadowQualityBox.OptionIndex != Settings.ShadowQualityIndex)
            {
                Settings.ShadowQualityIndex = _shadowQualityBox.OptionIndex;
                SpaceGame.SetShadowQuality(Settings.ShadowQualityIndex);
                changed = true;
            }

            if (_musicVolumeBox.OptionIndex != Settings.MusicVolume)
            {
                Settings.MusicVolume = _musicVolumeBox.OptionIndex;
                // The float cast avoids integer division, which would give 0 for every level below
                // 11; level 6 gives 6/11, about 0.55.
                AudioHandler.SetMusicVolume(Settings.MusicVolume / (float)_maxVolume);
                changed = true;
            }

            if (_soundFXVolumeBox.OptionIndex != Settings.SoundFXVolume)
            {
                Settings.SoundFXVolume = _soundFXVolumeBox.OptionIndex;
                // The sound volume is set on the "Default" category.
                AudioHandler.SetCategoryVolume("Default", Settings.SoundFXVolume / (float)_maxVolume);
                changed = true;
            }

            // Settings are written at most once per frame, however many boxes changed.
            if (changed)
            {
                IOHandler.UpdateSettings();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);

            foreach (OptionBox box in _optionBoxes)
            {
                box.Draw(spriteBatch, _position);
            }
        }
    }
}
