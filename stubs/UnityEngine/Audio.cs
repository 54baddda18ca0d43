// Stand-in for Unity (not Unity): clips know their length from the WAV header; a source plays for
// that long in stand-in time.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>Length = data bytes / (sample rate * channels * bytes per sample), from the fmt and data chunks.</summary>
        internal static AudioClip FromWav(byte[] bytes)
        {
            if (bytes.Length < 12 || BitConverter.ToInt32(bytes, 0) != 0x46464952)
                return null;
            int channels = 0, rate = 0, bits = 0;
            for (int pos = 12; pos + 8 <= bytes.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(bytes, pos + 10);
                    rate = BitConverter.ToInt32(bytes, pos + 12);
                    bits = BitConverter.ToInt16(bytes, pos + 22);
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits > 0)
                {
                    return new AudioClip { length = size / (float)(rate * channels * (bits / 8)) };
                }

                pos += 8 + size + (size & 1);
            }

            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        private float _endTime;
        private bool _playing;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying => _playing && (loop || Time.realtimeSinceStartup < _endTime);

        public void Play()
        {
            _playing = clip != null;
            _endTime = Time.realtimeSinceStartup + (clip?.length ?? 0f);
        }
    }
}
