// Stand-in for the Unity engine: audio sources, clips and mixers hold their state; nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds. The setter is the stand-in's own: a blank placeholder clip lasts 1 s
        /// unless the host or a test sets its length.</summary>
        public float length { get; set; } = 1f;
    }

    // Playback runs on Time.unscaledTime, as sound does not follow Time.timeScale; the source's
    // own clock stands still while it is paused. A clip ends after length / |pitch| seconds.
    public class AudioSource : Behaviour
    {
        AudioClip currentClip;
        float currentVolume = 1f, currentPitch = 1f;
        bool playing, paused;
        float clockBase, clockMark;     // the source's clock: clockBase + unscaled time since clockMark unless paused
        float startClock, startPosition; // clip position = startPosition + (clock - startClock) * |pitch|
        float oneShotsEnd = float.NegativeInfinity;

        public bool mute { get; set; }
        public float volume { get => currentVolume; set => currentVolume = Mathf.Clamp01(value); }
        public float pitch
        {
            get => currentPitch;
            set { startPosition = Position(); startClock = Clock(); currentPitch = Mathf.Clamp(value, -3f, 3f); }
        }
        /// <summary>Assigning another clip stops the source, as in the engine.</summary>
        public AudioClip clip
        {
            get => currentClip;
            set { if (!ReferenceEquals(value, currentClip)) playing = false; currentClip = value; }
        }

        public bool isPlaying =>
            !paused && ((playing && !(currentClip == null) && Position() < currentClip.length) || Clock() < oneShotsEnd);

        internal override void ResetState()
        {
            base.ResetState();
            playing = paused = false;
            oneShotsEnd = float.NegativeInfinity;
        }

        public void Play()
        {
            if (paused) UnPause();
            playing = true; startClock = Clock(); startPosition = 0f;
        }

        public void Stop()
        {
            if (paused) UnPause();
            playing = false;
            oneShotsEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (paused) return;
            clockBase = Clock(); paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false; clockMark = Time.unscaledTime;
        }

        /// <summary>Plays the clip over whatever is playing, leaving clip unchanged.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            float end = Clock() + (currentPitch == 0f ? float.PositiveInfinity : clip.length / Mathf.Abs(currentPitch));
            oneShotsEnd = Math.Max(oneShotsEnd, end);
        }

        float Clock() => paused ? clockBase : clockBase + (Time.unscaledTime - clockMark);
        float Position() => playing ? startPosition + (Clock() - startClock) * Mathf.Abs(currentPitch) : 0f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
