/*
 * Drives a vehicle entity along waypoints in the same per-frame way as the patrol movement, with
 * vehicle extras. Sharp turns at speed restart a tire screech clip and turn on the particle
 * systems found under the entity's HandSocket, and a drive-by clip plays whenever the audio source
 * is idle while driving. Move uses the entity's AudioSource and AudMgr.instance without checks, so
 * both must exist. MovementBase.CreateVehicle sets the entity with setE and then calls
 * InitParticles. The Set methods load waypoints and clear currentTarget so the first Move picks
 * the nearest one, and getting the same waypoint back from FindNextWaypoint ends the path.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script is really basic to use the click to move functions. At times used in vehicle mode maybe used else where later
/// </summary>
public class AI_VehicleMovement : MovementBase 
{
    /// <summary>
    /// Visiting order; unlike the patrol movement, the sideways offset always goes to the right of
    /// each waypoint.
    /// </summary>
    public List<Transform> waypoints = new List<Transform>();
    /// <summary>
    /// Per-waypoint arrival radii; FindNextWaypoint reads the entry of the waypoint being left.
    /// </summary>
    public List<float> deadzones = new List<float>();
    public Transform currentTarget;
    public bool hasPath = false;
    public bool direction = false;
    public bool looping = true;
    public bool slowDownClose = false;

    public float runDistanceThreshold = 500;
    public float slowDownThreshold = 5;
    /// <summary>
    /// Seconds to stay inside deadzone before moving on; copied into timer.
    /// </summary>
    public float waitTime;
    public float maxTurnAngle = 90;
    public float deadzone = 2.5f;
    public float horizontalOffset = 5;


    private float timer;
    /// <summary>
    /// Particle systems under the entity's HandSocket, inactive ones included, switched together
    /// for sharp turns.
    /// </summary>
    private ParticleSystem[] parts;

    /// <summary>
    /// Used only for the particle lookup; Move works on the entity passed to it.
    /// </summary>
    private Entity e;


    // Sharp turn particles
    private bool sharpTurn;

    private Vector3 moveDirection = Vector3.zero;

    public AI_VehicleMovement(Entity e) : base()
    {
        this.e = e;
        InitParticles();
        InitWaypoints();
    }
    public void setE(Entity e)
    {
        this.e = e;
    }
    public void InitParticles()
    {

        if (e)
        {
            parts = e.HandSocket.gameObject.GetComponentsInChildren<ParticleSystem>(true);

            // Emission starts off until a sharp turn.
            SetParticles(false);
        }
    }

    private void InitWaypoints()
    {
        waypoints = new List<Transform>();
    }

    public void SetParticles(bool emitting)
    {
        // Does nothing before InitParticles has found particle systems.
        if (parts != null && parts.Length > 0)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                ParticleSystem.EmissionModule em = parts[i].emission;
                em.enabled = emitting;
            }
        }
    }

    /// <summary>
    /// Use in Update loop for moving the entity that it was called by.
    /// </summary>
    /// <param name="e"></param>
    public override void Move(Entity e)
    {
        // Fetched every frame; all of the audio logic below needs this component.
        AudioSource audioSource = e.GetComponent<AudioSource>();
        float newSpeed = 0;

        if (hasPath)
        {
            // Find new waypoint if not already assigned
            if (currentTarget == null)
            {
                newSpeed = 0;
                currentTarget = FindClosestWaypoint(e.transform.position, waypoints);
            }


            if (currentTarget)
            {
                DrawRing(30, currentTarget.position + currentTarget.right * horizontalOffset, deadzone);
                // Aims at a point horizontalOffset units to the target's right, flattened so that
                // only horizontal distance counts.
                Vector3 displacedTarget = (currentTarget.position + currentTarget.right * horizontalOffset) - e.transform.position;
                displacedTarget.y = 0;

                // This test uses the raw target position in full 3D, not the offset point: it
                // holds above speed 30 when forward and that direction are more than 20 degrees
                // apart.
                sharpTurn = (e.Speed.currentValue > 30) && Vector3.Angle(e.transform.forward, currentTarget.position - e.transform.GetComponent<Transform>().position) > 20;

                // The screech is stopped and restarted on every frame the test holds, each time
                // with a random pitch between 0.5 and 1.5.
                if (sharpTurn)
                {
                    audioSource.Stop();
                    audioSource.clip = AudMgr.instance.tireScreech;
                    audioSource.pitch = UnityEngine.Random.value + 0.5f;
                    audioSource.Play();
                }
                // Emission follows the test each frame, so particles switch off as soon as the
                // turn eases.
                SetParticles(sharpTurn);

                // Once close to the waypoint, wait and continue to new target
                if (displacedTarget.magnitude <= deadzone)
                {
                    // The countdown runs only while the vehicle stays in the zone, because no
                    // latch keeps it going after the vehicle leaves.
                    newSpeed = 0;
                    timer -= Time.deltaTime;

                    if (timer <= 0)
                    {
                        Transform next = FindNextWaypoint(currentTarget, waypoints, direction, looping);
                        // The same waypoint comes back at a non-looping end or when the next entry
                        // is null, and either way the path ends. With a single waypoint and no
                        // looping, the first arrival ends it.
                        if (next == currentTarget)
                        {
                            hasPath = false;
                        }
                        else
                        {
                            currentTarget = next;
                        }
                    }
                }
                else
                {
                    // Get direction to destination
                    if (!audioSource.isPlaying)
                    {
                        // The drive-by clip starts only when nothing is playing, so an active
                        // screech finishes first.
                        audioSource.clip = AudMgr.instance.drivebyLarge;
                        e.gameObject.GetComponent<AudioSource>().pitch = 1;
                        audioSource.Play();
                    }
                    // Signed-yaw heading as in the patrol movement: unsigned angle from world
                    // forward, with the sign taken from the cross product.
                    float angleToTarget = Vector3.Angle(Vector3.forward, displacedTarget);
                    float rad = angleToTarget * Mathf.Deg2Rad;

                    int xDirection = (Vector3.Cross(Vector3.forward, displacedTarget).y) > 0 ? 1 : -1;
                    int xDirection2 = (Vector3.Cross(e.transform.forward, displacedTarget).y) > 0 ? 1 : -1;
                    Vector3 newDirection = eMath.DirectionFromAngle(rad * xDirection);

                    Vector3 forwardDir = e.transform.forward;
                    // Turns the forward vector by at most Agility.maxValue degrees per second,
                    // converted to radians; the magnitude limit of 1000 does not constrain these
                    // unit vectors.
                    Vector3 newRot = Vector3.RotateTowards(forwardDir, newDirection, e.Agility.maxValue * Mathf.Deg2Rad * Time.deltaTime, 1000);


                    // Unsigned and unclamped: a 180 degree gap with agility 90 gives 2.
                    float dir = Vector3.Angle(forwardDir, newDirection) / e.Agility.maxValue;

                    e.direction = dir;

                    newSpeed = e.Speed.maxValue / 2;

                    float speedClose = Mathf.Clamp01(displacedTarget.magnitude / slowDownThreshold);

                    // Always scaled by distance: 2.5 units away with slowDownThreshold 5 halves
                    // the half-max speed. There is no turn slowdown here.
                    newSpeed *= speedClose;

                   

                    // Beyond runDistanceThreshold the full maxValue replaces the close scaling.
                    if (displacedTarget.magnitude > runDistanceThreshold)
                    {
                        newSpeed = e.Speed.maxValue;
                    }

                    if (newSpeed > 0.05f && e.canMove)
                        e.transform.rotation = Quaternion.LookRotation(newRot);
                }
            }
        }
        else
        {
            // Stop moving if we don't have a path!
            newSpeed = 0;

            // Reset last known direction
            moveDirection = Vector3.zero;
        }




        // Assign speed:
        if (e.canMove)
        {
            // Only updated while canMove; otherwise the last speed is kept and the controller
            // keeps moving at it.
            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, newSpeed, 0.5f);
        }


        // Grounded frames rebuild velocity from forward and speed; airborne frames add gravity to
        // the kept velocity.
        if (e.ccont.isGrounded)
        {
            moveDirection = Vector3.forward;

            moveDirection = e.transform.TransformDirection(moveDirection);
            moveDirection.Normalize();

            moveDirection *= e.Speed.currentValue;
        }
        else
        {
            moveDirection.y += e.LocalGravity * Time.deltaTime;
        }


        // Only move if collider is enabled:
        if (e.ccont.enabled)
        {
            e.ccont.Move(moveDirection * Time.deltaTime);
        }

    }


    // Moving methods
    private void DrawRing(int segments, Vector3 target, float deadzone)
    {
    }

    /// <summary>
    /// Steps the index as in the patrol movement, but the clamp stops at Count - 1, so it never
    /// returns null and never touches hasPath.
    /// </summary>
    private Transform FindNextWaypoint(Transform currentWaypoint, List<Transform> waypoints, bool direction, bool looping)
    {
        Transform nextWaypoint = currentWaypoint;

        int currentIndex = waypoints.IndexOf(currentWaypoint);
        int dir = 0;
        if (direction)
        {
            dir = 1;
        }
        else
        {
            dir = -1;
        }

        int next = 0;

        if (looping)
        {
            next = eMath.mod(currentIndex + dir, waypoints.Count);
        }
        else
        {
            next = Mathf.Clamp(currentIndex + dir, 0, waypoints.Count - 1);
        }


        if (waypoints[next] != null)
        {
            nextWaypoint = waypoints[next];
        }
        else
        {
            nextWaypoint = currentWaypoint;
        }

        // Takes the radius of the waypoint being left, so moving from index 1 to index 2 applies
        // deadzones[1] to the arrival at index 2.
        if (currentIndex >= 0 && currentIndex < deadzones.Count)
        {
            deadzone = deadzones[waypoints.IndexOf(currentWaypoint)];
        }

        timer = waitTime;
        return nextWaypoint;
    }

    /// <summary>
    /// Nearest by straight-line distance within 9999 units; returns null for an empty list and also
    /// resets timer.
    /// </summary>
    private Transform FindClosestWaypoint(Vector3 pos, List<Transform> waypoints)
    {
        float closestDist = 9999;
        Transform currentTrans = null;

        for (int i = 0; i < waypoints.Count; i++)
        {
            Vector3 dir = waypoints[i].position - pos;

            if (dir.magnitude < closestDist)
            {
                closestDist = dir.magnitude;
                currentTrans = waypoints[i];
            }

        }

        timer = waitTime;
        return currentTrans;
    }




    /// <summary>
    /// Accepts t only when it has no children; otherwise the list stays empty and hasPath keeps its
    /// previous value.
    /// </summary>
    public void SetWaypoint(Transform t)
    {
        if (waypoints == null)
        {
            waypoints = new List<Transform>();
        }

        waypoints.Clear();
        currentTarget = null;

        if (t.childCount <= 0)  // If child count is more than 0, we should have no waypoint
        {
            waypoints.Add(t);
            hasPath = true;
            timer = waitTime;
        }

    }

    /// <summary>
    /// Overload method for passing in a transform array instead of a transform.
    /// </summary>
    public void SetWaypoints(Transform[] t)
    {
        if (waypoints == null)
        {
            waypoints = new List<Transform>();
        }

        waypoints.Clear();
        currentTarget = null;

        for (int i = 0; i < t.Length; i++)
        {
            waypoints.Add(t[i]);
        }

        // Set even for an empty array, in which case Move finds no target.
        hasPath = true;
        timer = waitTime;
    }

    /// <summary>
    /// deadzones gets one entry per child that f covers; children past the end of f use whatever
    /// deadzone currently holds.
    /// </summary>
    public void SetWaypoints(Transform parent, float[] f)
    {
        if (waypoints == null)
        {
            waypoints = new List<Transform>();
        }

        if (deadzones == null)
        {
            deadzones = new List<float>();
        }


        waypoints.Clear();
        currentTarget = null;
        deadzones.Clear();

        if (parent.childCount > 0)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                waypoints.Add(parent.GetChild(i));


                if (i < f.Length)
                {
                    deadzones.Add(f[i]);
                }
            }

            hasPath = true;
            timer = waitTime;
        }
    }

    /// <summary>
    /// Children are loaded in sibling order; no children leaves hasPath as it was.
    /// </summary>
    public void SetWaypoints(Transform parent)
    {
        if (waypoints == null)
        {
            waypoints = new List<Transform>();
        }
        waypoints.Clear();
        currentTarget = null;

        if (parent.childCount > 0)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                waypoints.Add(parent.GetChild(i));
            }

            hasPath = true;
            timer = waitTime;
        }
    }

    /// <summary>
    /// Always zero; the velocity computed in Move is not exposed through this method.
    /// </summary>
    public override Vector3 GetMovementVector()
    {
        return Vector3.zero;
    }
}
