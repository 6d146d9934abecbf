using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    [Fact]
    public void MusicStartsNowThenEveryBeatsOnTheOtherSource()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] music = Scene.Sources(audio, "Music");
        audio.SetBPM(120);
        audio.PlayMusic(1, 4);
        int first = audio.CurrentMusicSID;
        Assert.True(music[first].isPlaying);
        Assert.Equal("GameSlow", music[first].clip.name);
        Assert.Equal(0.0, music[first].scheduledTime);
        Scene.Run(1.1f);
        Assert.Equal(1 - first, audio.CurrentMusicSID);
        Assert.Equal(2.0, music[1 - first].scheduledTime);
    }

    [Fact]
    public void StopMusicStopsTheSourcesAndTheBeatClock()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] music = Scene.Sources(audio, "Music");
        audio.SetBPM(120);
        audio.PlayMusic(0, 4);
        audio.StopMusic();
        int sid = audio.CurrentMusicSID;
        Scene.Run(3f);
        Assert.Equal(sid, audio.CurrentMusicSID);
        Assert.All(music, s => Assert.False(s.isPlaying));

        audio.PlayMusic(0, 4);
        Scene.Run(1.1f);
        audio.StopMusic(audio.CurrentMusicSID, 0.5f);
        Scene.Run(0.6f);
        Assert.False(music[audio.CurrentMusicSID].isPlaying);
        Assert.True(music[1 - audio.CurrentMusicSID].isPlaying);
    }

    [Fact]
    public void FadeHalvesTheVolumeHalfwayThenStops()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] music = Scene.Sources(audio, "Music");
        audio.SetBPM(120);
        audio.PlayMusic(0, 4);
        audio.StopMusic(2f);
        Scene.Run(1f);
        Assert.All(music, s => Assert.Equal(0.25f, s.volume, 3));
        Scene.Run(1.1f);
        Assert.All(music, s => Assert.False(s.isPlaying));
    }

    [Fact]
    public void SfxPlaysItsClipAndUnpauseResumesOnlyThePlayingSources()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] sfx = Scene.Sources(audio, "SFX");
        audio.PlaySFX(SFX.MUNCH, 1.5f);
        Scene.Run(2f);
        audio.PlaySFX(SFX.CREDITS);
        Scene.Run(0.5f);
        Assert.Equal("SFX_Munch", sfx[0].clip.name);
        Assert.Equal(1.5f, sfx[0].pitch);
        Assert.Equal("SFX_Credits", sfx[1].clip.name);
        Assert.False(sfx[0].isPlaying);
        audio.PauseSFX();
        Assert.False(sfx[1].isPlaying);
        audio.UnpauseSFX();
        Assert.False(sfx[0].isPlaying);
        Assert.True(sfx[1].isPlaying);
    }

    [Fact]
    public void SfxSourcesGoRoundRobinAndPitchZeroResetsToOne()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] sfx = Scene.Sources(audio, "SFX");
        audio.PlaySFX(SFX.BUS, 2f);
        for (int i = 1; i < 8; i++) audio.PlaySFX(SFX.STEP, 2f);
        audio.PlaySFX(SFX.MUNCH, 0f);
        Assert.Equal("SFX_Munch", sfx[0].clip.name);
        Assert.Equal(1f, sfx[0].pitch);
        Assert.Equal("SFX_Step", sfx[1].clip.name);
    }

    [Fact]
    public void VoiceRepeatsAtRandomPitchUntilStopped()
    {
        AudioManager audio = Scene.Audio();
        AudioSource[] voices = Scene.Sources(audio, "VOICE");
        audio.PlayVoice(1);
        Scene.Run(1f);
        Assert.All(voices, s => Assert.Equal("Voice_Elder Flower", s.clip.name));
        Assert.All(voices, s => Assert.True(s.isPlaying));
        Assert.All(voices, s => Assert.InRange(s.pitch, 0.9f, 1.1f));
        audio.StopVoice();
        Assert.True(voices[0].isPlaying);
        Scene.Run(3.1f);
        Assert.All(voices, s => Assert.False(s.isPlaying));

        audio.PlayVoice(0);
        audio.StopVoiceFull();
        Assert.All(voices, s => Assert.False(s.isPlaying));
    }

    [Fact]
    public void ListenerIsOffAfterInitThenAsAsked()
    {
        AudioManager audio = Scene.Audio();
        AudioListener listener = audio.GetComponent<AudioListener>();
        Assert.False(listener.enabled);
        audio.SetAudioListener(true);
        Assert.True(listener.enabled);
        audio.SetAudioListener(false);
        Assert.False(listener.enabled);
    }

    [Fact]
    public void BeatEventsFireAfterTheirDelayAndLoopUntilDeactivated()
    {
        RhythmHandler rhythm = Scene.Audio().GetComponent<RhythmHandler>();
        RhythmHandler.SetBPM(120);
        Assert.Equal(2f, RhythmHandler.GetTime(4));
        rhythm.Init();
        rhythm.Activate();
        List<string> fired = new List<string>();
        rhythm.AddEvent(new RhythmEvent(1, () => fired.Add("removed"), false));
        rhythm.AddEvent(new RhythmEvent(3, () => fired.Add("removed"), false));
        rhythm.RemoveAllEvents();
        rhythm.AddEvent(new RhythmEvent(2, () => fired.Add("once"), false));
        rhythm.AddEvent(new RhythmEvent(1, () => fired.Add("loop"), true, 2));
        rhythm.AddSoundEvent(new RhythmEvent(2, t => fired.Add("sound"), false));
        Scene.Run(2.1f);
        rhythm.Deactivate();
        Scene.Run(2f);
        Assert.Equal(new[] { "removed", "loop", "sound", "once", "loop", "loop" }, fired);
    }

    [Fact]
    public void AnEventFiresAfterItsDelayThenEveryBeats()
    {
        RhythmEvent ev = new RhythmEvent(2, () => { }, true, 4);
        bool[] fires = Enumerable.Range(0, 10).Select(i => ev.DecreaseBeats()).ToArray();
        Assert.Equal(new[] { false, true, false, false, false, true, false, false, false, true }, fires);
        Assert.True(new RhythmEvent(0, () => { }, false).DecreaseBeats());
    }

    [Fact]
    public void SoundEventsFireASecondEarlyWithTheBeatsExactTime()
    {
        RhythmHandler rhythm = Scene.Audio().GetComponent<RhythmHandler>();
        RhythmHandler.SetBPM(60);
        rhythm.Init();
        rhythm.Activate();
        double firedAt = -1, beat = -1;
        rhythm.AddSoundEvent(new RhythmEvent(3, t => { firedAt = AudioSettings.dspTime; beat = t; }, false));
        Scene.Run(2.1f);
        Assert.Equal(2.0, beat);
        Assert.InRange(firedAt, 0.99, 1.03);
    }
}
