/*
 * Plays one-shot sounds, looped sounds and music from assigned AudioSources and clip lists,
 * applying per-name settings for volume, start time, pitch and fades. Callers name clips by their
 * registered Name; the lookups map that to a NamedClip, and GetSettings picks its SoundSettings or
 * the default. PlaySoundInner and StopSoundInner then apply those settings, tracking at most one
 * fade coroutine per name. One-shot and looped sources are handed out round robin through index
 * properties that wrap. The user's on/off choice is persisted and applied through
 * AudioListener.volume, which a temporary mute can lower but not raise.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : SingletonGameObject<AudioManager>
{
    [SerializeField]
    private AudioSource m_musicAudioSource;
    [SerializeField]
    private List<AudioSource> m_audioSourcesList;
    [SerializeField]
    private List<AudioSource> m_loopedAudioSourcesList;

    [Serializable]
    private class SoundSettings
    {
        /// <summary>
        /// Matched against NamedClip.Name, not the clip asset name. It must be unique, because Init
        /// adds each key to a dictionary.
        /// </summary>
        public string Key = string.Empty;

        
        public float Volume = 1f;
        /// <summary>
        /// Applied as AudioSource.time, in seconds, before each play.
        /// </summary>
        public float StartTime = 0f;
        /// <summary>
        /// A fade time of zero means no fade, and the volume is set outright.
        /// </summary>
        public float FadeInTime = 0f;
        public float FadeOutTime = 0f;
        /// <summary>
        /// When false, a clip already playing on any source of the same pool blocks a new play.
        /// </summary>
        public bool MultiplePlay = false;

        public bool RandomizePitch = false;
        /// <summary>
        /// Used only when RandomizePitch is set, in which case it replaces the caller's pitch.
        /// </summary>
        public float MinPitch = 0.9f;
        public float MaxPitch = 1.1f;
    }

    [Serializable]
    private class NamedClip
    {
        /// <summary>
        /// The name callers pass. Clip.name is the asset name, used to find sources already playing
        /// the clip.
        /// </summary>
        public string Name = string.Empty;
        public AudioClip Clip;
    }

    [SerializeField]
    private List<SoundSettings> m_soundsSettingsList;
    [SerializeField]
    private List<NamedClip> m_soundClips;
    [SerializeField]
    private List<NamedClip> m_musicClips;

    /// <summary>
    /// Used for any clip name that has no entry in m_soundsSettingsList.
    /// </summary>
    [SerializeField]
    private SoundSettings m_defaultSettings = new SoundSettings()
    {
        Key = "Default",
        Volume = 1.0f,
        StartTime = 0.0f,
        FadeInTime = 0.0f,
        FadeOutTime = 0.0f,
        MultiplePlay = false,
        RandomizePitch = false,
        MinPitch = 0.9f,
        MaxPitch = 1.1f
    };

    private Dictionary<string, SoundSettings> m_soundSettingsDict = new Dictionary<string, SoundSettings>();
    /// <summary>
    /// Keyed by registered clip name. A new fade for a name, in or out, stops the one before it.
    /// </summary>
    private Dictionary<string, Coroutine> m_fadingCoroutinesDick = new Dictionary<string, Coroutine>();
    private bool m_isSoundEnabled = false;

    public bool IsSoundEnabled { get { return m_isSoundEnabled; } }

    /// <summary>
    /// Starts at int.MinValue so that the first assignment of 0 differs and is stored.
    /// </summary>
    private int m_audioSourceIndex = int.MinValue;
    private int AudioSourceIndex
    {
        get
        {
            return m_audioSourceIndex;
        }
        set
        {
            if (m_audioSourceIndex != value)
            {
                // Wraps into range: with four sources, incrementing from 3 stores 4 % 4 = 0.
                // Assigning the current value changes nothing.
                m_audioSourceIndex = value % m_audioSourcesList.Count;
            }
        }
    }

    private int m_loopedAudioSourceIndex = int.MinValue;
    private int LoopedAudioSourceIndex
    {
        get
        {
            return m_loopedAudioSourceIndex;
        }
        set
        {
            if (m_loopedAudioSourceIndex != value)
            {
                m_loopedAudioSourceIndex = value % m_loopedAudioSourcesList.Count;
            }
        }
    }



    protected override void Init()
    {
        foreach (SoundSettings soundSettings in m_soundsSettingsList)
        {
            // Dictionary.Add throws on a duplicate Key.
            m_soundSettingsDict.Add(soundSettings.Key, soundSettings);
        }

        AudioSourceIndex = 0;
        LoopedAudioSourceIndex = 0;

        // Loading sound enabled settings, if still undefined - loading default value (true)
        bool isSoundEnabledLoaderResult = PersistentDataManager.Instance.TryGetValue("IsSoundEnabled", out this.m_isSoundEnabled);
        // A missing stored value defaults to on and is written back, so later loads find it.
        if (isSoundEnabledLoaderResult == false)
        {
            this.m_isSoundEnabled = true;
            PersistentDataManager.Instance.SetValue<bool>("IsSoundEnabled", this.m_isSoundEnabled);
        }
        // A volume of 0 silences every source through the listener without touching per-source
        // volumes.
        AudioListener.volume = m_isSoundEnabled ? 1 : 0;

        // Starts the first music clip, so the list needs at least one entry.
        PlayMusic(m_musicClips[0].Name);
    }

    public void PlayRandomSound(params string[] clipNames)
    {
        if (clipNames != null && clipNames.Length != 0)
        {
            // Integer Random.Range excludes the upper bound, so every index from 0 to Length-1 can
            // be chosen.
            PlaySound(clipNames[UnityEngine.Random.Range(0, clipNames.Length)]);
        }
    }


    public void PlaySound(string clipName, float pitch = 1.0f)
    {
        NamedClip namedClip = LoadSoundClip(clipName);
        if (namedClip != null)
        {
            // Matches by clip asset name across all one-shot sources.
            if (!GetSettings(namedClip.Name).MultiplePlay
                && m_audioSourcesList.Find(x => x.clip != null && x.clip.name == namedClip.Clip.name & x.isPlaying) != null)
            {
                //Skip such sound as it's already playing and cannot play multiple at once 
                return;
            }
            // The next source is taken whether or not it is playing, so a busy source is cut off
            // and reused.
            AudioSource source = m_audioSourcesList[AudioSourceIndex];

            PlaySoundInner(source, namedClip, pitch);
            ++AudioSourceIndex;
        }
    }


    public void StopSound(string clipName)
    {
        NamedClip namedClip = LoadSoundClip(clipName);
        // Stops only the first playing source with this clip per call.
        AudioSource source = m_audioSourcesList.Find(x => x.isPlaying && x.clip.name == namedClip.Clip.name);
        if (source != null)
        {
            StopSoundInner(source);
        }
    }


    public void PlayRandomLoopedSound(string[] clipNames)
    {
        if (clipNames != null && clipNames.Length != 0)
        {
            StartPlayLoopedSound(clipNames[UnityEngine.Random.Range(0, clipNames.Length)]);
        }
    }


    public void StartPlayLoopedSound(string clipName, float pitch = 1.0f)
    {
        NamedClip namedClip = LoadSoundClip(clipName);
        if (namedClip != null)
        {
            if (!GetSettings(namedClip.Name).MultiplePlay
                && m_loopedAudioSourcesList.Find(x => x.clip != null && x.clip.name == namedClip.Clip.name & x.isPlaying) != null)
            {
                //Skip such sound as it's already playing and cannot play multiple at once
                return;
            }

            // A playing source is only found when MultiplePlay is set. In that case the clip
            // restarts on that same source, and a fresh source is taken only when none plays it.
            AudioSource source = null;

            //Searching already playing source with this clip
            source = m_loopedAudioSourcesList.Find(x => x.isPlaying && x.clip.name == namedClip.Clip.name);
            //Creating new unused source just if not found
            if (source == null)
            {
                source = m_loopedAudioSourcesList[LoopedAudioSourceIndex];
                ++LoopedAudioSourceIndex;
            }

            source.pitch = pitch;
            PlaySoundInner(source, namedClip, pitch);
        }
    }


    public void StopLoopedSound(string clipName)
    {
        NamedClip namedClip = LoadSoundClip(clipName);
        // Looks the name up among the one-shot clips, so looped clips must be registered in
        // m_soundClips as well.
        AudioSource source = m_loopedAudioSourcesList.Find(x => x.isPlaying && x.clip.name == namedClip.Clip.name);
        if (source != null)
        {
            StopSoundInner(source);
        }
    }


    public void PlayMusic(string clipName, float pitch = 1.0f)
    {
        NamedClip namedClip = LoadMusicClip(clipName);
        if (namedClip != null)
        {
            // Music always uses the single music source, so a new track replaces the current one.
            PlaySoundInner(m_musicAudioSource, namedClip, pitch);
        }
    }


    public void StopMusic()
    {
        StopSoundInner(m_musicAudioSource);
    }


    public void StopAllSounds()
    {
        //Stop all clips which are playing at the moment
        // They are still remaining invoked in controllers, so we need to stop playback to be able to stop them forcibly
        foreach (AudioSource source in m_audioSourcesList)
        {
            // Each playing source is mapped back from clip asset name to registered name and
            // stopped through StopSound, which applies the clip's fade-out.
            if (source.clip != null && source.isPlaying)
            {
                NamedClip namedClip = m_soundClips.Find(x => x.Clip.name.Equals(source.clip.name));
                StopSound(namedClip.Name);
            }
        }
        foreach (AudioSource source in m_loopedAudioSourcesList)
        {
            if (source.clip != null && source.isPlaying)
            {
                // As above, the clip asset name is mapped back to the registered name.
                NamedClip namedClip = m_soundClips.Find(x => x.Clip.name.Equals(source.clip.name));
                StopLoopedSound(namedClip.Name);
            }
        }
    }


    public void SetAudioEnabled(bool enabled)
    {
        // Persists the choice and applies it at once.
        this.m_isSoundEnabled = enabled;
        PersistentDataManager.Instance.SetValue<bool>("IsSoundEnabled", this.m_isSoundEnabled);
        AudioListener.volume = m_isSoundEnabled ? 1 : 0;
    }


    public void SetAudioEnabledTemporary(bool enabled)
    {
        // This can only lower the volume: if the user has turned sound off, passing true still
        // leaves it at 0.
        AudioListener.volume = (m_isSoundEnabled && enabled) ? 1 : 0;
    }


    private void PlaySoundInner(AudioSource audioSource, NamedClip namedClip, float outerPitch)
    {
        // The clip is set first so that the start time applied next belongs to this clip.
        audioSource.clip = namedClip.Clip;

        //Get settings

        SoundSettings settings = GetSettings(namedClip.Name);

        // Sets the volume to settings.Volume; a fade-in then overrides it, starting from 0.
        ApplySettings(audioSource, settings, outerPitch);

        //Play
        audioSource.Play();

        //Set fading
        if (settings.FadeInTime != 0.0f)
        {
            Coroutine fadingCoroutine = null;
            if (m_fadingCoroutinesDick.TryGetValue(namedClip.Name, out fadingCoroutine))
            {
                StopCoroutine(fadingCoroutine);
                // StartCoroutine runs the fade up to its first yield at once, so the volume is
                // already 0 when playback begins.
                fadingCoroutine = StartCoroutine(AudioFade(audioSource, settings.FadeInTime, 0.0f, settings.Volume));
                m_fadingCoroutinesDick[namedClip.Name] = fadingCoroutine;
            }
            else
            {
                m_fadingCoroutinesDick.Add(namedClip.Name, StartCoroutine(AudioFade(audioSource, settings.FadeInTime, 0.0f, settings.Volume)));
            }
        }
    }



    private void StopSoundInner(AudioSource audioSource)
    {
        // Music clips are looked up too, so the music source can be stopped.
        NamedClip namedClip = m_soundClips.Find(x => x.Clip.name.Equals(audioSource.clip.name)) ?? m_musicClips.Find(x => x.Clip.name.Equals(audioSource.clip.name));
        // Settings come from the registered name. With a FadeOutTime set, the clip fades from its
        // current volume to 0 and the fade's end callback stops it.
        SoundSettings settings = GetSettings(namedClip.Name);
        if (settings.FadeOutTime != 0.0f)
        {
            Coroutine fadingCoroutine = null;
            if (m_fadingCoroutinesDick.TryGetValue(namedClip.Name, out fadingCoroutine))
            {
                StopCoroutine(fadingCoroutine);
                fadingCoroutine = StartCoroutine(AudioFade(audioSource, settings.FadeOutTime, audioSource.volume, 0.0f, audioSource.Stop));
                m_fadingCoroutinesDick[namedClip.Name] = fadingCoroutine;
            }
            else
            {
                m_fadingCoroutinesDick.Add(namedClip.Name, StartCoroutine(AudioFade(audioSource, settings.FadeOutTime, audioSource.volume, 0.0f, audioSource.Stop)));
            }
        }
        else
        {
            // With no fade-out configured, the clip stops immediately.
            audioSource.Stop();
        }
    }


    private NamedClip LoadSoundClip(string clipName)
    {
        // Returns null when no clip has this name, and PlaySound then does nothing.
        return m_soundClips.Find(x => x.Name.Equals(clipName));
    }


    private NamedClip LoadMusicClip(string clipName)
    {
        return m_musicClips.Find(x => x.Name.Equals(clipName));
    }


    private SoundSettings GetSettings(string clipName)
    {
        SoundSettings result = null;
        if (!m_soundSettingsDict.TryGetValue(clipName, out result))
        {
            result = m_defaultSettings;
        }
        return result;
    }


    private void ApplySettings(AudioSource source, SoundSettings settings, float outerPitch)
    {
        source.time = settings.StartTime;
        source.volume = settings.Volume;
        if (settings.RandomizePitch)
        {
            // Float Random.Range includes both ends, so the defaults give a pitch from 0.9 to 1.1.
            source.pitch = UnityEngine.Random.Range(settings.MinPitch, settings.MaxPitch);
        }
        else
        {
            // Otherwise the caller's pitch is used, 1.0 by default.
            source.pitch = outerPitch;
        }
    }


    private IEnumerator AudioFade(AudioSource audioSource, float fadeTime, float initValue, float targetValue, Action onFadeEnd = null)
    {
        float timePast = 0.0f;
        while (timePast <= fadeTime)
        {
            // Example: with fadeTime 0.5 from 0 to 1, the volume is 0.5 after 0.25 seconds.
            audioSource.volume = Mathf.Lerp(initValue, targetValue, timePast / fadeTime);
            timePast += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact target, because the last loop step can stop short of it, then runs
        // the end action, such as Stop.
        audioSource.volume = targetValue;
        onFadeEnd.SafeInvoke();
    }
}
