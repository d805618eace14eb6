/*
 * Routes game sound through an AudioMixer. Each SoundCategory maps to a mixer group of the same
 * name and to an exposed "<Category>Volume" parameter, and clips play on a pool of persistent
 * AudioSources. Initialize must run first: it binds the mixer, fills the group lookup that the
 * play paths index, and pushes volumes set earlier. A nesting mute counter, also driven by ad
 * notifications, forces the master parameter to -80 but leaves the stored master volume as it was.
 * GetAudioSource lends a source out of the pool and ReturnAudioSource takes one back.
 */
using System;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager
{
    private static AudioMixer Mixer;
    
    /// <summary>
    /// Filled by Initialize, so indexing it earlier throws KeyNotFoundException. A category whose
    /// group wasn't found maps to null.
    /// </summary>
    private static Dictionary<SoundCategory, AudioMixerGroup> Groups = new Dictionary<SoundCategory, AudioMixerGroup>();
    public static MixerVolumes Volumes = new MixerVolumes();

    public class MixerVolumes
    {
        /// <summary>
        /// Has one slot per enum value and is indexed by the value's integer, so the values must
        /// run from 0 to count-1.
        /// </summary>
        private float[] volumes = new float[Enum.GetValues(typeof(SoundCategory)).Length];

        public float this[SoundCategory index]
        {
            get
            {
                return volumes[(int)index];
            }

            set
            {
                // Only changes are pushed. The stored value is always the requested one, but while
                // muted the master parameter gets -80 instead, so Unmute can restore the real
                // level.
                if (volumes[(int)index] != value)
                {
                    volumes[(int)index] = value;
                    if (index == SoundCategory.Master && SoundManager.MutedCount > 0)
                    {
                        value = -80f;
                    }

                    if (Mixer != null)
                    {
                        Mixer.SetFloat(index + "Volume", value);
                    }
                }
            }
        }
    }

    private static List<AudioSource> createdSources = new List<AudioSource>();

    /// <summary>
    /// Only the 0→1 and 1→0 transitions touch the mixer. For example, after two Mutes and one
    /// Unmute the count is 1 and audio stays silent.
    /// </summary>
    private static int MutedCount = 0;
    private static int createdCounter = 0;

    public static void Initialize(AudioMixer mixer)
    {
        Mixer = mixer;
        foreach (var category in (SoundCategory[])Enum.GetValues(typeof(SoundCategory)))
        {
            Groups[category] = FindGroup(category);
            Mixer.SetFloat(category + "Volume", Volumes[category]);
        }

        // Each show notification must be paired with a hide, or the mute count stays raised.
        NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(WillDisplayAd), "AdapterWillShowModalNotification");
        NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(DidHideAd), "AdapterDidHideModalNotification");
    }

    public static void Mute()
    {
        MutedCount++;
        if (MutedCount == 1 && Mixer != null)
        {
            Mixer.SetFloat(SoundCategory.Master + "Volume", -80f);
        }
    }

    public static void Unmute()
    {
        MutedCount--;
        if (MutedCount < 0)
        {
            MutedCount = 0;
            Debug.LogWarning("Unmute without previous matching mute");
        }

        if (MutedCount == 0 && Mixer != null)
        {
            Mixer.SetFloat(SoundCategory.Master + "Volume", Volumes[SoundCategory.Master]);
        }
    }

    private static void WillDisplayAd(Notification note)
    {
        Mute();
    }

    private static void DidHideAd(Notification note)
    {
        Unmute();
    }

    private static AudioMixerGroup FindGroup(SoundCategory category)
    {
        string categoryName = category.ToString();
        // Matching can return several groups, so the loop takes only the one whose name equals the
        // category exactly.
        AudioMixerGroup[] groups = Mixer.FindMatchingGroups(categoryName);
        foreach (var group in groups)
        {
            if (group.name == categoryName)
            {
                return group;
            }
        }
        Debug.LogError("No group for category named " + category + "; volume control for this category will not work.");
        return null;
    }

    public static AudioSource PlaySound(AudioClip clip, SoundCategory category, float volume, bool loop, float pitch, AudioSource target)
    {
        if (clip == null)
            return null;

        // A caller-supplied target gets only its group and pitch set, keeping its own volume, loop
        // and position. A pooled source is instead reset with the given volume and loop.
        AudioSource source = InitializeSource(target, category);
        if (source == null)
        {
            source = FindAvailableSourceOrCreateNew(category);
            source.transform.position = Vector3.zero;
            source.volume = volume;
            source.loop = loop;
        }
        source.pitch = pitch;

        source.clip = clip;
        AudioController controller = source.GetComponent<AudioController>();
        if (controller)
        {
            controller.Category = category;
        }
        source.Play();
        return source;
    }

    public static AudioSource PlaySound(string clipName, SoundCategory category, float volume = 1, bool loop = false, float pitch = 1)
    {
        return PlaySound(SoundLoader.LoadSound(category, clipName), category, volume, loop, pitch, null);
    }

    public static AudioSource PlaySound(SoundEffect effect)
    {
        var info = SoundFileMapper.GetSoundInfo(effect);

        if (info != null)
            return PlaySound(info.Name, info.Category, info.Volume, info.Loop, info.Pitch);
        return null;
    }

    public static void PlaySound(string clipName, SoundCategory category, AudioSource source)
    {
        // The 0 volume passed here has no effect, because a non-null target skips the volume
        // assignment.
        PlaySound(SoundLoader.LoadSound(category, clipName), category, 0f, false, 1f, source);
    }

    public static void PlaySound(SoundEffect effect, AudioSource source)
    {
        var info = SoundFileMapper.GetSoundInfo(effect);

        if (info != null)
            PlaySound(info.Name, info.Category, source);
    }

    public static AudioSource GetAudioSource(SoundCategory category)
    {
        AudioSource source = FindAvailableSourceOrCreateNew(category);
        source.clip = null;
        source.transform.position = Vector3.zero;
        source.volume = 1f;
        source.loop = false;

        source.GetComponent<AudioController>().Category = category;

        // Removing it hands ownership to the caller, so the pool won't reuse it in the meantime.
        createdSources.Remove(source);
        return source;
    }

    public static void ReturnAudioSource(AudioSource source)
    {
        if (source == null)
            return;

        // A source still in the pool was never lent out, so accepting it would list it twice.
        if (createdSources.Contains(source))
        {
            // This should keep us safe from misusing the manager
            throw new ArgumentException("Can't return this source; already managed by sound manager");
        }

        if (source.isPlaying)
        {
            source.Stop();
        }
        else
        {
            // Rewinds an idle source, since the reuse check below needs time 0.
            source.time = 0f;
        }
        createdSources.Add(source);
    }

    private static AudioSource InitializeSource(AudioSource source, SoundCategory category)
    {
        if (source == null)
            return null;

        source.outputAudioMixerGroup = Groups[category];
        source.pitch = 1f;
        return source;
    }

    private static AudioSource FindAvailableSourceOrCreateNew(SoundCategory category)
    {
        foreach (var source in createdSources)
        {
            // The bool check fails for destroyed objects. A paused source that is not at time 0 is
            // also skipped.
            if(source && !source.isPlaying && source.time == 0)
            {
                return InitializeSource(source, category);
            }
        }

        var newSource = new GameObject("Audio player " + createdCounter++, typeof(AudioSource), typeof(AudioController));
        // Keeps pooled players alive across scene loads, so the references in the pool stay valid.
        GameObject.DontDestroyOnLoad(newSource);
        AudioSource result = newSource.GetComponent<AudioSource>();
        result.minDistance = 10f;
        result.outputAudioMixerGroup = Groups[category];
        createdSources.Add(result);
        return result;
    }
}
