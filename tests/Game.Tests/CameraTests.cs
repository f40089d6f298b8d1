/*
 * Tests the camera modes and how the dog moves under each control method, using the PlayerScene
 * fixture's dog, camera and HUD. Input comes from pad drags, faked acceleration, axes and mouse
 * buttons, and HUD calls. Either GMRewrite.ChangeControlMethod or the HUD switches modes, and Box
 * places colliders such as walls and catchable balls. Later tests cover the arrow, orbit and comic
 * cameras, the objective arrow and the minimap, each made with Make. Because the cameras ease into
 * place, positions are compared with Near or with dot products against axes after some engine
 * time.
 */
using UnityEngine;
using Xunit;

public class CameraTests : PlayerScene
{
    // Where FollowCameraMode puts the camera for a target at p facing +z with no wall: up by
    // distanceUp, back by distanceAway, raised and pulled by the face offset of dog 0 (0, 4, 3),
    // then set at cameraMaxDistance along that line, less the collision radius.
    Vector3 FollowSpot(Vector3 p)
    {
        Vector3 origin = p + new Vector3(0, 4, -3);
        Vector3 dir = new Vector3(0, cam.distanceUp, -cam.distanceAway).normalized;
        Vector3 point = origin + dir * cam.cameraMaxDistance;
        // Height is taken as the face point plus distanceUp, not from the line's own y. Only x and
        // z come from the point at cameraMaxDistance before the collision radius is taken off.
        return new Vector3(point.x, origin.y + cam.distanceUp, point.z) - dir * cam.collisionRadius;
    }

    [Fact]
    public void J19_FollowCameraSitsBehindAndAboveAndIsPulledInByAWall()
    {
        // Two seconds let the smoothed camera settle before its place is compared.
        Engine.Run(2f);
        Near(FollowSpot(dog.transform.position), cam.transform.position);
        // A dot above 0.5 means the view is within 60 degrees of +z.
        Assert.True(Vector3.Dot(cam.transform.forward, Vector3.forward) > 0.5f);

        // The wall spans z -7.5 to -6.5, behind the dog. The camera must come to rest in front of
        // its near face, between -6.5 and -3.
        Box("Wall", new Vector3(0, 5, -7), new Vector3(20, 20, 1), wallLayer);
        Engine.Run(2f);
        Assert.InRange(cam.transform.position.z, -6.5f, -3f);
    }

    [Fact]
    public void J19_SprintTurnsSpeedLinesOnAndSlowsTheCameraUntilItEnds()
    {
        Engine.Run(0.5f);
        // Pushing the pad forward gets the dog running before the sprint starts.
        Drag(0, 100);
        Engine.Run(0.5f);
        hud.Sprint();
        Engine.Frame();
        Assert.True(dog.sprinting);
        Assert.True(cam.dashParts.gameObject.activeSelf);
        BaseCameraMode mode = cam.GetCameraMode;
        // While sprinting, smoothing takes more than 2.5 times its base time. After the sprint it
        // returns exactly to the base.
        Assert.True(mode.timeToSmooth > mode.baseTimeToSmooth * 2.5f);
        Assert.True(Engine.RunUntil(() => !dog.sprinting, 6f));
        Engine.Frame();
        Assert.False(cam.dashParts.gameObject.activeSelf);
        Assert.Equal(mode.baseTimeToSmooth, mode.timeToSmooth);
        // After one sprint, stamina stands at maxValue less statValue, the cost checked here.
        Assert.Equal(dog.Stamina.maxValue - dog.Stamina.statValue, dog.Stamina.currentValue);
    }

