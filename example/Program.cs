/*
 * Drives the game the way Unity's player would, stepping EngineLoop.Step in 0.02 s frames. It
 * builds the loading scene and steps until the sceneLoaded handler from Scenes.BuildLoading has
 * built the game scene. It then reads private fields through Serialized to print the loading
 * positions, the music source, a cloud, and the second character's head direction before and after
 * the player walks up. Last, it steps until that character's dialog ends.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays Unity's part: builds scene 0, steps frames through the loading into the game scene, brings
/// the player to a character and presses use, and prints what a person would see and hear.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame is 0.02 s, so Run(0.5f) steps 25 frames and Run(1f) steps 50.
    /// </summary>
    private const float _frame = 0.02f;

    public static void Main()
    {
        LoadingHandler loading = Scenes.BuildLoading();
        RectTransform bus = Serialized.Get<RectTransform>(loading, "_busT");
        RectTransform icon = Serialized.Get<RectTransform>(loading, "_nextIconT");
        Console.WriteLine("Loading screen");
        // Scenes.Game stays null until scene 1 loads; this loop has no frame limit.
        for (int frame = 1; Scenes.Game == null; frame++)
        {
            EngineLoop.Step(_frame);
            // Frames 1, 11, 21 and so on are printed. The second Game check skips the frame on
            // which the load happened.
            if (Scenes.Game == null && frame % 10 == 1)
            {
                Console.WriteLine("  t={0:F2} s  bus at ({1:F2}, {2:F2})  next icon at ({3:F2}, {4:F2})", Time.time,
                    bus.anchoredPosition.x, bus.anchoredPosition.y, icon.anchoredPosition.x, icon.anchoredPosition.y);
            }
        }
        GameScene game = Scenes.Game;
        Console.WriteLine("Scene 1 loaded at t={0:F2} s; the loading screen is gone", Time.time);

        Run(0.5f);
        // ElementAt counts only the children named Music, so CurrentMusicSID is taken as an index
        // among them.
        AudioSource music = game.Audio.transform.children.Where(c => c.name == "Music").ElementAt(game.Audio.CurrentMusicSID).GetComponent<AudioSource>();
        Console.WriteLine("Music: {0} playing on music source {1}", music.clip.name, game.Audio.CurrentMusicSID);
        Transform cloud = GameObject.scene.First(go => go.name == "Cloud_0").transform;
        Console.WriteLine("Cloud_0 at {0}", cloud.position);

        Character elder = game.Characters[1];
        Transform head = Serialized.Get<Transform>(elder, "_head");
        Console.WriteLine("{0}'s head faces {1}", elder.Name, head.forward);
        game.Player.transform.position = elder.GetPosition() + new Vector3(2f, 0f, 3f);
        Run(1f);
        Console.WriteLine("The player walks up to {0}; its head turns to the player: faces {1}", elder.Name, head.forward);

        Console.WriteLine("The player uses {0}:", elder.Name);
        elder.Use();
        // Reads each character's private _isInDialog by reflection. Core's dialog coroutine calls
        // EndDialog on every character once the last line is done.
        while (game.Characters.Any(c => Serialized.Get<bool>(c, "_isInDialog")))
        {
            EngineLoop.Step(_frame);
        }
        Console.WriteLine("Dialog over at t={0:F2} s; Cloud_0 now at {1}", Time.time, cloud.position);
    }

    private static void Run(float seconds)
    {
        // Rounding makes 0.5 / 0.02 give 25 steps even when the float quotient comes out a little
        // under 25.
        for (int i = (int)Math.Round(seconds / _frame); i > 0; i--) EngineLoop.Step(_frame);
    }
}
