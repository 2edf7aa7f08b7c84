// Stand-in for UnityEngine's AudioSource, AudioClip and AudioSettings (one block of samples per frame; the playhead follows the frame clock).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate { get; internal set; } = 48000;
        /// <summary>Frames in the block each playing source renders per engine frame.</summary>
        public const int BlockFrames = 1024, Channels = 2;
    }

    public sealed class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        /// <summary>Sample of the given channel at a clip frame (mono clips feed every channel).</summary>
        internal float Sample(long frame, int channel) => data[frame * channels + Math.Min(channel, channels - 1)];
    }

    public sealed class AudioSource : Behaviour
    {
        private readonly List<(AudioClip clip, float volume, double pos)> oneShots = new List<(AudioClip, float, double)>();
        private double pos;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>The last block (interleaved, AudioSettings.Channels channels) this source played, after its object's OnAudioFilterRead.</summary>
        public float[] LastBlock { get; private set; }

        public float time
        {
            get => clip != null && clip.frequency > 0 ? (float)(pos / clip.frequency) : 0f;
            set => pos = clip != null ? value * clip.frequency : 0;
        }

        /// <summary>Plays from the set time (from the start again if already playing).</summary>
        public void Play() { if (isPlaying) pos = 0; isPlaying = clip != null; }
        public void Stop() { isPlaying = false; pos = 0; oneShots.Clear(); }
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null) oneShots.Add((c, volumeScale, 0)); }

        internal static void MixAll()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                foreach (AudioSource source in go.components.OfType<AudioSource>().ToArray())
                    if (source.isActiveAndEnabled && (source.isPlaying || source.oneShots.Count > 0)) source.Mix();
        }

        private void Mix()
        {
            var block = new float[AudioSettings.BlockFrames * AudioSettings.Channels];
            float dt = Time.unscaledDeltaTime;
            if (isPlaying) isPlaying = Render(clip, block, volume, ref pos, loop, dt);
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                var (c, v, p) = oneShots[i];
                if (Render(c, block, volume * v, ref p, false, dt)) oneShots[i] = (c, v, p); else oneShots.RemoveAt(i);
            }
            foreach (MonoBehaviour mb in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb.isActiveAndEnabled) continue;
                MethodInfo m = MonoBehaviour.FindMessage(mb.GetType(), "OnAudioFilterRead", new[] { typeof(float[]), typeof(int) });
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { block, AudioSettings.Channels }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            LastBlock = block;
        }

        /// <summary>Adds the clip from frame p into the block (resampled to the output rate), then moves p on by
        /// the frame's time, as the playhead follows the clock; false when a non-looping clip has ended.</summary>
        private bool Render(AudioClip c, float[] block, float gain, ref double p, bool looping, float dt)
        {
            if (c == null || c.samples == 0) return false;
            int ch = AudioSettings.Channels;
            double step = c.frequency * (double)pitch / AudioSettings.outputSampleRate, q = p;
            for (int f = 0; f < block.Length / ch; f++, q += step)
            {
                if (q >= c.samples) { if (!looping) break; q %= c.samples; }
                for (int k = 0; k < ch; k++) block[f * ch + k] += c.Sample((long)q, k) * gain;
            }
            p += dt * c.frequency * (double)pitch;
            if (p < c.samples) return true;
            if (!looping) return false;
            p %= c.samples;
            return true;
        }
    }
}