    [Fact]
    public void J19_ShakesReturnToTheStart()
    {
        Engine.Run(2f);
        Vector3 rest = cam.transform.position;
        // The camera must move off its rest point on the next frame and be back within 0.01 after
        // a second.
        cam.Shake(0.5f, 1f);
        Engine.Frame();
        Assert.True((cam.transform.position - rest).magnitude > 0.01f);
        Engine.Run(1f);
        Near(rest, cam.transform.position, 0.01f);

        // GH_CameraShake must restore exactly the local position it had before shaking. 0.6
        // seconds is past its 0.5-second shake.
        var shaker = Make<GH_CameraShake>("Shaker", s => s.transform.localPosition = new Vector3(1, 2, 3));
        shaker.Shake(0.5f);
        Engine.Frame();
        Assert.NotEqual(new Vector3(1, 2, 3), shaker.transform.localPosition);
        Engine.Run(0.6f);
        Assert.Equal(new Vector3(1, 2, 3), shaker.transform.localPosition);
    }

    [Fact]
    public void J19_LockedCameraHoldsItsPose()
    {
        var post = new GameObject("CameraPost").transform;
        post.position = new Vector3(5, 8, -2);
        post.rotation = Quaternion.Euler(20, 45, 0);
        cam.SetTarget(post);
        // In the locked mode the camera copies the post's position and rotation. A pad drag leaves
        // the dog at its start (0, 1, 0).
        GMRewrite.ChangeControlMethod((int)CMRewrite.LOCKED);
        Drag(0, 100);
        Engine.Run(1f);
        Assert.Equal(post.position, cam.transform.position);
        Assert.Equal(post.rotation, cam.transform.rotation);
        Assert.Equal(new Vector3(0, 1, 0), dog.transform.position);
    }

    [Fact]
    public void J16_TiltTurnsTheOrbitCameraAndTheDogRunsAwayFromIt()
    {
        Engine.Run(0.5f);
        // The toggle moves from the pad to tilt: method 1, pad hidden, orbit camera.
        hud.ToggleControlMethod();
        Assert.Equal(1, GMRewrite._controlMethod);
        Assert.False(hud.JoystickContainer.activeSelf);
        var orbit = Assert.IsType<OrbitCameraMode>(cam.GetCameraMode);
        float start = orbit.currentAngle;

        Input.SetAcceleration(new Vector3(-0.5f, 0, 0));   // tilted: turns by curve(0.5) * agility per second
        hud.Running(true);
        Engine.Run(1f);
        // The angle falls by half of Agility.maxValue in one second, checked to whole degrees. For
        // example, an agility of 90 would take 45 degrees off.
        Assert.Equal(start - 0.5f * dog.Agility.maxValue, orbit.currentAngle, 0);
        Input.SetAcceleration(Vector3.zero);
        hud.Walking();   // stop
        Engine.Run(2f);

        // heading points from the orbit centre toward the camera's side. The dog must face away
        // from it and have run more than 3 units that way, with the camera behind it.
        Vector3 heading = eMath.DirectionFromAngle(orbit.currentAngle * Mathf.Deg2Rad);
        Assert.True(Vector3.Dot(dog.transform.forward, -heading) > 0.99f);
        Assert.True(Vector3.Dot(dog.transform.position - new Vector3(0, 1, 0), -heading) > 3f);
        Vector3 fromDog = cam.transform.position - dog.transform.position;
        fromDog.y = 0;
        Assert.True(Vector3.Dot(fromDog.normalized, heading) > 0.99f);
    }

    [Fact]
    public void J17_TopDownCameraLooksDownAndTheDogGoesWhereThePadPoints()
    {
        // distanceUp is raised before the switch, so the top-down camera sits 30 units above the
        // dog.
        cam.distanceUp = 30f;
        Engine.Run(0.5f);
        GMRewrite.ChangeControlMethod((int)CMRewrite.TOP);
        Assert.True(cam.GetCamera.orthographic);
        // Dragging right sends the dog along +x, more than 10 units in a second.
        Drag(100, 0);
        Engine.Run(1f);
        Assert.True(Vector3.Dot(dog.transform.forward, Vector3.right) > 0.99f);
        Assert.True(dog.transform.position.x > 10f);
        Near(dog.transform.position + Vector3.up * 30f, cam.transform.position);
        Assert.True(Vector3.Dot(cam.transform.forward, Vector3.down) > 0.99f);
    }

