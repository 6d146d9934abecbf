using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CharacterTests
{
    private static Vector4 Property(Character c, string renderers, string name)
    {
        return Scene.Property(Serialized.Get<SkinnedMeshRenderer[]>(c, renderers)[0], name) is Vector4 v ? v : default;
    }

    /// <summary>
    /// The distinct left-eye offsets and pupil eye boxes seen frame by frame.
    /// </summary>
    private static HashSet<(Vector4 Eye, Vector4 PupilBox)> Eyes(Character c, float seconds)
    {
        HashSet<(Vector4, Vector4)> seen = new HashSet<(Vector4, Vector4)>();
        for (int i = (int)(seconds / Scene.Frame); i > 0; i--)
        {
            EngineLoop.Step(Scene.Frame);
            seen.Add((Property(c, "_eyesRenderers", "_TexOffset"), Property(c, "_pupilsRenderers", "_EyesAABB")));
        }
        return seen;
    }

    [Fact]
    public void IdleCharactersChangePoseAndFaceBlinkAndGlance()
    {
        Character c = Scene.Game().Characters[2];
        Animator animator = Serialized.Get<Animator>(c, "_animator");
        Assert.Empty(animator.triggers);
        HashSet<(Vector4 Eye, Vector4 PupilBox)> eyes = Eyes(c, 10.1f);
        Assert.Single(animator.triggers, t => t == "0" || t == "1");
        Assert.Contains(Scene.Property(Serialized.Get<Renderer>(c, "_mouthRenderer"), "_TexOffset"), new object[] { new Vector4(0f, 0f, 0f, 0f), new Vector4(0f, -0.125f, 0f, 0f) });
        Assert.Contains(eyes, e => e.Eye.x == 0.125f && e.PupilBox.x == 0.125f);
        Assert.Equal(1f, Property(c, "_pupilsRenderers", "_Offset").z);
        SkinnedMeshRenderer[] pupils = Serialized.Get<SkinnedMeshRenderer[]>(c, "_pupilsRenderers");
        Assert.Equal(1f, Scene.Property(pupils[0], "_IsLeft"));
        Assert.Null(Scene.Property(pupils[1], "_IsLeft"));
    }

    [Fact]
    public void TheHeadTurnsToANearbyPlayerAndBack()
    {
        GameScene game = Scene.Game();
        Character c = game.Characters[3];
        Transform head = Serialized.Get<Transform>(c, "_head");
        game.Player.transform.position = c.GetPosition() + new Vector3(-3f, 0f, 3f);
        Scene.Run(1f);
        Scene.Near((game.Player.GetLookAtPosition() - c.GetHeadPosition()).normalized, head.forward);
        game.Player.gameObject.layer = 0;
        Scene.Run(1f);
        Scene.Near(Vector3.forward, head.forward);
    }

    [Fact]
    public void TheYawIsClampedAndAPlayerBehindLeavesTheHeadAtRest()
    {
        GameScene game = Scene.Game();
        Character c = game.Characters[1];
        Transform head = Serialized.Get<Transform>(c, "_head");
        Serialized.Get<Transform>(c, "_model").localEulerAngles = new Vector3(0f, -30f, 0f);
        game.Player.transform.position = c.GetPosition() + new Vector3(4f, 0.1f, 1f);
        Scene.Run(1f);
        Assert.Equal(80f, head.localEulerAngles.y, 2);
        game.Player.transform.position = c.GetPosition() + new Vector3(0f, 0f, -3f);
        Scene.Run(1.5f);
        Scene.Near(Vector3.forward, head.forward);
    }

    [Fact]
    public void TalkingLocksTheEyesWithin80DegreesOverHalfASecondAndMinusTwoKeepsTheHead()
    {
        Character c = Scene.Game().Characters[4];
        Transform head = Serialized.Get<Transform>(c, "_head");
        c.StartTalk(-1, 0, 2, c.GetPosition() + new Vector3(0f, 1.6f, -5f));
        Scene.Run(0.26f);
        Assert.InRange(Vector3.Angle(Vector3.forward, head.forward), 20f, 60f);
        Scene.Run(0.26f);
        Assert.Equal(80f, Vector3.Angle(Vector3.forward, head.forward), 2);
        Vector3 kept = head.forward;
        c.StartTalk(-2, 1, 3, c.GetPosition() + Vector3.right * 5f);
        Scene.Run(1f);
        Scene.Near(kept, head.forward);
        Assert.Contains("3", Serialized.Get<Animator>(c, "_animator").triggers);
    }

    [Fact]
    public void BlinksCloseOnlyEyesUnderId4()
    {
        GameScene game = Scene.Game();
        game.Characters[1].StartTalk(-2, 1, 0, Vector3.zero);
        game.Characters[2].StartTalk(-2, 3, 0, Vector3.zero);
        Assert.Contains(Eyes(game.Characters[1], 5.2f), e => e.Eye.Equals(new Vector4(0.125f, -0.125f, 0f, 0f)));
        Assert.All(Eyes(game.Characters[2], 5.2f), e => Assert.Equal(new Vector4(0.125f, 0f, 0f, 0f), e.Eye));
    }

    [Fact]
    public void ACharacterJumpsIntoItsCarAndBack()
    {
        Character c = Scene.Game().Characters[2];
        Car car = Serialized.Get<Car>(c, "_car");
        Transform model = Serialized.Get<Transform>(c, "_model");
        Vector3 idle = c.GetPosition();
        int inCar = -1, outOfCar = -1;
        c.GotInCarCallback = id => inCar = id;
        c.GotOutOfCarCallback = id => outOfCar = id;
        c.GetInCar();
        Assert.Contains("Curl", Serialized.Get<Animator>(c, "_animator").triggers);
        Assert.False(Serialized.Get<Collider>(c, "_collider").enabled);
        Scene.Run(0.62f);
        Assert.Equal(2.5f, c.GetPosition().y, 1);
        Assert.True(model.up.y < -0.99f);
        Scene.Run(0.66f);
        Assert.Equal(2, inCar);
        Assert.False(c.gameObject.activeSelf);
        Assert.Same(car.GetTransform(), c.transform.parent);

        c.GetOutOfCar();
        Scene.Run(1.28f);
        Assert.Equal(2, outOfCar);
        Scene.Near(idle, c.GetPosition());
        Assert.Contains("0", Serialized.Get<Animator>(c, "_animator").triggers);
        Assert.True(Serialized.Get<Collider>(c, "_collider").enabled);
        Assert.Null(c.transform.parent);
    }

    [Fact]
    public void PausedCharactersStayIdleAndIgnoreUseAndDeactivatedOnesStop()
    {
        Character c = Scene.Game().Characters[3];
        int used = 0;
        c.StartDialogCallback = id => used++;
        c.OnPause(true);
        c.Use();
        Scene.Run(10.1f);
        Assert.Equal(0, used);
        Assert.Empty(Serialized.Get<Animator>(c, "_animator").triggers);
        c.OnPause(false);
        c.Use();
        Assert.Equal(1, used);
        c.Deactivate();
        Assert.False(c.gameObject.activeSelf);
        Assert.Empty(c.coroutines);
    }

    [Fact]
    public void HintsHonourTheBlockedFlagAndGiveTheirPoints()
    {
        GameScene game = Scene.Game();
        Character c = game.Characters[0];
        Assert.True(c.CheckHintable());
        c.IsHintBlocked = true;
        Assert.False(c.CheckHintable());
        Scene.Near(c.GetPosition() + new Vector3(0f, 2.1f, 0f), c.GetHintPosition());
        Scene.Near(c.GetPosition() + new Vector3(0f, 1.6f, 0.2f), c.GetHeadPosition());
        Assert.True(game.Computer.CheckHintable());
        Serialized.Set(game.Computer, "IsHintBlocked", true);
        Assert.False(game.Computer.CheckHintable());
        Scene.Near(new Vector3(10f, 1f, -5f), game.Computer.GetHintPosition());
    }
}
