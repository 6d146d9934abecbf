/*
 * Builds the game scene after its first frame and checks the world objects. Clouds move on a
 * radius-150 arc and share a pool of fifty parts, the computer raises its use callback, and the
 * drone flies out, hovers and returns. The camera switches on and off and eases between points,
 * and the trigger fires once for the player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// The two keys get zero tangents, so the glide check expects the value at t to be t²(3−2t);
    /// for example 0.26 gives about 0.168.
    /// </summary>
    private static readonly AnimationCurve _ease = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    private static List<Transform> Clouds()
    {
        // Clouds are found by their "Cloud_" name prefix, and their children are the parts.
        return GameObject.scene.Where(go => go.name.StartsWith("Cloud_")).Select(go => go.transform).ToList();
    }

    [Fact]
    public void CloudsDriftOverTheSkyArcAndAreRecycled()
    {
        Scene.Game();
        List<Transform> clouds = Clouds();
        // Fifteen clouds each draw from a shared pool of fifty parts.
        Assert.Equal(15, clouds.Count);
        // Two to four parts each, unless the pool of 50 runs dry and the draw is clamped.
        Assert.All(clouds, c => Assert.InRange(c.children.Count, 0, 4));
        Assert.InRange(clouds.Sum(c => c.children.Count), 30, 50);
        Assert.All(clouds, c => Assert.All(c.children, p => Assert.True(p.GetComponentInChildren<MeshRenderer>().enabled)));
        Vector3 start = clouds[0].position;
        Scene.Run(10f);
        Assert.NotEqual(start, clouds[0].position);
        // Every cloud stays on a sphere of radius 150 about the origin, above y = 0, with its up
        // axis pointing outward.
        Assert.All(clouds, c => Assert.Equal(150f, c.position.ToNum().Length(), 2));
        Assert.All(clouds, c => Assert.True(c.position.y >= 0f && Vector3.Angle(c.up, c.position) < 0.1f));
        // Five hundred one-second steps force clouds to be recycled many times. The part counts
        // stay in range and no new part is instantiated.
        for (int i = 0; i < 500; i++) EngineLoop.Step(1f);
        Assert.All(clouds, c => Assert.InRange(c.children.Count, 0, 4));
        Assert.InRange(clouds.Sum(c => c.children.Count), 30, 50);
        Assert.Equal(50, GameObject.scene.Count(go => go.name == "CloudPart(Clone)"));
    }

    [Fact]
    public void NoCloudPartIsInTwoCloudsAcrossRecycling()
    {
        CloudManager manager = Scene.Game().Clouds;
        for (int step = 0; step < 5; step++)
        {
            // Each of the five rounds advances 100 s before inspecting the private cloud list.
            for (int i = 0; i < 100; i++) EngineLoop.Step(1f);
            List<object> parts = new List<object>();
            foreach (object cloud in Serialized.Get<IEnumerable>(manager, "_clouds"))
            {
                // Reads the public Parts field of each cloud by reflection, because the cloud type
                // is not accessible here.
                parts.AddRange((IEnumerable<object>)cloud.GetType().GetField("Parts").GetValue(cloud));
            }
            Assert.Equal(parts.Count, parts.Distinct().Count());
            // Each part is either held by a cloud or listed as a free id, so the two together
            // always add up to the pool of fifty.
            Assert.Equal(50, parts.Count + Serialized.Get<List<int>>(manager, "_curCloudPartIds").Count);
        }
    }

    [Fact]
    public void UsingTheComputerRaisesOnUse()
    {
        Computer computer = Scene.Game().Computer;
        int used = 0;
        // The callback is raised once for each Use.
        computer.OnUse = () => used++;
        computer.Use();
        Assert.Equal(1, used);
    }

    [Fact]
    public void TheDroneFliesToItsPointHoversAndFliesBack()
    {
        Drone drone = Scene.Game().Drone;
        Transform rotor = Serialized.Get<Transform[]>(drone, "_spinnerTs")[0];
        Vector3 start = drone.transform.position, point = Serialized.Get<Transform>(drone, "_point").position;
        Vector3 rotorAngles = rotor.localEulerAngles;
        drone.Launch();
        Scene.Run(3f);
        // Three seconds after Launch the drone is at the midpoint, pitched 30° on x, and its
        // rotors have turned.
        Scene.Near(Vector3.Lerp(start, point, 0.5f), drone.transform.position);
        Assert.Equal(30f, drone.transform.localEulerAngles.x, 1);
        Assert.NotEqual(rotorAngles, rotor.localEulerAngles);
        // At 7.6 s it hovers between 0.09 and 0.1 above the point.
        Scene.Run(4.6f);
        Assert.InRange(drone.transform.position.y - point.y, 0.09f, 0.1f);
        drone.Return();
        // After 6.1 s of return it is back at its start, and the rotors then stay still.
        Scene.Run(6.1f);
        Scene.Near(start, drone.transform.position);
        rotorAngles = rotor.localEulerAngles;
        Scene.Run(1f);
        Assert.Equal(rotorAngles, rotor.localEulerAngles);
    }

    [Fact]
    public void AReturnDuringTheLaunchFliesBackFromWhereTheDroneIs()
    {
        Drone drone = Scene.Game().Drone;
        Vector3 start = drone.transform.position;
        drone.Launch();
        Scene.Run(1.5f);
        Vector3 there = drone.transform.position;
        drone.Return();
        // One frame after Return the drone is within 0.1 of where it was, so it does not jump.
        // From there, 1.5 s brings it back to its start.
        Scene.Run(0.02f);
        Assert.InRange((drone.transform.position - there).ToNum().Length(), 0f, 0.1f);
        Scene.Run(1.5f);
        Scene.Near(start, drone.transform.position);
    }

    [Fact]
    public void TheCameraTurnsOnAndOffAndGlidesAlongTheCurve()
    {
        GameCamera gameCamera = Scene.Game().Camera;
        Camera camera = gameCamera.GetComponent<Camera>();
        // Init leaves the camera disabled until Activate.
        gameCamera.Init();
        Assert.False(camera.enabled);
        gameCamera.Activate();
        Assert.True(camera.enabled);
        gameCamera.Deactivate();
        Assert.False(camera.enabled);
        gameCamera.Move(Vector3.zero, new Vector3(10f, 0f, 0f), 1f, _ease);
        // 0.26 s is thirteen 0.02 s frames, so x = 10·0.26²·(3−2·0.26) ≈ 1.68.
        Scene.Run(0.26f);
        Scene.Near(new Vector3(10f * 0.26f * 0.26f * (3f - 2f * 0.26f), 0f, 0f), gameCamera.transform.position);
    }

    [Fact]
    public void AMoveLandsExactlyOnItsTarget()
    {
        GameCamera gameCamera = Scene.Game().Camera;
        Vector3 target = new Vector3(1.1f, 2.3f, -7.7f);
        gameCamera.Move(Vector3.zero, target, 0.33f, _ease);
        // 0.34 s runs past the 0.33 s duration, and the position must equal the target exactly,
        // not just be near it.
        Scene.Run(0.34f);
        Assert.Equal(target, gameCamera.transform.position);
        // A zero-length move still lands exactly on its target after one frame.
        gameCamera.Move(target, Vector3.one, 0f, _ease);
        Scene.Run(0.02f);
        Assert.Equal(Vector3.one, gameCamera.transform.position);
    }

    [Fact]
    public void TheTriggerCallsBackForItsTagOnce()
    {
        GameScene game = Scene.Game();
        int calls = 0;
        game.Trigger.Init(() => calls++);
        // An untagged collider at the trigger does not fire it.
        GameObject ball = new GameObject("Ball");
        ball.AddComponent<Collider>();
        ball.transform.position = game.Trigger.transform.position;
        Scene.Run(0.1f);
        Assert.Equal(0, calls);
        // The player entering fires the callback once and deactivates the trigger.
        game.Player.transform.position = game.Trigger.transform.position + Vector3.right;
        Scene.Run(0.1f);
        Assert.Equal(1, calls);
        Assert.False(game.Trigger.gameObject.activeSelf);
        // Leaving and re-entering does not fire it again.
        game.Player.transform.position = Vector3.zero;
        Scene.Run(0.1f);
        game.Player.transform.position = game.Trigger.transform.position;
        Scene.Run(0.1f);
        Assert.Equal(1, calls);
    }
}