    [Fact]
    public void J18_FirstPersonLookCatchesWhatIsJustAhead()
    {
        Input.SetAcceleration(new Vector3(0, -1, 0));   // phone held upright: look level
        Engine.Run(0.5f);
        hud.FPLook();
        Assert.Equal(2, GMRewrite._controlMethod);
        Engine.Run(2f);
        // The eye is the dog's position plus dog 0's face offset, (0, 4, 3).
        Vector3 eye = dog.transform.position + new Vector3(0, 4, 3);
        Near(eye, cam.transform.position);
        Assert.True(Vector3.Dot(cam.transform.forward, Vector3.forward) > 0.99f);
        Assert.True(hud.crosshair.gameObject.activeSelf);

        // A catchable 1.2 units behind the eye is out of view. Catching fails and the crosshair
        // stays off.
        Box("BallBehind", eye + new Vector3(0, 0, -1.2f), Vector3.one * 0.5f, tag: "Catchable");
        Engine.Frame();
        hud.FPCatch();
        Assert.False(dog.catchObject);
        Assert.Same(hud.CrosshairOff, hud.crosshair.sprite);

        // A catchable 1.5 units ahead turns the crosshair on within a frame, and the catch then
        // succeeds.
        Box("Ball", eye + new Vector3(0, 0, 1.5f), Vector3.one * 0.5f, tag: "Catchable");
        Engine.Frame();
        Assert.Same(hud.CrosshairOn, hud.crosshair.sprite);
        hud.FPCatch();
        Assert.True(dog.catchObject);

        hud.FPLook();   // back to the pad
        Assert.Equal(0, GMRewrite._controlMethod);
        Engine.Frame();
        // The crosshair is hidden only after a frame has passed in the pad mode.
        Assert.False(hud.crosshair.gameObject.activeSelf);
    }

