/*
 * Keeps a table of named sounds and plays them by name. Init must run first: it builds one "Audio"
 * object holding an AudioSource per sound, copying clip, loop and mixer group, and caches the
 * settings controller that every volume calculation reads. Each play call finds the sound by name
 * and scales volume by the global volume setting, the sound's base volume and a random jitter. It
 * also jitters pitch, then plays either the sound's own source or a source the caller passes in.
 * Crossfades share one coroutine slot, so starting a new one cancels the one in flight.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

/// <summary>
/// Inspector-editable definition of one sound. Each variance field is the full width of a random
/// spread centred on its base value.
/// </summary>
[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;
    public bool loop;
    public AudioMixerGroup mixerGroup;

    [Range(0f, 1f)]
    public float volume = 0.75f;
    [HideInInspector]
    public AudioSource source;

    [Range(0f, 1f)]
    public float volumeVariance = 0.1f;

    [Range(0.1f, 3)]
    public float pitch = 1;

    [Range(0f, 1f)]
    public float pitchVariance = 0.1f;
}

public class AudioController : Controller
{
    public AudioMixerGroup defaultMixerGroup;
    public Sound[] sounds;

    private SettingsController settingsController;
    /// <summary>
    /// Handle of the crossfade in progress, kept so FadePlay can stop it before starting another.
    /// </summary>
    private Coroutine fadeCoroutine;

    // Init will initialize the sounds.
    public override void Init()
    {
        settingsController = Controllers.settingsController;

        // All per-sound sources share this one new object, which is not parented under the
        // controller.
        GameObject obj = new GameObject("Audio");
        foreach (Sound s in sounds)
        {
            s.source = obj.AddComponent<AudioSource>();
            s.source.clip = s.clip;

            s.source.loop = s.loop;

            // Sounds without their own mixer group route through defaultMixerGroup.
            if (s.mixerGroup != null)
            {
                s.source.outputAudioMixerGroup = s.mixerGroup;
            }
            else
            {
                s.source.outputAudioMixerGroup = defaultMixerGroup;
            }
        }
    }

    public AudioClip Clip(string soundName)
    {
        // Array.Find returns the first sound with a matching name, so a later duplicate is never
        // reached. Unlike the play methods, a miss returns null with no warning.
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            return null;
        }

        return s.source.clip;
    }

    public void PlayAtSource(string soundName, AudioSource source)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        // Copies the definition onto the caller's source, so the sound plays from that object
        // while the shared source is left untouched.
        source.clip = s.source.clip;

        source.outputAudioMixerGroup = s.source.outputAudioMixerGroup;

        source.loop = s.loop;

        // With volume setting 1, base 0.75 and variance 0.1, the factor is drawn from 0.95 to
        // 1.05, giving 0.7125 to 0.7875. Pitch 1 with variance 0.1 likewise gives 0.95 to 1.05.
        source.volume = settingsController.volume * s.volume * (1 + Random.Range(-s.volumeVariance / 2, s.volumeVariance / 2));
        source.pitch = s.pitch * (1 + Random.Range(-s.pitchVariance / 2, s.pitchVariance / 2));

        source.Play();
    }

    public void PlayOnceAtSource(string soundName, AudioSource source)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        // The guard reads the shared source built in Init, not the passed one, so this plays only
        // while that shared source is silent.
        if (!s.source.isPlaying)
        {
            source.clip = s.source.clip;

            source.outputAudioMixerGroup = s.source.outputAudioMixerGroup;

            source.loop = s.loop;

            source.volume = settingsController.volume * s.volume * (1 + Random.Range(-s.volumeVariance / 2, s.volumeVariance / 2));
            source.pitch = s.pitch * (1 + Random.Range(-s.pitchVariance / 2, s.pitchVariance / 2));

            source.Play();
        }
    }

    public void Play(string soundName)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        s.source.volume = settingsController.volume * s.volume * (1 + Random.Range(-s.volumeVariance / 2, s.volumeVariance / 2));
        s.source.pitch = s.pitch * (1 + Random.Range(-s.pitchVariance / 2, s.pitchVariance / 2));
        // Play on a source that is already playing restarts it from the beginning.
        s.source.Play();
    }

    public void FadePlay(string fadeName, string soundName)
    {
        Sound fade = System.Array.Find(sounds, item => item.name == fadeName);
        if (fade == null)
        {
            Debug.LogWarning("Sound: " + fadeName + " not found!");
            return;
        }

        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        // Cancels any earlier crossfade so two coroutines never drive the same volumes at once.
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeAndPlay(fade, s));
    }

    public void PlayOnce(string soundName)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        // Skips the call while the sound is still playing, so rapid repeats neither restart nor
        // stack it.
        if (!s.source.isPlaying)
        {
            s.source.volume = settingsController.volume * s.volume * (1 + Random.Range(-s.volumeVariance / 2, s.volumeVariance / 2));
            s.source.pitch = s.pitch * (1 + Random.Range(-s.pitchVariance / 2, s.pitchVariance / 2));
            s.source.Play();
        }
    }

    public void PlayOneShot(string soundName)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        if (!s.source.isPlaying)
        {
            s.source.volume = settingsController.volume * s.volume * (1 + Random.Range(-s.volumeVariance / 2, s.volumeVariance / 2));
            s.source.pitch = s.pitch * (1 + Random.Range(-s.pitchVariance / 2, s.pitchVariance / 2));
            // Plays the Sound's own clip field layered on the source, rather than replacing what
            // the source is playing.
            s.source.PlayOneShot(s.clip);
        }
    }

    public void Stop(string soundName)
    {
        Sound s = System.Array.Find(sounds, item => item.name == soundName);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        s.source.Stop();
    }

    public void Fade(string soundName, float time = 10)
    {
        Sound sound = System.Array.Find(sounds, item => item.name == soundName);
        if (sound == null)
        {
            Debug.LogWarning("Sound: " + soundName + " not found!");
            return;
        }

        // Tweens volume to zero over time seconds (10 by default) without stopping the source, so
        // it keeps playing silently until a play call resets the volume.
        DOTween.To(() => sound.source.volume, x => sound.source.volume = x, 0, time);
    }

    /// <summary>
    /// Fades the old sound out over 0.5 s, then fades the new one in to the volume setting times its
    /// base volume over 0.5 s, without jitter.
    /// </summary>
    IEnumerator FadeAndPlay(Sound oldSound, Sound newSound)
    {
        // Stopping this coroutine midway does not stop tweens it has already started.
        DOTween.To(() => oldSound.source.volume, x => oldSound.source.volume = x, 0, 0.5f);

        yield return new WaitForSeconds(0.5f);

        // A new sound that is already playing keeps its position and ramps up from its current
        // volume instead of from zero.
        if (!newSound.source.isPlaying)
        {
            newSound.source.volume = 0;
            newSound.source.Play();
        }

        DOTween.To(() => newSound.source.volume, x => newSound.source.volume = x, settingsController.volume * newSound.volume, 0.5f);

        yield return new WaitForSeconds(0.5f);
    }
}
