using System.Collections.Generic;
using UnityEngine;

namespace GalviVo.Game.Audio
{
    /// <summary>
    /// Plays a fixed playlist of background music tracks in sequence, looping the
    /// playlist indefinitely. Tracks are loaded from <c>Resources</c> at startup, so
    /// the audio files must be placed under a folder named <c>Resources</c>.
    /// </summary>
    public sealed class MusicPlaylistPlayer : MonoBehaviour
    {
        /// <summary>Default volume as a 0–1 fraction, used when no saved preference exists.</summary>
        public const float DefaultVolume = 50f / 100f;

        private const string VolumePreferenceKey = "GalviVo.MusicVolume";

        /// <summary>
        /// Volume as a 0–1 fraction, persisted across sessions via
        /// <see cref="PlayerPrefs"/>. Setting it also live-updates the existing
        /// <see cref="AudioSource"/>.
        /// </summary>
        public float Volume
        {
            get
            {
                // While the source exists its live volume is returned; before Awake the saved
                // preference is read.
                if (_audioSource != null)
                    return _audioSource.volume;

                return LoadSavedVolume();
            }

            set
            {
                // Values outside 0–1 are clamped before they are applied and saved, so the
                // preference always stays in range.
                var clamped = Mathf.Clamp01(value);
                if (_audioSource != null)
                    _audioSource.volume = clamped;

                PlayerPrefs.SetFloat(VolumePreferenceKey, clamped);
                PlayerPrefs.Save();
            }
        }

        private static readonly string[] TrackResourcePaths = new[]
        {
            "WT04/Music/HypnoticChill",
            "WT04/Music/YoungVisionaries",
            "WT04/Music/RidingSkyWaves",
            "WT04/Music/Network",
            "WT04/Music/ScalingUp"
        };

        private readonly List<AudioClip> _playlist = new List<AudioClip>();
        private AudioSource _audioSource;
        private int _trackIndex = -1;

        /// <summary>
        /// Sets up the audio source, loads all playlist tracks from <c>Resources</c>, and
        /// starts playback at track index 0.
        /// </summary>
        private void Awake()
        {
            // Looping is left off so the end of each track can be seen in Update and the playlist
            // can advance.
            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.loop = false;
            _audioSource.volume = LoadSavedVolume();

            for (var i = 0; i < TrackResourcePaths.Length; i++)
            {
                var clip = Resources.Load<AudioClip>(TrackResourcePaths[i]);
                // A missing track is logged and skipped, so the playlist may hold fewer clips than
                // TrackResourcePaths.
                if (clip == null)
                {
                    Debug.LogWarning($"[Music] Track not found in Resources at '{TrackResourcePaths[i]}'.");
                    continue;
                }

                _playlist.Add(clip);
            }

            PlayNextTrack();
        }

        /// <summary>
        /// Checks each frame whether the current track has finished, and if so,
        /// advances to the next track in the playlist.
        /// </summary>
        private void Update()
        {
            // When every track failed to load the playlist is empty and nothing is played.
            if (_audioSource != null && !_audioSource.isPlaying && _playlist.Count > 0)
                PlayNextTrack();
        }

        /// <summary>
        /// Advances to and plays the next track in the playlist, wrapping around to the
        /// beginning when the end is reached.
        /// </summary>
        private void PlayNextTrack()
        {
            if (_audioSource == null || _playlist.Count == 0)
                return;

            // The index starts at -1, so the first call plays track 0; with 5 tracks, index 4
            // wraps back to 0.
            _trackIndex = (_trackIndex + 1) % _playlist.Count;
            _audioSource.clip = _playlist[_trackIndex];
            _audioSource.Play();
        }

        /// <summary>
        /// Loads the persisted music volume preference, clamped to the 0–1 range,
        /// falling back to <see cref="DefaultVolume"/> when none has been saved yet.
        /// </summary>
        private static float LoadSavedVolume()
        {
            return Mathf.Clamp01(PlayerPrefs.GetFloat(VolumePreferenceKey, DefaultVolume));
        }
    }
}
