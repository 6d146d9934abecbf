using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's world is static, as Unity's: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from an empty scene and steps it through the frame loop.
/// </summary>
public static class Scene
{
    public const float Frame = 0.02f;

    public static void Run(float seconds)
    {
        for (int i = (int)System.Math.Round(seconds / Frame); i > 0; i--) EngineLoop.Step(Frame);
    }

    public static AudioManager Audio()
    {
        EngineLoop.Reset();
        AudioManager audio = Scenes.BuildAudio();
        audio.Init();
        return audio;
    }

    /// <summary>
    /// The game scene after its first frame.
    /// </summary>
    public static GameScene Game()
    {
        EngineLoop.Reset();
        GameScene game = Scenes.BuildGame();
        EngineLoop.Step(Frame);
        return game;
    }

    /// <summary>
    /// A value that a renderer's property block holds, or null.
    /// </summary>
    public static object Property(Renderer renderer, string name)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.values.GetValueOrDefault(name);
    }

    public static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.InRange((actual - expected).ToNum().Length(), 0f, 0.001f);
    }

    public static AudioSource[] Sources(Component owner, string name)
    {
        return owner.transform.children.Where(c => c.name == name).Select(c => c.GetComponent<AudioSource>()).ToArray();
    }
}
