/*
 * Checks scene behaviours one per test: each is made with Make and its fields are set in the setup
 * callback, then Engine runs a frame or a set time and the resulting transform, renderer, animator
 * or material values are compared. Vectors are compared through Near, which allows a small
 * distance instead of exact equality.
 */
using UnityEngine;
using Xunit;

// J73: each scene behaviour changes what it says.
public class SceneBehaviourTests : World
{
    /// <summary>
    /// Passes when the two points are closer than tol, 0.001 by default, and reports both points on
    /// failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tol = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tol, $"expected {expected}, got {actual}");

    [Fact]
    public void NormalOrient_EasesTowardTheGroundNormal()
    {
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        // The box spans x from -2.5 to -0.5, and its top face lies at y 0.
        ground.size = new Vector3(2, 1, 20);
        ground.transform.position = new Vector3(-1.5f, -0.5f, 0); // under the two left samples only
        var body = new GameObject("Body").transform;
        // The body starts rolled 60 degrees about z.
        body.rotation = Quaternion.Euler(0, 0, 60);
        Make<NormalOrient>("Orient", n => { n.thingToRotate = body; n.maxDistance = 5; n.layerMask = ~0; n.damping = 2; });
        Engine.Run(2f);
        // After two seconds it must be within 20 degrees of level, not exactly level.
        Assert.True(Quaternion.Angle(Quaternion.identity, body.rotation) < 20f);
    }

    [Fact]
    public void SpinAround_CirclesItsStartPoint()
    {
        var spin = Make<SpinAround>("Spin", s => s.transform.position = new Vector3(1, 2, 3));
        Engine.Run(0.5f);
        float t = Time.time;
        // The expected point circles the start with radius 6 + 5cos(5t); at t near 0.5 that is 6 +
        // 5cos(2.5), about 1.99.
        Vector3 expected = new Vector3(1, 2, 3) + new Vector3(Mathf.Sin(t), 0, Mathf.Cos(t)) * (6 + 5 * Mathf.Cos(t * 5));
        Near(expected, spin.transform.position);
    }

