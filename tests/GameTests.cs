/*
 * Builds scenes through Scenes and steps them frame by frame with Scene.Run to check the loading
 * screen, the core start-up and a character dialog playing in the world.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
    [Fact]
    public void LoadingBobsTheBusAndIconThenLoadsTheGameScene()
    {
        // Reset is called first, because Scene.Run only steps and does not clear the scene.
        EngineLoop.Reset();
        LoadingHandler loading = Scenes.BuildLoading();
        RectTransform bus = Serialized.Get<RectTransform>(loading, "_busT");
        RectTransform icon = Serialized.Get<RectTransform>(loading, "_nextIconT");
        Vector2 busStart = bus.anchoredPosition, iconStart = icon.anchoredPosition;
        Scene.Run(0.3f);
        // Both elements bob by sin(4t)·3 about their start, the bus on y and the icon on x.
        float bob = Mathf.Sin(Time.time * 4) * 3f;
        Assert.Equal(busStart.y + bob, bus.anchoredPosition.y, 4);
        Assert.Equal(iconStart.x + bob, icon.anchoredPosition.x, 4);
        // The game scene is not built at 0.3 s, but it is by 1.1 s, and by then the loading object
        // has left the scene.
        Assert.Null(Scenes.Game);
        Scene.Run(0.8f);
        Assert.NotNull(Scenes.Game);
        Assert.DoesNotContain(loading.gameObject, GameObject.scene);
        Assert.Contains(Scenes.Game.Core.gameObject, GameObject.scene);
    }

    [Fact]
    public void CoreStartsMusicCloudsCameraDroneAndDialogs()
    {
        GameScene game = Scene.Game();
        Assert.True(game.Audio.GetComponent<AudioListener>().enabled);
        // At 110 beats per minute one beat lasts 60/110 ≈ 0.545 s.
        Assert.Equal(60f / 110f, RhythmHandler.GetTime(1), 5);
        AudioSource music = Scene.Sources(game.Audio, "Music")[game.Audio.CurrentMusicSID];
        Assert.Equal("GameChallenge", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(50, GameObject.scene.Count(go => go.name == "CloudPart(Clone)"));
        Assert.True(game.Camera.GetComponent<Camera>().enabled);
        Assert.NotNull(Serialized.Get<Transform>(game.Drone, "_transform"));
        Assert.NotNull(Serialized.Get<DialogManager>(game.Core, "_dialogManager"));
        Assert.All(game.Characters, c => Assert.NotNull(c.StartDialogCallback));
    }

    [Fact]
    public void UsingACharacterPlaysItsDialogLineByLine()
    {
        GameScene game = Scene.Game();
        Character elder = game.Characters[1], rowan = game.Characters[0];
        // Puts the player beside Elder Flower, offset (2, 0, 3).
        game.Player.transform.position = elder.GetPosition() + new Vector3(2f, 0f, 3f);
        // Console output is captured to read the printed dialog lines, and it is restored in
        // finally even if an assertion throws.
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            elder.Use();
            Scene.Run(1f);
            Assert.Contains("1", Serialized.Get<Animator>(elder, "_animator").triggers);
            Assert.Equal("Voice_Elder Flower", Scene.Sources(game.Audio, "VOICE")[0].clip.name);
            // Elder Flower's head turns toward positive x, the side where the player stands.
            Assert.True(Serialized.Get<Transform>(elder, "_head").forward.x > 0.5f);
            // By about 2.8 s the second line has moved to Rowan Berry, with its own animation
            // trigger and voice clip.
            Scene.Run(1.8f);
            Assert.Contains("2", Serialized.Get<Animator>(rowan, "_animator").triggers);
            Assert.Equal("Voice_Rowan Berry", Scene.Sources(game.Audio, "VOICE")[0].clip.name);
            Assert.Equal(80f, Vector3.Angle(Vector3.forward, Serialized.Get<Transform>(rowan, "_head").forward), 1);
            Scene.Run(2f);
        }
        finally
        {
            Console.SetOut(stdout);
        }
        // Only entries containing ": " are dialog lines, "name: text", in speaking order.
        Assert.Equal(new[] { "Elder Flower: Hi! I'm Elder Flower.", "Rowan Berry: Elder Flower is one of our racers." },
            log.ToString().Split('\n').Where(l => l.Contains(": ")));
        // Once the dialog has run out, no character is still flagged as in a dialog.
        Assert.All(game.Characters, c => Assert.False(Serialized.Get<bool>(c, "_isInDialog")));
    }
}
