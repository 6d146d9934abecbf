/*
 * Plays music, sound effects and voice babble through pools of child AudioSources that Init
 * creates. Music is driven by the RhythmHandler on the same object: PlayMusic registers a looping
 * sound event whose callback alternates between two music sources and schedules the track on the
 * dsp clock, so each repeat starts exactly on a beat. Effects and voices use round-robin indices
 * into their pools, so a new sound takes the oldest source instead of waiting for a free one.
 * Calls must go Awake, then Init, then SetBPM before any PlayMusic, because the pools and the
 * handler's event lists do not exist until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    // Singleton
    public static AudioManager instance;

    // Parameters
    private const int _musicSourcesCount = 2;
    /// <summary>
    /// With eight effect sources, a ninth effect started in quick succession wraps round and
    /// restarts the first source.
    /// </summary>
    private const int _sfxSourcesCount = 8;
    private const int _voiceSourcesCount = 4;

    /************
    ** TRACKS
    ************/
    // [0] -> GameChallenge -> 110 BPM
    // [1] -> GameSlow -> 100 BPM
    // [2] -> GameVoid -> 100 BPM
    // [3] -> GameVoidFast -> 145 BPM
    // [4] -> GameBeginning -> 85 BPM
    // [5] -> GameBeginning_Fast -> 127 BPM
    // [6] -> MenuTrack -> 105 BPM
    // [7] -> TitleTrack -> 104 BPM
    // [8] -> GameOmoc_Slow -> 107 BPM
    // [9] -> GameOmoc_Fast -> 120 BPM
    /************
    ** SFX
    ************/
    // [0] -> SFX_Bus
    // [1] -> SFX_Step
    // [2] -> SFX_Munch
    // [3] -> SFX_Credits
    [SerializeField] private AudioClip[] _tracks, _sfx, _voices;

    // Variables
    private int _sid, _mflip, _vid;
    /// <summary>
    /// Range in seconds between voice repeats; a new value is drawn for each repeat.
    /// </summary>
    private float _minVoiceTime = 0.1f, _maxVoiceTime = 0.2f;
    /// <summary>
    /// Random pitch range applied to every voice play so that repeats of one clip sound varied.
    /// </summary>
    private float _minPitch = 0.9f, _maxPitch = 1.1f;
    private RhythmHandler _rhythmHandler;
    private AudioListener _audioListener;
    private AudioSource[] _musicSources, _sfxSources, _voiceSources;
    /// <summary>
    /// Per effect source, true only for sources that PauseSFX paused, so UnpauseSFX resumes those
    /// alone.
    /// </summary>
    private bool[] _wasSfxPlaying;
    private Coroutine _voiceCtine;
    private float _curVoiceTime;
    private int _curVoiceId;
    private int _curMusicId;

    // Properties

    public int CurrentMusicSID { get { return _mflip; } }

    private void Awake()
    {
        instance = this;
        // The handler must sit on the same GameObject; SetBPM, PlayMusic and the stop methods all
        // use it.
        _rhythmHandler = GetComponent<RhythmHandler>();
    }

    public void Init()
    {
        GameObject go;
        // Risky musics
        _musicSources = new AudioSource[_musicSourcesCount];
        // Two music sources let the next loop be scheduled on one while the other is still
        // playing; see OnMusicPlay.
        for(int i = 0; i < _musicSourcesCount; i++)
        {
            go = new GameObject("Music");
            go.transform.parent = this.gameObject.transform;
            _musicSources[i] = go.AddComponent<AudioSource>();
            // Every source starts at 0.5, the same level the fades lerp down from and OnMusicPlay
            // restores.
            _musicSources[i].volume = 0.5f;
            _musicSources[i].playOnAwake = false;
        }

        // SFX
        _sfxSources = new AudioSource[_sfxSourcesCount];
        _wasSfxPlaying = new bool[_sfxSourcesCount];
        for(int i = 0; i < _sfxSourcesCount; i++)
        {
            go = new GameObject("SFX");
            go.transform.parent = this.gameObject.transform;
            _sfxSources[i] = go.AddComponent<AudioSource>();
            _sfxSources[i].volume = 0.5f;
            _sfxSources[i].playOnAwake = false;
            _wasSfxPlaying[i] = false;
        }

        // Voice
        _voiceSources = new AudioSource[_voiceSourcesCount];
        for(int i = 0; i < _voiceSourcesCount; i++)
        {
            go = new GameObject("VOICE");
            go.transform.parent = this.gameObject.transform;
            _voiceSources[i] = go.AddComponent<AudioSource>();
            _voiceSources[i].volume = 0.5f;
            _voiceSources[i].playOnAwake = false;
        }

        // Needs an AudioListener on this object; it starts disabled and is switched on and off by
        // SetAudioListener.
        _audioListener = GetComponent<AudioListener>();
        _audioListener.enabled = false;
        go = null;
    }

    public void SetAudioListener(bool state) {
        _audioListener.enabled = state;
    }

    /// <summary>
    /// Must be called when loading game scene
    /// </summary>
    public void SetBPM(float bpm) {
        // The BPM is stored first because the handler's Init derives its beat length from it; Init
        // also drops any queued events. At 110 BPM one beat is 60 / 110, about 0.545 seconds.
        RhythmHandler.SetBPM(bpm);
        _rhythmHandler.Init();
    }

    public void PlayVoice(int id)
    {
        // Every voice source gets the clip, because the repeat coroutine replays whichever source
        // is next without setting a clip.
        for (int i = 0; i < _voiceSources.Length; i++)
        {
            _voiceSources[i].clip = _voices[id];
        }

        _voiceSources[_vid].Stop();
        _voiceSources[_vid].pitch = Random.Range(_minPitch, _maxPitch);
        _voiceSources[_vid].Play();
        _vid = (_vid + 1) % _voiceSourcesCount;

        // The interval drawn here is the wait before the coroutine's first repeat.
        _curVoiceTime = Random.Range(_minVoiceTime, _maxVoiceTime);

        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }

        // Restarting the coroutine replaces any earlier voice loop, so this clip then repeats
        // every 0.1 to 0.2 seconds until a stop call.
        _voiceCtine = StartCoroutine(_onVoicePlay());
    }

    public void StopVoice()
    {
        // Ends the repeats but lets sources already playing finish; StopVoiceFull also cuts them
        // off.
        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }
    }

    public void StopVoiceFull()
    {
        if (_voiceCtine != null)
        {
            StopCoroutine(_voiceCtine);
        }

        for(int i = 0; i < _voiceSources.Length; i++) {
            _voiceSources[i].Stop();
        }
    }

    public void PlayMusic(int id, int durInBeats)
    {
        _curMusicId = id;
        // Activate clears every queued event and sets the first beat one beat from now.
        _rhythmHandler.Activate();
        // The delay of 1 makes AddSoundEvent fire OnMusicPlay at once; being looped, it fires
        // again every durInBeats beats, so with 4 the track restarts 4 beats after it started, and
        // with 0 it fires on every beat.
        _rhythmHandler.AddSoundEvent(new RhythmEvent(1, OnMusicPlay, true, durInBeats));
    }

    public void StopMusic(float fadeTime = 0)
    {
        if(fadeTime > 0)
        {
            // The handler keeps running during the fade and is deactivated only when the fade
            // ends.
            StartCoroutine(OnMusicFade(fadeTime));
        } else
        {
            for (int i = 0; i < _musicSourcesCount; i++)
            {
                _musicSources[i].Stop();
            }
            _rhythmHandler.Deactivate();
        }
    }

    public void StopMusic(int sid, float fadeTime = 0)
    {
        if(fadeTime > 0)
        {
            StartCoroutine(OnMusicFade(sid, fadeTime));
        } else
        {
            _musicSources[sid].Stop();
            // Only the given source stops, but the handler is deactivated as a whole, so no
            // further loops are scheduled on either source.
            _rhythmHandler.Deactivate();
        }
    }

    /// <summary>
    /// Plays a SFX sound.
    /// </summary>
    /// <param name="pitch">Set to 0 if you don't want to change it's pitch.</param>
    public void PlaySFX(SFX s, float pitch = 0)
    {
        _sfxSources[_sid].clip = _sfx[(int)s];
        // Zero or negative pitch resets it to 1, since the source may still hold a pitch from an
        // earlier call.
        if(pitch > 0) { 
            _sfxSources[_sid].pitch = pitch;
        } else
        {
            _sfxSources[_sid].pitch = 1;
        }
        _sfxSources[_sid].Play();
        _sid = (_sid + 1) % _sfxSourcesCount;
    }

    public void PauseSFX()
    {
        for (int i = 0; i < _sfxSources.Length; i++)
        {
            // Sources that are not playing stay unflagged so UnpauseSFX does not start them.
            if (_sfxSources[i].isPlaying)
            {
                _wasSfxPlaying[i] = true;
                _sfxSources[i].Pause();
            }
        }
    }

    public void UnpauseSFX()
    {
        for (int i = 0; i < _sfxSources.Length; i++)
        {
            if (_wasSfxPlaying[i])
            {
                _wasSfxPlaying[i] = false;
                _sfxSources[i].UnPause();
            }
        }
    }

    private void OnMusicPlay(double time)
    {
        // Switches to the other source so the new play can be scheduled while the previous one
        // runs out.
        _mflip = 1 - _mflip;
        _musicSources[_mflip].volume = 0.5f;
        _musicSources[_mflip].clip = _tracks[_curMusicId];
        // time is the dsp time of the beat from RhythmHandler, so the start lands exactly on it;
        // the very first call gets the current dsp time.
        _musicSources[_mflip].PlayScheduled(time);
    }

    private IEnumerator _onVoicePlay()
    {
        float t = 0;
        while(t < 1)
        {
            yield return null;
            // t reaches 1 after _curVoiceTime seconds; the reset below keeps it under 1, so this
            // loop ends only when the coroutine is stopped.
            t += Time.deltaTime / _curVoiceTime;

            if(t >= 1)
            {
                t = 0;
                _curVoiceTime = Random.Range(_minVoiceTime, _maxVoiceTime);
                _voiceSources[_vid].pitch = Random.Range(_minPitch, _maxPitch);
                _voiceSources[_vid].Play();
                _vid = (_vid + 1) % _voiceSourcesCount;
            }
        }
    }

    private IEnumerator OnMusicFade(float fadeTime)
    {
        float t = 0;
        while(t < 1)
        {
            yield return null;
            // Linear fade: with fadeTime 2, one second in t is 0.5 and the volume is 0.25.
            t += Time.deltaTime / fadeTime;

            if (t >= 1)
            {
                for (int i = 0; i < _musicSourcesCount; i++)
                {
                    _musicSources[i].volume = 0;
                    _musicSources[i].Stop();
                }
            } else
            {
                for(int i = 0; i < _musicSourcesCount; i++)
                {
                    _musicSources[i].volume = Mathf.Lerp(0.5f, 0, t);
                }
            }
        }

        _rhythmHandler.Deactivate();
    }

    private IEnumerator OnMusicFade(int sid, float fadeTime)
    {
        float t = 0;
        while (t < 1)
        {
            yield return null;
            t += Time.deltaTime / fadeTime;

            if (t >= 1)
            {
                _musicSources[sid].volume = 0;
                _musicSources[sid].Stop();
            }
            else
            {
                _musicSources[sid].volume = Mathf.Lerp(0.5f, 0, t);
            }
        }

        _rhythmHandler.Deactivate();
    }
}
