// Stand-in for the Unity engine (no Unity here): audio clips, sources and the DSP clock. No sound
// is made; a source keeps its play state against the DSP clock.
using System;

namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }

    public sealed class AudioClip : Object
    {
        internal float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        internal double scheduledTime;
        private double _end = double.MinValue;
        private double _pausedLeft = -1;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// True from Play or PlayScheduled until the clip's length has passed on the DSP clock,
        /// unless stopped or paused.
        /// </summary>
        public bool isPlaying { get { return _pausedLeft < 0 && AudioSettings.dspTime < _end; } }

        public void Play()
        {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double time)
        {
            scheduledTime = time;
            _end = time + clip.length;
            _pausedLeft = -1;
        }

        public void Stop()
        {
            _end = double.MinValue;
            _pausedLeft = -1;
        }

        public void Pause()
        {
            if (isPlaying) _pausedLeft = _end - AudioSettings.dspTime;
        }

        public void UnPause()
        {
            if (_pausedLeft < 0) return;
            _end = AudioSettings.dspTime + _pausedLeft;
            _pausedLeft = -1;
        }
    }
}