    [Fact]
    public void ScrollProBuilderUVs_ScrollsTheFirstMaterialFiveTimesFaster()
    {
        // Two materials with no shader give the scroller two texture offsets to move.
        var scroll = Make<ScrollProBuilderUVs>("Belt", s =>
            s.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material((Shader)null), new Material((Shader)null) });
        Engine.Run(0.1f);
        Material[] m = scroll.GetComponent<Renderer>().materials;
        float y0 = m[0].GetTextureOffset("_MainTex").y, y1 = m[1].GetTextureOffset("_MainTex").y;
        Assert.True(y1 > 0.05f);
        // The first material's y offset must be five times the second's, to three decimal places,
        // after 0.1 s in which the second has moved past 0.05.
        Assert.Equal(5 * y1, y0, 3);
    }

    [Fact]
    public void PlayAnimOnAwake_PlaysStateAndSetsParameterAfterItsOffset()
    {
        var p = Make<PlayAnimOnAwake>("Anim", a =>
        {
            a.gameObject.AddComponent<Animator>();
            a.animType = PlayAnimOnAwake.AnimType.Float; a.conditionName = "Speed"; a.floatValue = 0.7f;
            a.instant = true; a.animationName = "Run"; a.offset = 0.5f;
        });
        // At 0.4 s the 0.5 s offset has not passed, so Speed is still 0; by 0.6 s it is 0.7 and
        // the Run state is playing.
        Engine.Run(0.4f);
        Assert.Equal(0f, p.anim.GetFloat("Speed"));
        Engine.Run(0.2f);
        Assert.Equal(0.7f, p.anim.GetFloat("Speed"));
        Assert.True(p.anim.GetCurrentAnimatorStateInfo(0).IsName("Run"));
    }

    [Fact]
    public void PlayAnimOnAwake_BoolModeSetsItsValue()
    {
        var p = Make<PlayAnimOnAwake>("Door", a =>
        {
            a.gameObject.AddComponent<Animator>();
            // animType is left at its default; the bool parameter must then hold boolValue.
            a.conditionName = "Open"; a.boolValue = false;
        });
        Engine.Run(0.1f);
        Assert.False(p.anim.GetBool("Open"));
    }

    [Fact]
    public void AutoPilots_SetSweepingAndSitting()
    {
        // autoPilot and autoPilotB each set their animator bool within one frame.
        var a = Make<autoPilot>("Sweeper", x => x.gameObject.AddComponent<Animator>());
        var b = Make<autoPilotB>("Sitter", x => x.gameObject.AddComponent<Animator>());
        Engine.Frame();
        Assert.True(a.GetComponent<Animator>().GetBool("Sweeping"));
        Assert.True(b.GetComponent<Animator>().GetBool("Sitting"));
    }

    [Fact]
    public void GuardRun_SlidesAfterItsDelayThenHidesItself()
    {
        var g = Make<GuardRun>("Guard", x =>
        {
            x.gameObject.AddComponent<MeshRenderer>();
            x.direction = Vector3.right; x.delay = 0.5f; x.offset = 4f; x.showSelf = false;
        });
        // With a 0.5 s delay, the guard is partway between 1 and 4 on x after 1 s and still
        // visible.
        Engine.Run(1f);
        Assert.True(g.transform.position.x > 1f && g.transform.position.x < 4f);
        Assert.True(g.GetComponent<Renderer>().enabled);
        Engine.Run(0.6f);
        // By 1.6 s it rests exactly at the 4-unit offset and, with showSelf false, its renderer is
        // off.
        Assert.Equal(new Vector3(4, 0, 0), g.transform.position);
        Assert.False(g.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void ChangeMaterialOnEnable_SetsOneOfItsMaterials()
    {
        var red = new Material((Shader)null);
        var c = Make<ChangeMaterialOnEnable>("Sign", x => { x.gameObject.AddComponent<MeshRenderer>(); x.material = new[] { red }; x.runOnce = true; });
        // No frame runs before the check, so the single material must already be set when Make
        // returns.
        Renderer r = c.GetComponent<Renderer>();
        Assert.Same(red, r.sharedMaterial);
    }

    [Fact]
    public void BalloonTest_LineFollowsItsJointsAndTheAnchorFollowsTheTarget()
    {
        var target = new GameObject("Hand").transform;
        target.position = new Vector3(0, 1, 0);
        var b = Make<BalloonTest>("Balloon", x =>
        {
            x.container = new GameObject("Joints");
            x.target = target;
            var joints = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                var j = new GameObject("J" + i).transform;
                j.SetParent(x.container.transform);
                j.position = new Vector3(0, 2 + i, 0);
                joints.Add(j);
            }
            // joints is private, so the list is put in place by reflection inside the setup,
            // before the component's first frame.
            typeof(BalloonTest).GetField("joints", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(x, joints);
        });
        Engine.Run(0.1f);
        var line = b.GetComponent<LineRenderer>();
        // The line's first point is the target at (0, 1, 0) and its third the top joint at (0, 4,
        // 0); the container reads null afterwards.
        Assert.Equal(new Vector3(0, 1, 0), line.GetPosition(0));
        Assert.Equal(new Vector3(0, 4, 0), line.GetPosition(2));
        Assert.Null(b.container);
    }

    [Fact]
    public void ANIM_LookAt_TurnsTowardTheTargetPlusOffset()
    {
        var target = new GameObject("Target").transform;
        target.position = new Vector3(10, 0, 0);
        var look = Make<ANIM_LookAt>("Head", x => { x.target = target; x.tracking = true; x.offset = new Vector3(0, 0, 10); });
        Engine.Frame();
        // From the origin, target (10, 0, 0) plus offset (0, 0, 10) is (10, 0, 10), so forward
        // must be (1, 0, 1) normalised.
        Near(new Vector3(1, 0, 1).normalized, look.transform.forward);
    }

    [Fact]
    public void AspectFitChildren_ScalesItsOffsetByTheCameraAspect()
    {
        var cam = new GameObject("Cam").AddComponent<Camera>();
        var fit = Make<AspectFitChildren>("Fit", x => { x.parentCam = cam; x.ReferenceResolution = new Vector2(100, 100); x.transform.position = new Vector3(2, 1, 4); });
        Engine.Frame();
        float k = cam.aspect;
        // x is multiplied and z divided by the camera aspect; at aspect 1.5 the point (2, 1, 4)
        // becomes (3, 1, 2.667).
        Near(new Vector3(2 * k, 1, 4 / k), fit.transform.position);
    }

    [Fact]
    public void EnableCameraDepth_SetsTheDepthMode()
    {
        var d = Make<EnableCameraDepth>("Cam", x => { x.gameObject.AddComponent<Camera>(); x.mode = DepthTextureMode.Depth; });
        Engine.Frame();
        Assert.Equal(DepthTextureMode.Depth, d.cam.depthTextureMode);
    }

    [Fact]
    public void UI_ViewToWorld_PutsTheMatchPointAtItsWorldPointPlusOffset()
    {
        var cam = new GameObject("Cam").AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        var point = new GameObject("Point").AddComponent<CC_MatchPoint>();
        Make<UI_ViewToWorld>("Marker", x => { x.camera = cam; x.matchPoint = point; x.offset = Vector3.up; x.transform.position = new Vector3(1, 2, 5); });
        Engine.Run(0.1f);
        // The match point goes to the marker's (1, 2, 5) plus the up offset, so (1, 3, 5).
        Near(new Vector3(1, 3, 5), point.transform.position);
    }

    [Fact]
    public void MaterialFadeIn_FeedsThePlayerPosition()
    {
        var dog = WorldTests.Dog(new Vector3(3, 0, 7));
        var wall = Make<MaterialFadeIn>("Wall", x => x.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null));
        Engine.Frame();
        // The dog's position (3, 0, 7) reaches the material as a Vector4 with w 0.
        Assert.Equal(new Vector4(3, 0, 7, 0), wall.GetComponent<Renderer>().material.GetVector("_PlayerPosition"));
    }
}
