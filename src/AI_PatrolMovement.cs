/*
 * Steers an entity along a list of waypoint transforms every frame. Move keeps or picks a target
 * and aims at a point offset sideways from it. It turns toward that point at the entity's agility
 * rate, sets a speed and drives the character controller forward. On arrival, measured within
 * deadzone on the horizontal plane, the point actions fire once and the entity waits out timer.
 * FindNextWaypoint then steps the index by direction, wrapping when looping and ending the path
 * otherwise. The Set methods are the code here that turn hasPath on, and timer, deadzone and
 * hasPath are shared state that the helper methods change as well as Move.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

[Serializable]
public class AI_PatrolMovement : MovementBase
{
    /// <summary>
    /// Path in visiting order; direction true walks up the indices and false walks down.
    /// </summary>
    public List<Transform> waypoints = new List<Transform>();
    public Transform currentTarget;
    /// <summary>
    /// While false, Move steers nothing and the speed eases toward zero, so the entity coasts to a
    /// stop.
    /// </summary>
    public bool hasPath = false;
    /// <summary>
    /// Also picks the side of the sideways offset: true aims to the right of each waypoint and
    /// false to the left, so the two directions pass on opposite sides.
    /// </summary>
    public bool direction = false;
    public bool slowDownClose = false;
    public bool looping = true;
    public bool slowDownTurn = true;

    /// <summary>
    /// Beyond this flattened distance the entity runs at the full Speed.maxValue instead of half of
    /// it.
    /// </summary>
    public float runDistanceThreshold = 500;
    /// <summary>
    /// Radius inside which slowDownClose scales speed down linearly with distance; it is also the
    /// second ring drawn around the target.
    /// </summary>
    public float slowDownThreshold = 5;
    /// <summary>
    /// Seconds to wait at each waypoint; copied into timer whenever a target is chosen or a path is
    /// loaded.
    /// </summary>
    public float baseWaitTime;
    /// <summary>
    /// Arrival radius on the horizontal plane; FindNextWaypoint replaces it from deadzones when
    /// that list has an entry for the next index.
    /// </summary>
    public float deadzone = 2.5f;
    public float horizontalOffset = 5;
    /// <summary>
    /// Units per second below which movement counts toward the stuck timer.
    /// </summary>
    public float stuckMargin = 1;
    public float stuckTimeOut = 2.5f;

    /// <summary>
    /// Fired once per arrival, and also when the stuck check gives up; actionOnIndex receives the
    /// target's index in waypoints, or -1 when the target is not in the list.
    /// </summary>
    public UnityEvent actionOnPoint = new UnityEvent();
    public UnityAction<int> actionOnIndex;

    /// <summary>
    /// Latches after the actions fire so they run once per waypoint; it also pauses the stuck check
    /// while the entity waits.
    /// </summary>
    private bool performedAction = false;
    /// <summary>
    /// Set on arrival and kept until the wait ends, so drifting out of deadzone does not stop the
    /// countdown.
    /// </summary>
    private bool startTimer = false;
    private float timer;
    private float stuckTimer;
    /// <summary>
    /// Position recorded at the previous stuck check, used to measure how far the entity moved
    /// since then.
    /// </summary>
    private Vector3 oldPosition;
    /// <summary>
    /// Last velocity sent to the controller; it is kept between frames so airborne frames keep
    /// their horizontal motion and accumulate gravity.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;



    /// <summary>
    /// Optional per-waypoint arrival radii, indexed like waypoints.
    /// </summary>
    public List<float> deadzones = new List<float>();

    public AI_PatrolMovement() : base(){}


    public override void Move(Entity e)
    {
        float newSpeed = 0;

        if (hasPath)
        {
          
            // Find new waypoint if not already assigned
            if (currentTarget == null)
            {
                newSpeed = Mathf.Lerp(newSpeed, 0, 0.5f);
                // Picks the nearest waypoint by straight-line distance; this call also resets
                // timer.
                currentTarget = FindClosestWaypoint(e.transform.position, waypoints);
            }
            

            // Stuck check: if the entity keeps moving less than stuckMargin units per second for
            // longer than stuckTimeOut, the path is dropped and the point actions fire as if it had
            // arrived. A negative stuckTimeOut turns the check off.
            if (e.canMove && !performedAction && stuckTimeOut >= 0)
            {
                Vector3 step = e.transform.position - oldPosition;
                // Example: with stuckMargin 1 and a 0.02 second frame, a step shorter than 0.02
                // units adds 0.02 seconds to stuckTimer, and any longer step resets it.
                if (step.magnitude < stuckMargin * Time.deltaTime)
                {
                    stuckTimer += Time.deltaTime;
                    if (stuckTimer > stuckTimeOut)
                    {
                        // currentTarget is left set, so setting hasPath back to true resumes
                        // toward the same waypoint.
                        hasPath = false;
                        if (actionOnPoint != null)
                            actionOnPoint.Invoke();
                        if (actionOnIndex != null)
                            actionOnIndex(waypoints.IndexOf(currentTarget));
                        timer = baseWaitTime;
                        stuckTimer = 0;
                    }

                }
                else
                {
                    stuckTimer = 0;
                }
                // Updated only while the check runs, so the first step after a wait is measured
                // against an older position.
                oldPosition = e.transform.position;
            }


            if (currentTarget)
            {
                Vector3 displacement = currentTarget.right * (horizontalOffset * (direction ? 1 : -1));
                DrawRing(30, currentTarget.position + displacement, deadzone);
                DrawRing(30, currentTarget.position + displacement, slowDownThreshold);

                // Vector from the entity to the offset point, flattened next so height differences
                // count toward neither arrival nor heading.
                Vector3 displacedTarget = (currentTarget.position + displacement - e.transform.position);
                displacedTarget.y = 0;
                if (displacedTarget.magnitude <= deadzone)
                {
                    startTimer = true;
                    if (!performedAction)
                    {
                        
                        if (actionOnPoint != null)
                            actionOnPoint.Invoke();
                        if (actionOnIndex != null)
                            actionOnIndex(waypoints.IndexOf(currentTarget));
                        performedAction = true;  
                    }
                   
                }


                // Once close to the waypoint, wait and continue to new target
                if (startTimer)
                {
                    // Counts down from the value set when this target was chosen; with
                    // baseWaitTime 0 the next waypoint is taken on the arrival frame itself.
                    timer -= Time.deltaTime;

                    if (timer <= 0)
                    {
                        Transform next = FindNextWaypoint(currentTarget, waypoints, direction, looping);
                        // Non-looping end cases with 3 waypoints: going up from index 2,
                        // FindNextWaypoint returns null and clears hasPath itself, so
                        // currentTarget becomes null. Going down from index 0, the index clamps
                        // back to 0, so the same transform comes back and this branch ends the
                        // path.
                        if (next == currentTarget && !looping)
                        {
                            hasPath = false;
                        }
                        else
                        {
                            currentTarget = next;
                        }

                        // Cleared for the next target so that its arrival fires the actions again.
                        performedAction = false;
                        startTimer = false;
                    }
                }
                else
                {
                    // Unsigned yaw from world forward to the target; the cross product sign below
                    // tells left from right, and eMath.DirectionFromAngle turns the signed angle
                    // back into a heading.
                    float angleToTarget = Vector3.Angle(Vector3.forward, displacedTarget);

                    float rad = angleToTarget * Mathf.Deg2Rad;

                    int xDirection = (Vector3.Cross(Vector3.forward, displacedTarget).y) > 0 ? 1 : -1;
                    Vector3 newDirection = eMath.DirectionFromAngle(rad * xDirection);

                    Vector3 forwardDir = e.transform.forward;
                    float angleDiff = Vector3.Angle(forwardDir, newDirection);
                    int xDirectionDiff = (Vector3.Cross(forwardDir, newDirection).y) > 0 ? 1 : -1;

                    // Signed turn amount in -1..1: a 45 degree gap with Agility.maxValue 90 gives
                    // 0.5 times the side sign. The assignment after the rotation overwrites
                    // e.direction with an unsigned, unclamped ratio.
                    float dir = Mathf.Clamp01(angleDiff / e.Agility.maxValue) * xDirectionDiff;

                    e.direction = dir;

                    // Turns at most Agility.maxValue degrees per second toward the heading; the
                    // result is applied further down only while the entity is moving.
                    Quaternion rot = Quaternion.RotateTowards(
                                                            Quaternion.LookRotation(forwardDir, e.transform.up),
                                                            Quaternion.LookRotation(newDirection, e.transform.up),
                                                            e.Agility.maxValue * Time.deltaTime);

                    e.direction = (Vector3.Angle(forwardDir, newDirection) / e.Agility.maxValue);


                    // Speed Logic

                    // Sets speed based on running or walking
                    newSpeed = e.Speed.maxValue / 2;

                    // Sets speed further based on how close we are to target
                    float speedClose = Mathf.Clamp(displacedTarget.magnitude / slowDownThreshold , 0, 1);

                    // Example: 2.5 units from the point with slowDownThreshold 5 gives speedClose
                    // 0.5, which halves the walking speed.
                    if (slowDownClose)
                    {
                        newSpeed *= speedClose;
                    }


                    // Far targets replace the close scaling with full speed; the turn slowdown
                    // below still applies afterwards.
                    if (displacedTarget.magnitude > runDistanceThreshold)
                    {
                        newSpeed = e.Speed.maxValue;
                    }



                    // When we turn around, slow down the entity

                    float turnAngle = Vector3.Angle(forwardDir, newDirection);
                    // turnFraction runs from 0 to 1, so a turn of Agility.maxValue degrees or more halves the
                    // speed. With agility 90 and a 45 degree turn, the speed drops to 75 percent.
                    float turnFraction = Mathf.Clamp01(Mathf.Abs(turnAngle) / e.Agility.maxValue);

                    float speedTurn = Mathf.Lerp(newSpeed, newSpeed * 0.5f, turnFraction);


                    if (slowDownTurn)
                    {
                        newSpeed = speedTurn;
                    }

                    // Below this speed the rotation is skipped, so a stopped entity does not spin
                    // in place.
                    if (newSpeed > 0.05f && e.canMove)
                        e.transform.rotation = rot;

                }
            }
        }
        else
        {
            // Stop moving if we don't have a path!
            newSpeed = Mathf.Lerp(newSpeed, 0, 0.5f);

            // Cleared so a grounded frame rebuilds it; an airborne frame then builds gravity up
            // from no horizontal motion.
            moveDirection = Vector3.zero;
        }





        // Assign speed:
        if (e.canMove)
        {
            // Moves halfway to newSpeed each frame, so from 0 toward 10 it goes 5, 7.5, 8.75; the
            // easing rate therefore depends on frame rate.
            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, newSpeed, 0.5f);
        }
        else
        {
            // A blocked entity stops at once rather than easing down.
            e.Speed.currentValue = 0;
        }



        // Grounded frames replace the whole velocity with forward times speed, dropping any
        // built-up fall speed. Airborne frames keep the last horizontal velocity and add
        // LocalGravity times deltaTime to y.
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
            // moveDirection is a per-second velocity, so it is scaled by deltaTime into this
            // frame's displacement.
            e.ccont.Move(moveDirection * Time.deltaTime);
        }



    }


    // Moving methods
    private void DrawRing(int segments, Vector3 target, float deadzone)
    {
    }

    /// <summary>
    /// Returns the neighbour of currentWaypoint in the given direction. As side effects it resets
    /// timer, may replace deadzone and may clear hasPath.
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
            // Looping passes the stepped index through eMath.mod with the list count; without
            // looping it is clamped to 0..Count, where Count means past the end.
            next = eMath.mod(currentIndex + dir, waypoints.Count);
        }
        else
        {
            next = Mathf.Clamp(currentIndex + dir, 0, waypoints.Count);
        }

        if (next > waypoints.Count -1)
        {
            hasPath = false;
            timer = baseWaitTime;
            return null;
        }

        // A null entry keeps the current waypoint, which Move treats as the end of a non-looping
        // path.
        if (waypoints[next] != null)
        {
            nextWaypoint = waypoints[next];
        }
        else
        {
            nextWaypoint = currentWaypoint;
        }

 
        if (next < deadzones.Count)
        {
            // The deadzone set for the waypoint headed to, in either direction.
            deadzone = deadzones[next];
        }

        timer = baseWaitTime;
        return nextWaypoint;
    }

    /// <summary>
    /// Linear scan for the nearest transform; waypoints 9999 or more units away are never chosen,
    /// and an empty list returns null. Every entry must be non-null because its position is read.
    /// </summary>
    public Transform FindClosestWaypoint(Vector3 pos, List<Transform> waypoints)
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

        // Resets timer so the first arrival waits the full baseWaitTime.
        timer = baseWaitTime;
        return currentTrans;
    }

    /// <summary>
    /// i must be a valid index into waypoints; hasPath and timer are left unchanged.
    /// </summary>
    public void SetTargetByIndex(int i)
    {
        currentTarget = waypoints[i];
    }

    /// <summary>
    /// One-point path. Without looping the first arrival ends it: going up, index 1 is past the
    /// end, and going down, index 0 clamps to itself.
    /// </summary>
    public void SetWaypoint(Transform t)
    {
        waypoints.Clear();
        waypoints.Add(t);
        hasPath = true;
        timer = baseWaitTime;
        currentTarget = waypoints[0];
    }

    /// <summary>
    /// An empty array still sets hasPath and leaves currentTarget null, so Move finds no closest
    /// waypoint and steers nowhere.
    /// </summary>
    public void SetWaypoints(Transform[] t)
    {
        waypoints.Clear();

        for (int i = 0; i < t.Length; i++)
        {
            waypoints.Add(t[i]);
        }

        hasPath = true;
        timer = baseWaitTime;
        currentTarget = waypoints.Count > 0 ? waypoints[0] : null;
    }

    /// <summary>
    /// Starts at the first child.
    /// </summary>
    public void SetWaypoints(Transform parent)
    {
        SetWaypoints(parent, true);

    }

    /// <summary>
    /// Children become waypoints in sibling order; with no children, hasPath and timer keep their
    /// previous values.
    /// </summary>
    public void SetWaypoints(Transform parent, bool dir)
    {
        waypoints.Clear();

        if (parent.childCount > 0)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                waypoints.Add(parent.GetChild(i));
            }

            hasPath = true;
            timer = baseWaitTime;
        }

        // dir picks the first child or the last child. A parent with no children leaves no target.
        currentTarget = waypoints.Count > 0 ? waypoints[(dir ? 0 : waypoints.Count - 1) ] : null;

    }

    /// <summary>
    /// Leaves currentTarget null so the first Move picks the nearest child.
    /// </summary>
    public void SetWaypoints(Transform parent, float[] f)
    {
        waypoints.Clear();
        deadzones.Clear();
        currentTarget = null;

        if (parent.childCount > 0)
        {
            for (int i = 0; i < parent.childCount; i++)
            {

            
                waypoints.Add(parent.GetChild(i));

                // Child i takes f[i]; children past the end of f keep the current deadzone.
                if (i < f.Length)
                {
                    deadzones.Add(f[i]);
                }
            }

            hasPath = true;
            timer = baseWaitTime;
        }
    }

    /// <summary>
    /// Velocity used in the last Move, including any built-up gravity.
    /// </summary>
    public override Vector3 GetMovementVector()
    {
        return moveDirection;
    }
}
