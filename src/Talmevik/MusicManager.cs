/*
 * Wraps XNA audio in one static class: MediaPlayer plays songs, and an XACT engine with wave and
 * sound banks plays effects and voice lines. The static constructor loads the XACT project files
 * on first use. Voice lines either play at once or join a queue. Update starts queued voices one
 * at a time, each after the previous finishes, and it also calls audioEngine.Update, so it needs
 * calling every frame. The muted flag stops new sounds and voices from starting and MuteAll pauses
 * the music.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Firebird;

namespace Talmevik
{
    internal static class MusicManager
    {
        public const int voiceMax = 2;
        private static Song currentSong;
        private static bool isLooping;
        private static AudioEngine audioEngine;
        private static WaveBank waveBank;
        private static SoundBank soundBank;
        public static AudioCategory sfxCategory;
        private static bool muted = false;
        private static float musicvolume;

        /// <summary>
        /// Setting the volume also applies it to MediaPlayer straight away.
        /// </summary>
        public static float MusicVolume {
            get { return musicvolume; }
            set {
                musicvolume = value;
                MediaPlayer.Volume = value;
            }
        }

        private static float soundvolume;
        /// <summary>
        /// The value is only stored here; nothing in this class passes it to a category or cue.
        /// </summary>
        public static float SoundVolume {
            get { return soundvolume; }
            set {
                soundvolume = value;
            }
        }
        private static bool isPlaying = false;
        private static Cue currentVoice = null;
        private static List<string> voiceQueue;

        /// <summary>
        /// Volumes are set first, and the engine is created before the banks because both banks are
        /// built from it.
        /// </summary>
        static MusicManager()
        {
            MusicVolume = .5f; // Half volume on music
            SoundVolume = 2; // Double volume on sound effects
            // Give our audio engine the path to the XGS file
            audioEngine = new AudioEngine("Content/Audio/xact_project.xgs");
            // Give the wave bank the path to the XWB file
            waveBank = new WaveBank(audioEngine, "Content/Audio/Wave Bank.xwb");
            // Give the sound bank the path to the XSB file
            soundBank = new SoundBank(audioEngine, "Content/Audio/Sound Bank.xsb");
            // Get the Sound Category for the Default sound cues.
            sfxCategory = audioEngine.GetCategory("Default");
            voiceQueue = new List<String>();
        }

        public static bool IsPlaying
        {
            get { return isPlaying; }
        }

        /// <summary>
        /// Loads the song by content asset name and passes it to the Song overload.
        /// </summary>
        public static void PlayMusic(String song, bool isRepeating)
        {
            PlayMusic(Firebird.Game1.content.Load<Song>(song), isRepeating);
        }

        /// <summary>
        /// While a song is marked as playing, this only records the new song without starting it;
        /// Stop must clear isPlaying first. isPlaying becomes true even if Play threw.
        /// </summary>
        public static void PlayMusic(Song song, bool isRepeating)
        {
            currentSong = song;

            if (!isPlaying)
            {
                try
                {
                    MediaPlayer.Play(currentSong);
                }
                catch (Exception) {} // Catch problems with the song exploding
                // The repeat setting is applied even when Play failed.
                MediaPlayer.IsRepeating = isRepeating;
                // Starting then pausing at once means UnmuteAll resumes this song from its start.
                if (muted)
                    MediaPlayer.Pause();
            }
            isPlaying = true;
        }

        public static void PauseMusic()
        {
            MediaPlayer.Pause();
        }

        public static void ResumeMusic()
        {
            MediaPlayer.Resume();
        }

        public static void MuteAll()
        {
            muted = true;
            PauseMusic();
        }

        public static void UnmuteAll()
        {
            muted = false;
            ResumeMusic();
        }

        /// <summary>
        /// Setting this changes only the flag; unlike MuteAll and UnmuteAll it does not pause or
        /// resume music.
        /// </summary>
        public static bool IsMuted
        {
            get { return muted; }
            set { muted = value; }
        }

        public static void Loop()
        {
            isLooping = true;
        }

        /**
         * Stop playing everything.
         */
        public static void Stop()
        {
            MediaPlayer.Stop();
            isLooping = false;
            // Clearing this lets the next PlayMusic call start playback again.
            isPlaying = false;
            currentSong = null;
        }

        /// <summary>
        /// Cues started here play and are forgotten; while muted they are skipped, not deferred.
        /// </summary>
        public static void PlaySound(String cue)
        {
            if(!muted)
                soundBank.PlayCue(cue);
        }

        /// <summary>
        /// Tracks only the voice started from the queue by Update, not voices played immediately.
        /// </summary>
        public static bool WaitVoicePlaying
        {
            get { return currentVoice != null && currentVoice.IsPlaying; }
        }


        /// <summary>
        /// While muted the voice is dropped, not queued. With wait set it joins the queue and null
        /// is returned; otherwise it plays now and its cue is returned. An ArgumentException from
        /// GetCue, as for an unknown cue name, gives null.
        /// </summary>
        public static Cue PlayVoice(String cue, bool wait)
        {
            if(muted)
                return null;
            if (wait)
            {
                voiceQueue.Add(cue);
            }
            else {
                try
                {
                    Cue c = soundBank.GetCue(cue);
                    c.Play();
                    return c;
                }
                catch (ArgumentException) {

                }
            } 
            return null;
        }

        /// <summary>
        /// Drops only waiting voices; the one already playing continues.
        /// </summary>
        public static void ClearVoice()
        {
            voiceQueue.Clear();
        }


        public static void Update(GameTime gameTime)
        {
            if (voiceQueue.Count > 0)  // If there's stuff in the queue and it's not playing any sounds
            {
                // The previous cue is disposed before the next one is fetched, so at most one
                // queued voice is held at a time.
                if (currentVoice == null || !currentVoice.IsPlaying)
                {
                    try
                    {
                        if (currentVoice != null)
                            currentVoice.Dispose();
                        currentVoice = soundBank.GetCue(voiceQueue[0]);
                        currentVoice.Play();
                    }
                    catch (ArgumentException)
                    {

                    }
                    finally
                    {
                        // Runs even when GetCue throws, so a bad cue name is discarded instead of
                        // blocking the rest of the queue.
                        voiceQueue.RemoveAt(0);
                    }
                }
            }
            // The engine is updated on every call, whether or not a voice was queued.
            audioEngine.Update();
        }

        
    }
}
