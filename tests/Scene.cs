using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The stand-in's world is static, as Unity's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds objects as a scene holds them, setting private serialized fields as Unity's scene
/// loader does.
/// </summary>
public static class Scene
{
    public const float Frame = 0.02f;

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static void Run(float seconds)
    {
        for (int i = (int)System.Math.Round(seconds / Frame); i > 0; i--) EngineLoop.Step(Frame);
    }

    /// <summary>
    /// An empty scene holding RhythmHandler, AudioListener, then AudioManager on one GameObject.
    /// </summary>
    public static AudioManager Audio()
    {
        EngineLoop.Reset();
        GameObject go = new GameObject("Audio");
        go.AddComponent<RhythmHandler>();
        go.AddComponent<AudioListener>();
        AudioManager audio = go.AddComponent<AudioManager>();
        Set(audio, "_tracks", Clips("GameChallenge", "GameSlow"));
        Set(audio, "_sfx", Clips("SFX_Bus", "SFX_Step", "SFX_Munch", "SFX_Credits"));
        Set(audio, "_voices", Clips("Voice_0", "Voice_1"));
        audio.Init();
        return audio;
    }

    public static AudioSource[] Sources(Component owner, string name)
    {
        return owner.transform.children.Where(c => c.name == name).Select(c => c.GetComponent<AudioSource>()).ToArray();
    }

    private static AudioClip[] Clips(params string[] names)
    {
        return names.Select(n => AudioClip.Create(n, 44100 * 3, 1, 44100, false)).ToArray();
    }
}
