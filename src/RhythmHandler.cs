/*
 * Counts musical beats on the audio dsp clock and fires callbacks registered as RhythmEvent
 * objects. Each event holds a beat countdown; once per beat the handler decrements every stored
 * event and invokes those that reach zero, dropping one-shot events and rearming looped ones. Two
 * lists run side by side: sound events are counted up to about one second ahead and receive the
 * exact dsp time of their beat for scheduling audio, while plain events run when the beat actually
 * arrives. SetBPM, then Init, then Activate must run before events are added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RhythmEvent
{
    private System.Action<double> _callbackD;
    private System.Action _callback;
    private int _beats;
    private int _currentBeats;
    private bool _isLooped;
    private int _delayBeats;

    /// <summary>
    /// Events meant for AddSoundEvent need this constructor, because that path calls
    /// Invoke(double); only the callback matching the constructor is set.
    /// </summary>
    public RhythmEvent(int delayBeats, System.Action<double> callback, bool isLooped, int beats = 0)
    {
        _callbackD = callback;
        _beats = beats;
        _delayBeats = delayBeats;
        _currentBeats = delayBeats;
        _isLooped = isLooped;
    }

    public RhythmEvent(int delayBeats, System.Action callback, bool isLooped, int beats = 0)
    {
        _callback = callback;
        _beats = beats;
        _delayBeats = delayBeats;
        _currentBeats = delayBeats;
        _isLooped = isLooped;
    }

    public int DelayBeats { get { return _delayBeats; } }
    public bool IsLooped { get { return _isLooped; } }

    /// <summary>
    /// Decrease the beats until zero and returns true if it zero.
    /// </summary>
    public bool DecreaseBeats()
    {
        // Example: delay 3, not looped, returns false, false, then true. A looped event is rearmed
        // to beats, so with beats 4 it fires every fourth call; with beats 0 the counter drops
        // below zero and it fires on every call.
        _currentBeats--;
        if (_currentBeats <= 0)
        {
            if (_isLooped)
            {
                _currentBeats = _beats;
            }

            return true;
        }

        return false;
    }

    public void Invoke(double t)
    {
        _callbackD.Invoke(t);
    }

    public void Invoke()
    {
        _callback.Invoke();
    }
}

public class RhythmHandler : MonoBehaviour
{
    private static float _bpm; // BPM

    private bool _running;
    private float _beat;
    private double _nextBeat;
    private double _nextSoundBeat;

    private bool _isEndingVoice;
    private float _voiceTime;
    private double _voiceTimer;

    private List<RhythmEvent> _currentSoundEvents;
    private List<RhythmEvent> _currentEvents;

    /// <summary>
    /// Gets time in seconds from BPM of the longest song.
    /// </summary>
    public static float GetTime(int beats)
    {
        // Before SetBPM, _bpm is 0 and the float division gives infinity. At 120 BPM, 8 beats last
        // 4 seconds.
        return beats * (60f / _bpm);
    }

    public static void SetBPM(float bpm)
    {
        _bpm = bpm;
    }

    public void Init()
    {
        _currentEvents = new List<RhythmEvent>();
        _currentSoundEvents = new List<RhythmEvent>();
        // The beat length is fixed here, so a later SetBPM has no effect until Init runs again.
        _beat = GetTime(1);
    }

    public void Activate()
    {
        RemoveAllEvents();
        // Both clocks start one beat after now, on the same dsp time.
        _nextBeat = AudioSettings.dspTime + _beat;
        _nextSoundBeat = _nextBeat;
        _running = true;
    }

    public void Deactivate()
    {
        _running = false;
    }

    public void AddEvent(RhythmEvent ev)
    {
        // The call itself counts as one beat, so a delay of 1 or less fires immediately, and a
        // one-shot event that fires here is never stored.
        if(ev.DecreaseBeats())
        {
            ev.Invoke();

            if (ev.IsLooped)
            {
                _currentEvents.Add(ev);
            }
            return;
        }

        _currentEvents.Add(ev);
    }

    /// <summary>
    /// Add a perfect sound event synchronized dsp with the music (only for musics).
    /// </summary>
    public void AddSoundEvent(RhythmEvent ev)
    {
        if(ev.DecreaseBeats())
        {
            ev.Invoke(AudioSettings.dspTime);

            if (ev.IsLooped)
            {
                _currentSoundEvents.Add(ev);
            }
            return;
        }

        _currentSoundEvents.Add(ev);
    }

    public void RemoveAllEvents()
    {
        if(_currentEvents.Count > 0)
        {
            _currentEvents.Clear();
        }

        if (_currentSoundEvents.Count > 0)
        {
            _currentSoundEvents.Clear();
        }
    }

    private void Update()
    {
        if (!_running) { return; }

        double realT = AudioSettings.dspTime;

        // Sound events run up to one second early so scheduled playback gets lead time; each list
        // advances at most one beat per frame.
        if(realT + 1 >= _nextSoundBeat)
        {
            int i = 0;
            while(i < _currentSoundEvents.Count)
            {
                if(_currentSoundEvents[i].DecreaseBeats())
                {
                    // Passes the beat's scheduled time rather than the current time.
                    _currentSoundEvents[i].Invoke(_nextSoundBeat);
                    if (!_currentSoundEvents[i].IsLooped)
                    {
                        // i is not advanced after RemoveAt, so the element shifted into this slot
                        // is still checked.
                        _currentSoundEvents.RemoveAt(i);
                    } else
                    {
                        i++;
                    }
                } else
                {
                    i++;
                }
            }

            _nextSoundBeat = _nextSoundBeat + _beat;
        }

        if (realT >= _nextBeat)
        {
            int i = 0;
            while(i < _currentEvents.Count)
            {
                if(_currentEvents[i].DecreaseBeats())
                {
                    _currentEvents[i].Invoke();
                    if(!_currentEvents[i].IsLooped)
                    {
                        _currentEvents.RemoveAt(i);
                    } else
                    {
                        i++;
                    }
                } else
                {
                    i++;
                }
            }

            // Stepping from the previous beat instead of the current time keeps the beats from
            // drifting with frame timing.
            _nextBeat = _nextBeat + _beat;
        }
    }

    private IEnumerator WaitForAction(float time, System.Action action)
    {
        yield return new WaitForSeconds(time);
        action.Invoke();
    }
}
