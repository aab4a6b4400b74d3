// Stand-in for Unity's audio: clips keep their samples, sources keep their settings; nothing is heard.
// A playing source counts as playing for its clip's length (unscaled game time), or until stopped when looping.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        internal AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels < 1 || frequency < 1 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: invalid length, channels or frequency");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float started;
        float _volume = 1f;
        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float maxDistance { get; set; } = 500f;
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public bool isPlaying => playing && (loop || Time.unscaledTime - started < (clip != null ? clip.length / Math.Max(Math.Abs(pitch), 1e-6f) : 0f));
        public void Play() { playing = clip != null; started = Time.unscaledTime; }
        public void Stop() { playing = false; }
    }
}
