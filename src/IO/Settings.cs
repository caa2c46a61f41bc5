/*
 * Holds the last player ID, screen resolution, screen mode, anti-aliasing and shadow-quality
 * indices, and music and sound-effect volumes as static values. Every property is a plain get/set
 * over its backing field, so one copy is shared by the whole process. No range or consistency
 * check is applied, and any int is stored and returned unchanged.
 */
namespace SpaceGame.IO
{
    class Settings
    {
        static int _lastPlayerID;
        static int _resolutionX;
        static int _resolutionY;
        static int _screenModeIndex;
        static int _antialisingIndex;
        static int _shadowQualityIndex;
        static int _musicVolume;
        static int _soundFXVolume;

        /// <summary>
        /// Nothing here ties this value to any PlayerData instance's id.
        /// </summary>
        public static int LastPlayerID
        {
            get { return _lastPlayerID; }
            set { _lastPlayerID = value; }
        }

        public static int ResolutionX
        {
            get { return _resolutionX; }
            set { _resolutionX = value; }
        }

        public static int ResolutionY
        {
            get { return _resolutionY; }
            set { _resolutionY = value; }
        }

        public static int ScreenModeIndex
        {
            get { return _screenModeIndex; }
            set { _screenModeIndex = value; }
        }

        public static int AntiAliasingIndex
        {
            get { return _antialisingIndex; }
            set { _antialisingIndex = value; }
        }

        public static int ShadowQualityIndex
        {
            get { return _shadowQualityIndex; }
            set { _shadowQualityIndex = value; }
        }

        /// <summary>
        /// Negative or very large volumes are accepted as they are, because neither volume setter
        /// clamps.
        /// </summary>
        public static int MusicVolume
        {
            get { return _musicVolume; }
            set { _musicVolume = value; }
        }

        public static int SoundFXVolume
        {
            get { return _soundFXVolume; }
            set { _soundFXVolume = value; }
        }
    }
}
