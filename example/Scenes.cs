/*
 * Builds both scenes in code, setting each component's private serialized fields by name through
 * Serialized.Set, the way a scene file fills them. BuildLoading registers a sceneLoaded handler
 * that calls BuildGame when build index 1 loads, so the game objects appear on the frame the stub
 * loader finishes the load. BuildGame creates the audio, clouds, camera, drone, player, five
 * characters, computer and finish trigger, then Core, which receives references to most of them.
 * Every field name passed to Set must exist as a private instance field on the target's type.
 * Otherwise GetField returns null and Set throws a NullReferenceException.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The objects of the game scene that the example and the tests reach.
/// </summary>
public class GameScene
{
    public Core Core;
    public AudioManager Audio;
    public CloudManager Clouds;
    public GameCamera Camera;
    public Drone Drone;
    public Character[] Characters;
    public Player Player;
    public Computer Computer;
    public Trigger Trigger;
}

/// <summary>
/// Builds the two scenes as their scene files hold them: 0, the loading screen, and 1, the game.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The player object is put on layer 8, and every character's attention mask is 1 &lt;&lt; 8 =
    /// 256, so characters notice only that layer.
    /// </summary>
    public const int PlayerLayer = 8;
    /// <summary>
    /// The index in this array is a character's id and voice id. Voice clips are also built in this
    /// order.
    /// </summary>
    public static readonly string[] Names = { "Rowan Berry", "Elder Flower", "Sea Buckthorn", "Honey Ginger", "Dandelion" };

    /// <summary>
    /// The game scene, once scene 1 has loaded.
    /// </summary>
    public static GameScene Game;

    public static LoadingHandler BuildLoading()
    {
        // Clears a game scene left from an earlier run, so the loading loop waits for the new one.
        Game = null;
        // Each call adds one more handler; EngineLoop.Reset removes them all through
        // SceneManager.Reset.
        SceneManager.sceneLoaded += index => { if (index == 1) Game = BuildGame(); };
        GameObject canvas = new GameObject("Canvas");
        LoadingHandler loading = canvas.AddComponent<LoadingHandler>();
        // Both rects are children of the canvas: the bus starts at (-60, -40) and the next icon at
        // (60, -40).
        Serialized.Set(loading, "_busT", Rect("Bus", canvas.transform, new Vector2(-60f, -40f)));
        Serialized.Set(loading, "_nextIconT", Rect("NextIcon", canvas.transform, new Vector2(60f, -40f)));
        return loading;
    }

    public static GameScene BuildGame()
    {
        GameScene scene = new GameScene { Audio = BuildAudio() };
        scene.Clouds = new GameObject("Clouds").AddComponent<CloudManager>();
        GameObject cloudPart = new GameObject("CloudPart");
        // A prefab is an asset, not an object of the scene.
        GameObject.scene.Remove(cloudPart);
        new GameObject("Mesh").AddComponent<MeshRenderer>().transform.parent = cloudPart.transform;
        Serialized.Set(scene.Clouds, "_cloudPartPrefab", cloudPart);
        // The sky joint has no parent, so it sits at the world origin.
        Serialized.Set(scene.Clouds, "_cloudsJoint", Child("Sky", null, Vector3.zero));
        Serialized.Set(scene.Clouds, "_smallCloudsMat", new Material { name = "SmallClouds" });
        Serialized.Set(scene.Clouds, "_bigCloudsMat", new Material { name = "BigClouds" });

        GameObject cameraGo = new GameObject("Main Camera");
        cameraGo.AddComponent<Camera>();
        scene.Camera = cameraGo.AddComponent<GameCamera>();
        scene.Drone = BuildDrone();

        // The tag Player matches the finish trigger's _objectTag, and layer 8 matches the
        // characters' attention mask.
        GameObject playerGo = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        // The player starts at z = -20, 40 units from the finish zone at z = 20, whose radius is
        // 2.
        playerGo.transform.position = new Vector3(0f, 0f, -20f);
        playerGo.AddComponent<Collider>();
        scene.Player = playerGo.AddComponent<Player>();
        Serialized.Set(scene.Player, "_lookAtPoint", Child("LookAt", playerGo.transform, new Vector3(0f, 1.6f, 0f)));
        // BuildCharacter gets ids 0 to 4 in order, so Characters[i] has id i. Core relies on this
        // when it indexes speakers and look-at targets by id.
        scene.Characters = Enumerable.Range(0, Names.Length).Select(BuildCharacter).ToArray();

        scene.Computer = new GameObject("Computer").AddComponent<Computer>();
        scene.Computer.transform.position = new Vector3(10f, 1f, -5f);
        GameObject finish = new GameObject("Finish");
        finish.transform.position = new Vector3(0f, 0f, 20f);
        Collider zone = finish.AddComponent<Collider>();
        zone.radius = 2f;
        zone.isTrigger = true;
        scene.Trigger = finish.AddComponent<Trigger>();
        Serialized.Set(scene.Trigger, "_isOnce", true);
        Serialized.Set(scene.Trigger, "_objectTag", "Player");

        // Core is created last, when the clouds, camera, drone, characters and player it is given
        // all exist.
        scene.Core = new GameObject("Core").AddComponent<Core>();
        Serialized.Set(scene.Core, "_cloudManager", scene.Clouds);
        Serialized.Set(scene.Core, "_gameCamera", scene.Camera);
        Serialized.Set(scene.Core, "_drone", scene.Drone);
        Serialized.Set(scene.Core, "_characters", scene.Characters);
        Serialized.Set(scene.Core, "_player", scene.Player);
        return scene;
    }

    /// <summary>
    /// RhythmHandler, AudioListener, then AudioManager on one object, with the clips its comments
    /// list; blank placeholders of a length.
    /// </summary>
    public static AudioManager BuildAudio()
    {
        GameObject go = new GameObject("Audio");
        go.AddComponent<RhythmHandler>();
        go.AddComponent<AudioListener>();
        AudioManager audio = go.AddComponent<AudioManager>();
        // Ten music tracks of 35 s each, that is 35 × 44100 = 1,543,500 samples per clip.
        Serialized.Set(audio, "_tracks", Clips(35f, "GameChallenge", "GameSlow", "GameVoid", "GameVoidFast", "GameBeginning",
            "GameBeginning_Fast", "MenuTrack", "TitleTrack", "GameOmoc_Slow", "GameOmoc_Fast"));
        Serialized.Set(audio, "_sfx", Clips(1f, "SFX_Bus", "SFX_Step", "SFX_Munch", "SFX_Credits"));
        // Index i holds "Voice_" plus Names[i]; for example, index 1 is Voice_Elder Flower.
        Serialized.Set(audio, "_voices", Clips(1f, Names.Select(n => "Voice_" + n).ToArray()));
        return audio;
    }

    private static Drone BuildDrone()
    {
        GameObject go = new GameObject("Drone");
        // The drone starts at (0, 0.5, -8). Its separate DronePoint at (0, 12, -8) is 11.5 units
        // straight above it.
        go.transform.position = new Vector3(0f, 0.5f, -8f);
        Drone drone = go.AddComponent<Drone>();
        Transform droneCamera = Child("DroneCamera", go.transform, new Vector3(0f, -0.2f, 0f));
        droneCamera.gameObject.AddComponent<Camera>();
        Serialized.Set(drone, "_point", Child("DronePoint", null, new Vector3(0f, 12f, -8f)));
        // Four rotors sit at the corners ±0.3 in x and z, 0.1 above the drone, all parented to it.
        Serialized.Set(drone, "_spinnerTs", new[] { new Vector3(0.3f, 0.1f, 0.3f), new Vector3(-0.3f, 0.1f, 0.3f),
            new Vector3(0.3f, 0.1f, -0.3f), new Vector3(-0.3f, 0.1f, -0.3f) }.Select(p => Child("Rotor", go.transform, p)).ToArray());
        Serialized.Set(drone, "_flyCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        // The rotate curve rises from 0 to 1 at the halfway point and falls back to 0; the fly
        // curve is linear from 0 to 1.
        Serialized.Set(drone, "_flyRotateCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        Serialized.Set(drone, "_cameraT", droneCamera);
        return drone;
    }

    /// <summary>
    /// Characters stand in a row facing forward, each with a car beside it.
    /// </summary>
    private static Character BuildCharacter(int id)
    {
        GameObject go = new GameObject(Names[id]);
        // x = id × 6 − 12 places ids 0 to 4 at -12, -6, 0, 6 and 12. Elder Flower (id 1) stands at
        // x = -6.
        go.transform.position = new Vector3(id * 6f - 12f, 0f, 0f);
        Animator animator = go.AddComponent<Animator>();
        // The animator controller holds four clips, Pose0 to Pose3.
        animator.runtimeAnimatorController = new RuntimeAnimatorController
        {
            animationClips = Enumerable.Range(0, 4).Select(i => new AnimationClip { name = "Pose" + i }).ToArray()
        };
        Transform model = Child("Model", go.transform, Vector3.zero);
        Transform head = Child("Head", model, new Vector3(0f, 1.5f, 0f));
        Car car = new GameObject(Names[id] + " Car").AddComponent<Car>();
        // Each car sits 3 units right and 2 forward of its character, with the seat 0.5 above the
        // car.
        car.transform.position = go.transform.position + new Vector3(3f, 0f, 2f);
        Serialized.Set(car, "_driverPoint", Child("Seat", car.transform, new Vector3(0f, 0.5f, 0f)));

        Character character = go.AddComponent<Character>();
        character.Name = Names[id];
        character.VoiceId = id;
        // Green rises 0.2 per id, from 0 for id 0 to 0.8 for id 4.
        character.NameColor = new Color(1f, 0.2f * id, 0.5f, 1f);
        Serialized.Set(character, "_id", id);
        Serialized.Set(character, "_eyesPoint", Child("Eyes", head, new Vector3(0f, 0.1f, 0.2f)));
        Serialized.Set(character, "_hintPoint", Child("Hint", head, new Vector3(0f, 0.6f, 0f)));
        Serialized.Set(character, "_mouthRenderer", Part<MeshRenderer>("Mouth", head));
        Serialized.Set(character, "_eyesRenderers", new[] { Eye("EyeL", head, 0f), Eye("EyeR", head, 0f) });
        // Pupils use the atlas cell at u = 0.5, four cells to the right of the eyes' cell at u =
        // 0.
        Serialized.Set(character, "_pupilsRenderers", new[] { Eye("PupilL", head, 0.5f), Eye("PupilR", head, 0.5f) });
        Serialized.Set(character, "_browsRenderers", new Renderer[] { Part<MeshRenderer>("BrowL", head), Part<MeshRenderer>("BrowR", head) });
        Serialized.Set(character, "_animator", animator);
        Serialized.Set(character, "_model", model);
        Serialized.Set(character, "_head", head);
        Serialized.Set(character, "_attentionLayer", new LayerMask { value = 1 << PlayerLayer });
        Serialized.Set(character, "_lookCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        // Four reactions: the first three use the same index in all five slots, and the last mixes
        // 3 and 4.
        Serialized.Set(character, "_faceReactions", new[] { new FaceReaction(0, 0, 0, 0, 0), new FaceReaction(1, 1, 1, 1, 1),
            new FaceReaction(2, 2, 2, 2, 2), new FaceReaction(3, 4, 4, 3, 3) });
        Serialized.Set(character, "_defaultAnimationIds", new[] { 0, 1 });
        Serialized.Set(character, "_defaultFaceIds", new[] { 0, 1 });
        Serialized.Set(character, "_car", car);
        Serialized.Set(character, "_collider", go.AddComponent<Collider>());
        Serialized.Set(character, "_jumpCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        Serialized.Set(character, "_curlJoint", Child("CurlJoint", model, new Vector3(0f, 0.8f, 0f)));
        return character;
    }

    /// <summary>
    /// localPosition is set after parent, so it is measured from that parent; with a null parent it
    /// is the world position.
    /// </summary>
    private static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        t.localPosition = localPosition;
        return t;
    }

    /// <summary>
    /// Adds a renderer of type T on a new child at the parent's origin.
    /// </summary>
    private static T Part<T>(string name, Transform parent) where T : Renderer
    {
        return Child(name, parent, Vector3.zero).gameObject.AddComponent<T>();
    }

    /// <summary>
    /// An eye or pupil mesh whose UVs fill one eighth-wide cell of the atlas at u.
    /// </summary>
    private static SkinnedMeshRenderer Eye(string name, Transform parent, float u)
    {
        // The four UVs span u to u + 0.125 across and 0.875 to 1 down, one eighth each way. For
        // example, u = 0.5 gives the cell from 0.5 to 0.625.
        SkinnedMeshRenderer renderer = Part<SkinnedMeshRenderer>(name, parent);
        renderer.sharedMesh = new Mesh { uv = new[] { new Vector2(u, 0.875f), new Vector2(u + 0.125f, 0.875f), new Vector2(u, 1f), new Vector2(u + 0.125f, 1f) } };
        return renderer;
    }

    private static RectTransform Rect(string name, Transform parent, Vector2 position)
    {
        RectTransform rect = new GameObject(name).AddComponent<RectTransform>();
        // As in Child, the parent is set before the position, so anchoredPosition is relative to
        // the canvas.
        rect.parent = parent;
        rect.anchoredPosition = position;
        return rect;
    }

    private static AudioClip[] Clips(float seconds, params string[] names)
    {
        // Length is in mono samples at 44100 Hz: 1 s gives 44100 samples, and the stub clip turns
        // that back into a length of 1 s. The int cast drops any fraction of a sample.
        return names.Select(n => AudioClip.Create(n, (int)(seconds * 44100), 1, 44100, false)).ToArray();
    }
}
