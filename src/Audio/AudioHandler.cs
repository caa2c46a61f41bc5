/*
 * Plays sound effects through an XACT engine and background music through MediaPlayer, all from
 * static state shared between calls. Initialize must run first, because the cue methods and Update
 * use the engine and banks it creates. Each Update pumps the engine. While the window has focus
 * and no song plays, Update either starts a song that a worker thread has loaded or has
 * PlayRandomSong choose one by depth and time of day and queue its load. Two flags pass the loaded
 * song from that thread to Update, which also fades the credits that Draw shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using SpaceGame.Entities;
using SpaceGame.Entities.Items.Weapons;
using SpaceGame.IO;
using SpaceGame.Network;
using SpaceGame.XML;
using SpaceGame.Utils;
using SpaceGame.Particles;
using SpaceGame.States;
using SpaceGame.Types;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;

using System.Threading;

namespace SpaceGame.Audio
{
    class AudioHandler
    {
        private static float _musicVolumePercent = 1.0f;
        private static int _curFadeInTime = 0; // How long in millisecond a song has been in progress
        private const int FADE_IN_TIME = 10 * 1000;
        private const int FADE_OUT_TIME = 10 * 1000;

        private static int _nextPlaySongDelayMS = 0; // Stores the random value of when to play the next song
        private const int RAND_SONG_DELAY_MIN_MS = 10 * 1000; // The minimum random value of the next time to play a song.
        private const int RAND_SONG_DELAY_MAX_MS = 20 * 1000; // The maximum random value of the next time to play a song.

        private static int _curPlaySongDelayTimeMS = 0;

        private static List<SongData> _songDatas = new List<SongData>();
        private static List<SongData> _daySongs = new List<SongData>();
        private static List<SongData> _dawnSongs = new List<SongData>();
        private static List<SongData> _nightSongs = new List<SongData>();
        private static List<SongData> _duskSongs = new List<SongData>();
        private static SongData _curSongData = null;

        private static Song _curSong = null;
        private static bool _newSongLoaded = false;
        private static bool _songLoadPending = false;

        private static AudioEngine _soundFXEngine;
        private static WaveBank _soundFXWaveBank;
        private static SoundBank _soundFXSoundBank;
        private static AudioEmitter _audioEmitter;
        private static AudioListener _audioListener;

        private static float _songCreditsAlpha = 0.0f;
        /// <summary>
        /// Credits are held up for 6000 ms after a song starts, and the fade in and fade out in
        /// Update run on top of that window.
        /// </summary>
        private static float _songCreditDisplayTime = 6 * 1000; // show song credit for 6 seconds
        private static float _songCreditDisplayTimeRemaining;

        private static String _byString = "By ";

        public static void Initialize()
        {
            _nextPlaySongDelayMS = MathUtils.random.Next(RAND_SONG_DELAY_MIN_MS, RAND_SONG_DELAY_MAX_MS);

            // The wave bank and sound bank are built on the engine, so the engine has to exist
            // first; all three load from fixed paths relative to the working directory.
            _soundFXEngine = new AudioEngine(@"Content\Audio\SOL_SoundFX.xgs");
            _soundFXWaveBank = new WaveBank(_soundFXEngine, @"Content\Audio\Wave Bank.xwb");
            _soundFXSoundBank = new SoundBank(_soundFXEngine, @"Content\Audio\Sound Bank.xsb");
            _audioEmitter = new AudioEmitter();
            _audioListener = new AudioListener();

            // Raises the Default category to 3.0 times its authored level, so cues in it play
            // louder until SetCategoryVolume changes it.
            _soundFXEngine.GetCategory("Default").SetVolume(3.0f);
        }

        public static void PlayPositionalSoundFX(String cueName, Vector2 emitPosition)
        {
            // Sounds play only on the start menu or while the game runs; in any other state the
            // call does nothing.
            if (SpaceGame.GetState() as StartMenuState != null || SpaceGame.GameRunning)
            {
                Cue cue = _soundFXSoundBank.GetCue(cueName);

                Vector2 playerPosition = SpaceGame._playerEntity.CurGlobalCenter;

                float soundZ = GeomUtils.distance(playerPosition.X, playerPosition.Y, emitPosition.X, emitPosition.Y);

                // The listener stays at its default origin and the emitter is placed straight down
                // the Z axis at the player-to-source distance, so only distance, not direction,
                // changes how the cue is spatialized.
                _audioEmitter.Position = new Vector3(0, 0, soundZ);
                cue.Apply3D(_audioListener, _audioEmitter);
                cue.Play();
            }
        }

        public static Cue GetCue(String cueName)
        {
            return _soundFXSoundBank.GetCue(cueName);
        }

        public static AudioListener PlayPositionalSoundFX(Cue cue, AudioEmitter audioEmitter)
        {
            if (SpaceGame.GetState() as StartMenuState != null || SpaceGame.GameRunning)
            {
                // The caller's own emitter is applied, so the caller sets its position; the shared
                // listener is returned whether or not the cue played.
                cue.Apply3D(_audioListener, audioEmitter);
                cue.Play();
            }

            return _audioListener;
        }

        /// <summary>
        /// This method plays a SoundFX by specifying the cue name of the sound.
        /// If the audio category has been set to play only one of this kind of sound at a time,
        /// then calling this method will interrupt and stop the previous play of the sound.
        /// </summary>
        public static void PlaySoundFX(String cueName)
        {
            if (SpaceGame.GetState() as StartMenuState != null || SpaceGame.GameRunning)
            {
                Cue cue = _soundFXSoundBank.GetCue(cueName);          
                cue.Play();
            }
        }

        public static void LoadContent()
        {
            foreach (SongData songData in _songDatas)
            {
            }
        }

        public static void TempPlayFlare()
        {
            return;
        }

        public static void Update(GameTime gameTime, Map map)
        {
            // The XACT engine needs this per-frame pump for playing cues and their 3D settings to
            // advance.
            _soundFXEngine.Update();

            // Music logic runs only while the window has focus and nothing is playing, so this
            // code never cuts off a song in progress.
            if (SpaceGame.HasFocus() && MediaPlayer.State == MediaState.Stopped)
            {
                if (_newSongLoaded)
                {
                    // Both flags clear before playing, so the next time playback stops the else
                    // branch starts a new random pick.
                    _newSongLoaded = false;
                    _songLoadPending = false;

                    if (_curSong != null)
                    {
                        try
                        {
                            // Volume is the song's modifier times the setting divided by 11; a
                            // modifier of 0.8 with MusicVolume 11 gives 0.8, and with MusicVolume
                            // 5 about 0.36.
                            MediaPlayer.Volume = _curSongData.VolumeModifier * ((float)Settings.MusicVolume / 11.0f);
                            MediaPlayer.Play(_curSong);
                            // The credit timer restarts only if Play succeeds; an exception from
                            // Play is swallowed with the flags already cleared, so the next
                            // stopped frame picks another song.
                            _songCreditDisplayTimeRemaining = _songCreditDisplayTime;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (!_songLoadPending)
                {
                    // This branch is skipped while a load is still pending, so only one load is
                    // queued until _newSongLoaded turns true.
                    PlayRandomSong(map);
                }
            }

            // The countdown runs every frame and goes negative once the credit time is over; only
            // whether it is above zero matters.
            _songCreditDisplayTimeRemaining -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Alpha moves by half the elapsed seconds, so a full fade takes 2 seconds; a 16 ms
            // frame moves it by 0.008.
            float songCreditIncRate = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f) * 0.5f;
            if (_songCreditDisplayTimeRemaining > 0)
            {
                if (_songCreditsAlpha < 1.0f)
                {
                    _songCreditsAlpha += songCreditIncRate;
                    if (_songCreditsAlpha > 1.0f)
                    {
                        _songCreditsAlpha = 1.0f;
                        return;
                    }
                }
            }
            else
            {
                // Once the 6 seconds run out, alpha falls back to 0 over about 2 seconds, and Draw
                // then stops drawing the credits.
                if (_songCreditsAlpha > 0.0f)
                {
                    _songCreditsAlpha -= songCreditIncRate;
                    if (_songCreditsAlpha < 0.0f)
                    {
                        _songCreditsAlpha = 0.0f;
                    }
                }
            }
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            if (_songCreditsAlpha > 0.0f)
            {
                spriteBatch.Begin();
                // Title and author lines sit 40 and 30 pixels above the bottom of the screen, with
                // both fill and stroke colours scaled by the fade alpha.
                Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, _curSongData.Name, new Vector2(20, SpaceGame.SCREEN_HEIGHT - 40), Color.Cyan * _songCreditsAlpha, Color.Black * _songCreditsAlpha);
                Graphics.DrawStrokedString(spriteBatch, ContentHandler._spriteFont, _byString + _curSongData.Author, new Vector2(20, SpaceGame.SCREEN_HEIGHT - 30), Color.Cyan * _songCreditsAlpha, Color.Black * _songCreditsAlpha);
                spriteBatch.End();
            }
        }

        public static void StopCue(Cue cue)
        {
            // Stops the cue at once rather than letting it play out as authored.
            cue.Stop(AudioStopOptions.Immediate);
        }

        public static void SetCategoryVolume(String categoryName, float volume)
        {
            _soundFXEngine.GetCategory(categoryName).SetVolume(volume);
        }

        public static void SetMusicVolume(float volume)
        {
            if (_curSongData != null)
            {
                // Unlike Update, this multiplies the given volume directly by the song's modifier;
                // before any song has been chosen the call has no effect.
                MediaPlayer.Volume = volume * _curSongData.VolumeModifier;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread: it loads the song from the path passed as state, and only
        /// after _curSong is assigned does it set _newSongLoaded for Update to act on.
        /// </summary>
        private static void ThreadedStartSong(object stateInfo)
        {
            if (_curSong != null)
            {
                _curSong = null;
            }

            string songPath = stateInfo as string;
            _curSong = ContentHandler.GetSong(songPath);
            _newSongLoaded = true;
        }

        public static void PlayStep(LivingEntity entity, Tile tile)
        {
            // Steps play only while _timeSinceLastStep is 0 or less; setting it to 300 below
            // blocks later calls until it is lowered again.
            if (entity._timeSinceLastStep > 0)
                return;

            /*Hack - we don't wait for any collision checks, so many times we are not actually on
             * the tile we want. Difficult to wire this in because we're preloading */
            entity._timeSinceLastStep = 300;

            // Without a tile, the entity's last recorded tile ID is used, and the ID is written
            // back at the end so the next call without a tile sees the same surface.
            int tileID = entity.LastTileTypeID;
            if (tile != null)
            {
                tileID = tile.TileID;
            }

            // A grass covering takes precedence over the tile ID; otherwise IDs 2 and 13 give the
            // sand sound and every other ID the floor sound.
            if (tile != null && tile.CoveringType == CoveringType.GRASS)
            {
                PlaySoundFX("FootstepGrass");
            }
            else
            {
                switch (tileID) {
                    case 2:
                    case 13:
                        PlaySoundFX("FootstepSand");
                        break;

                    default:
                        PlaySoundFX("FootstepFloor");
                        break;
                }
            }

            entity.LastTileTypeID = tileID;
        }

        private static void PlayRandomSong(Map map)
        {
            PlayerEntity player = SpaceGame._playerEntity;

            List<SongData> possibleSongs = new List<SongData>();

            String location = "surface";
            // The player counts as underground once its tile row, Y divided by tile height, is
            // more than 15 rows below ground level; with ground at row 100, row 116 is underground
            // and row 115 is still surface.
            if (player.Y / Map.TILE_HEIGHT > map._groundLevelTileY + 15)
            {
                location = "underground";
            }

            // Find all the songs of the apprpriate "location"
            List<SongData> locationSongs = new List<SongData>();

            // Find all of the songs in this time of day
            List<SongData> timeOfDaySongs = new List<SongData>();
            foreach (SongData sd in _songDatas)
            {
                if (sd.Location == location)
                    locationSongs.Add(sd);

                // Time strings are compared case-sensitively here, dawn is grouped with day and
                // dusk with night, and songs marked any fit every time of day.
                if (sd.Time == "any")
                    timeOfDaySongs.Add(sd);
                // Check if this is the time of day specified for this song
                else if (sd.Time == "dawn" || sd.Time == "day")
                {
                    if (map.IsDay())
                        timeOfDaySongs.Add(sd);
                }
                else if (sd.Time == "dusk" || sd.Time == "night")
                {
                    if (map.IsNight())
                        timeOfDaySongs.Add(sd);
                }
            }

            // If we don't have more than 2 songs of the appropriate location, just add them all to the possible songs
            if (locationSongs.Count() <= 2)
            {
                // With two or fewer songs for this location the time of day is ignored, so a small
                // location pool still offers a choice.
                possibleSongs.AddRange(locationSongs);
            }
                // Add only the songs of the appropriate location
            else
            {
                // Add to possible songs any songs that are in thhis time of day and that match the aporpriate location
                foreach (SongData loc in locationSongs)
                {
                    // With three or more location songs, only those that also passed the
                    // time-of-day check are kept.
                    if (timeOfDaySongs.Contains(loc))
                        possibleSongs.Add(loc);
                }
            }

            // Play a random song
            int numSongs = possibleSongs.Count();
            if (numSongs > 0)
            {
                int songNum = MathUtils.random.Next(numSongs);
                SongData sd = possibleSongs[songNum];
                // Stops the player, then sets _songLoadPending so Update queues no second load
                // before the worker thread finishes.
                MediaPlayer.Stop();
                _curSongData = sd;
                _songLoadPending = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedStartSong), _curSongData.Path);
            }
            else
            {
                // When no song fits the filters, any song from the full list is picked instead.
                _curSongData = _songDatas[MathUtils.random.Next(0, _songDatas.Count)];
                _songLoadPending = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedStartSong), _curSongData.Path);
            }
        }

        public static void AddSongData(SongData songData)
        {
            // Time is matched here without regard to case, and a song with any other time value,
            // such as any, goes only into the full list.
            switch (songData.Time.ToUpper())
            {
                case "DAY":
                    _daySongs.Add(songData);
                    break;
                case "DAWN":
                    _dawnSongs.Add(songData);
                    break;
                case "NIGHT":
                    _nightSongs.Add(songData);
                    break;
                case "DUSK":
                    _duskSongs.Add(songData);
                    break;
            }

            // Every song joins _songDatas, which is the list PlayRandomSong draws from.
            _songDatas.Add(songData);
        }
    }
}
