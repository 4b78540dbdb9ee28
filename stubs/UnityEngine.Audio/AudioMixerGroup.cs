// Stand-in for the engine's UnityEngine.Audio mixer group: a named output, nothing mixed.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
