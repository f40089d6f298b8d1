// Stand-in for the Unity engine: audio sources, clips and mixers hold their state; nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