    [Fact]
    public void J18_LookEnteredFromTiltTurnsWithThePhone()
    {
        Input.SetAcceleration(new Vector3(0, -1, 0));
        Engine.Run(0.5f);
        hud.ToggleControlMethod();
        // Entering look from tilt keeps the pad hidden.
        hud.FPLook();
        Assert.False(hud.JoystickContainer.activeSelf);
        Engine.Run(1f);
        float level = cam.transform.eulerAngles.y;
        Input.SetAcceleration(new Vector3(0.5f, -1, 0));   // tilted right
        Engine.Run(1f);
        // DeltaAngle compares across the 0/360 wrap, so a turn from 355 to 5 counts as 10 degrees.
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(level, cam.transform.eulerAngles.y)) > 10f);
    }

    [Fact]
    public void J18_FirstPersonModeWalksWhereTheCameraFaces()
    {
        Input.SetAcceleration(new Vector3(0, -1, 0));
        Engine.Run(0.5f);
        GMRewrite.ChangeControlMethod((int)CMRewrite.FPS);
        Drag(0, 100);
        Engine.Run(1f);
        float yaw = cam.transform.eulerAngles.y;
        // Builds the camera's level facing from its yaw: yaw 0 gives (0, 0, 1) and yaw 90 gives
        // (1, 0, 0).
        Vector3 camForward = new Vector3(Mathf.Sin(yaw * Mathf.Deg2Rad), 0, Mathf.Cos(yaw * Mathf.Deg2Rad));
        Assert.True(Vector3.Dot(dog.transform.forward, camForward) > 0.99f);
        Assert.True(Vector3.Dot(dog.transform.position - new Vector3(0, 1, 0), camForward) > 5f);
    }

    [Fact]
    public void J20_ArrowCameraOrbitAndComicCamera()
    {
        ArrowCamRewrite.instance = null;
        var arrow = new GameObject("Arrow").transform;
        arrow.position = new Vector3(0, 3, 0);
        var arrowCam = Make<ArrowCamRewrite>("ArrowCam", a =>
        {
            a.target = arrow; a.targetOffset = new Vector3(0, 1, 2); a.distanceUp = 2; a.distanceAway = 4;
        });
        // Yaw 90 makes the dog face +x, so "back" in the offsets is -x. From the arrow at (0, 3,
        // 0), the target offset gives (-2, 4, 0), and distanceUp 2 with distanceAway 4 give (-6,
        // 6, 0).
        dog.transform.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Run(2f);
        // target + offset (up 1, back 2 along the dog's facing) + up 2, back 4
        Near(new Vector3(-6, 6, 0), arrowCam.transform.position);
        Assert.True(Vector3.Dot(arrowCam.transform.forward, Vector3.right) > 0.5f);

        var hub = new GameObject("Hub").transform;
        hub.position = new Vector3(100, 0, 0);
        var orbit = Make<CC_Orbit>("OrbitCam", o =>
        {
            // Only the wall layer blocks the orbit camera.
            o.target = hub; o.cameraSpeed = 90f; o.collideWith = 1 << wallLayer;
            // The orbit camera starts 10 units from the hub, on its -z side.
            o.transform.position = new Vector3(100, 0, -10);
        });
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", 1f);   // 90 degrees a second round the hub
        Engine.Run(1f);
        Input.SetMouseButton(0, false);
        // A quarter turn at 90 degrees a second brings it to the hub's -x side, at (90, 0, 0).
        Near(new Vector3(90, 0, 0), orbit.transform.position, 0.2f);
        // The wall spans x 95.5 to 96.5, so its face toward the hub is 3.5 units from it.
        Box("Wall", new Vector3(96, 0, 0), new Vector3(1, 10, 10), wallLayer);
        Engine.Frame();
        // the sphere meets the wall after 2.5; the camera keeps one unit in front of that
        Assert.Equal(98.5f, orbit.transform.position.x, 2);

        var comic = Make<ComicCamera>("ComicCam", c => c.transform.SetParent(hub));
        comic.SetPosition(new Vector3(1, 2, 3));
        // Even with the hub at (100, 0, 0) as parent, SetPosition sets the world position, so no
        // hub offset is added.
        Assert.Equal(new Vector3(1, 2, 3), comic.transform.position);
    }

    [Fact]
    public void J23_ArrowPointsAtItsTargetAndHidesWithoutOne()
    {
        var arrow = Make<ObjectiveArrow>("Arrow", a => a.arrowRenderer = a.gameObject.AddComponent<MeshRenderer>());
        var goal = new GameObject("Goal").transform;
        goal.position = new Vector3(10, 1, 0);
        // SetTarget is static and reaches the arrow made above. The goal lies along +x.
        ObjectiveArrow.SetTarget(goal);
        Engine.Frame();
        Assert.True(arrow.arrowRenderer.enabled);
        Assert.True(Vector3.Dot(arrow.transform.forward, Vector3.right) > 0.99f);

        var other = new GameObject("Other").transform;
        other.position = new Vector3(0, 1, -10);
        var zone = Make<SetArrowTarget>("Zone", z => z.target = other);
        var trigger = zone.gameObject.AddComponent<BoxCollider>();
        // The trigger is centred on the dog and is 4 units on each side, so the dog is inside it.
        trigger.isTrigger = true; trigger.size = Vector3.one * 4;
        zone.transform.position = dog.transform.position;
        Engine.Frame();
        Engine.Frame();
        Assert.Same(other, arrow.target);
        // The zone's target, at (0, 1, -10), turns the arrow toward -z.
        Assert.True(Vector3.Dot(arrow.transform.forward, Vector3.back) > 0.99f);

        ObjectiveArrow.SetTarget(null);
        Engine.Frame();
        // With no target the arrow's renderer is switched off.
        Assert.False(arrow.arrowRenderer.enabled);
    }

    [Fact]
    public void J24_MinimapFollowsShowsMarksZoomsAndColours()
    {
        var dot = new GameObject("Dot");
        dot.AddComponent<MeshRenderer>();
        // The template dot gets a finished material so completed mission icons can be told apart.
        dot.AddComponent<MinimapDot>().finishedMaterial = new Material((Shader)null);
        MissionContext Mission(string name, bool done, Vector3 at) => Make<MissionContext>(name, m =>
        {
            m.missionType = MissionType.MAINMISSION; m.missionCompleted = done;
            m.RaceRing = new GameObject("Ring"); m.transform.position = at;
        });
        Mission("Done", true, new Vector3(20, 0, 20));
        MissionContext open = Mission("Open", false, new Vector3(-20, 0, 20));
        var map = Make<Minimap2ElectricBoogaloo>("Minimap", m =>
        {
            m.gameObject.AddComponent<Camera>().orthographicSize = 150;
            m.CameraHeight = 400;
            // Every icon kind shares the dot prefab and is drawn at height 350.
            m.playerIcon = m.opponentIcon = m.missionIcon = m.raceIcon = m.chaseIcon = m.clueIcon =
                new Minimap2ElectricBoogaloo.MinimapIconDefinition { IconPrefab = dot, height = 350, minSnapDistance = 150, maxSnapDistance = 500 };
        });
        hud.Map = hud.gameObject.AddComponent<Animator>();
        dog.transform.position = new Vector3(5, 1, 7);
        Engine.Frame();

        // The minimap camera keeps the dog's x and z and sits at CameraHeight 400.
        Assert.Equal(new Vector3(5, 400, 7), map.transform.position);
        var dots = Object.FindObjectsOfType<MinimapDot>();
        // Only placed icons have a parent; the parentless template dot is skipped when an icon is
        // found by x.
        MinimapDot Icon(float x) => System.Array.Find(dots, d => Mathf.Abs(d.transform.position.x - x) < 0.01f && d.transform.parent != null);
        Assert.True(Icon(20).finished);
        Assert.Same(Icon(20).finishedMaterial, Icon(20).GetComponent<Renderer>().sharedMaterial);
        Assert.False(Icon(-20).finished);
        Assert.True(Icon(-20).gameObject.activeInHierarchy);

        var rival = Make<NPCController>("Rival", n => { n.gameObject.AddComponent<Animator>(); n.transform.position = new Vector3(-3, 1, 2); });
        open.Opponent = rival;
        GMRewrite.currentMission = open;
        Engine.Frame();
        // While a mission is current, other missions' icons are hidden and an icon appears over
        // the rival's x and z at height 350. Clearing the mission shows them again.
        Assert.False(Icon(-20).gameObject.activeSelf);
        Assert.Contains(Object.FindObjectsOfType<MinimapDot>(), d => d.transform.position == new Vector3(-3, 350, 2));
        GMRewrite.currentMission = null;
        Engine.Frame();
        Assert.True(Icon(-20).gameObject.activeSelf);

        hud.ToggleMap(true);
        // Opening the full map doubles the orthographic size from 150 to 300, and closing it
        // returns to 150.
        Assert.Equal(300f, map.camera.orthographicSize);
        Assert.True(hud.Map.GetBool("Highlighted"));
        hud.ToggleMap(false);
        Assert.Equal(150f, map.camera.orthographicSize);

        var opponentIcon = Make<MinimapOpponentIcon>("OpponentIcon", i => i.gameObject.AddComponent<MeshRenderer>());
        MinimapOpponentIcon.SetIconColor(opponentIcon.Friendly);
        // The Friendly colour is green in the icon material's _Color.
        Assert.Equal(Color.green, opponentIcon.renderer.material.GetColor("_Color"));
    }
}
