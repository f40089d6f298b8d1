/*
 * Makes an entity wander around an anchor transform. A random point is drawn on the horizontal
 * plane between deadzone and radius from the anchor, and the entity turns and walks to it. It then
 * waits baseWaitTime plus a random extra and draws another point. Unlike the patrol movement it
 * always slows near the point and on turns, and a stuck entity gets a fresh point instead of
 * stopping. SetWaypoint sets the anchor and turns movement on; CreateRandomWaypoint redraws timer
 * on every call, so each point gets its own wait.
 */
using UnityEngine;
using UnityEngine.Events;

public class AI_WanderMovement : MovementBase 
{
    /// <summary>
    /// Anchor the random points are placed around; while it is null, Move steers nowhere.
    /// </summary>
    public Transform waypoint;
    public bool hasPoint = false;
    public float runDistanceThreshold = 500;
    public float slowDownThreshold = 15;
    public float deadzone = 1.5f;
    public float baseWaitTime = 5;
    /// <summary>
    /// Upper bound of the random extra wait added to baseWaitTime.
    /// </summary>
    public float additionalRandomWaitTime = 5;
    /// <summary>
    /// Farthest distance of a random point from the anchor.
    /// </summary>
    public float radius = 10;
    public float stuckMargin = 1;
    public float stuckTimeOut = 2.5f;


    public UnityEvent actionOnPoint = new UnityEvent();

    private bool performedAction = false;
    private float timer;
    private float stuckTimer;
    private Vector3 oldPosition;
    private Vector3 moveDirection = Vector3.zero;

    /// <summary>
    /// Current destination in world space.
    /// </summary>
    private Vector3 randomTarget = Vector3.zero;

    public AI_WanderMovement() : base() { }

    public override void Move(Entity e)
    {
        float newSpeed = 0;

        if (hasPoint)
        {

            // Find new waypoint if not already assigned
            if (waypoint == null)
            {
                newSpeed = 0;
                // With no anchor this keeps randomTarget and only redraws timer.
                randomTarget = CreateRandomWaypoint(waypoint, radius);
            }


            if (e.canMove && !performedAction && stuckTimeOut >= 0)
            {
                Vector3 step = e.transform.position - oldPosition;
                if(step.magnitude < stuckMargin * Time.deltaTime)
                {
                    stuckTimer += Time.deltaTime;
                    if (stuckTimer > stuckTimeOut)
                    {
                      
                        // Gives up on the current point and draws a new one; the wait from that
                        // draw is then replaced by baseWaitTime.
                        randomTarget = CreateRandomWaypoint(waypoint, radius);
                        timer = baseWaitTime;
                        stuckTimer = 0;
                    }
                      
                }
                else
                {
                    stuckTimer = 0;
                }
                oldPosition = e.transform.position;
            }

            if (waypoint)
            {
                DrawRing(30, waypoint.position, radius);
                DrawRing(30, randomTarget, deadzone);
                DrawRing(30, randomTarget, slowDownThreshold);

                // Flattened so only horizontal distance counts toward arrival and heading.
                Vector3 displacedTarget = (randomTarget - e.transform.position);
                displacedTarget.y = 0;
                // Once close to the waypoint, wait and continue to new target
                if (displacedTarget.magnitude <= deadzone)
                {
                    newSpeed = 0;

                    // The action fires once per point, on the first frame inside deadzone.
                    if (!performedAction)
                    {
                        
                        if (actionOnPoint != null)
                            actionOnPoint.Invoke();

                        performedAction = true;
                    }

                    // The countdown runs only while the entity is inside deadzone.
                    timer -= Time.deltaTime;

                    if (timer <= 0)
                    {
                        // The new draw also resets timer for the next point.
                        randomTarget = CreateRandomWaypoint(waypoint, radius);

                        performedAction = false;
                        stuckTimer = 0;
                    }
                }
                else
                {
                    // Get direction to destination
                    float angleToTarget = Vector3.Angle(Vector3.forward, displacedTarget);

                    float rad = angleToTarget * Mathf.Deg2Rad;

                    int xDirection = (Vector3.Cross(Vector3.forward, displacedTarget).y) > 0 ? 1 : -1;
                    // DirectionFromAngle maps the signed yaw back to a flat heading around world
                    // forward.
                    Vector3 newDirection = DirectionFromAngle(rad * xDirection);

                    Vector3 forwardDir = e.transform.forward;

                    Quaternion rot = Quaternion.RotateTowards(
                                                             Quaternion.LookRotation(forwardDir, e.transform.up),
                                                             Quaternion.LookRotation(newDirection, e.transform.up),
                                                             e.Agility.maxValue * Time.deltaTime);


                    // Unclamped turn ratio: with agility 90, a 45 degree gap gives 0.5 and a 180
                    // degree gap gives 2.
                    float dir = Vector3.Angle(forwardDir, newDirection) / e.Agility.maxValue;

                    e.direction = dir;


                    // Sets speed based on running or walking
                    newSpeed = e.Speed.maxValue / 2;

                    // Sets speed further based on how close we are to target
                    float speedClose = Mathf.Clamp(displacedTarget.magnitude / slowDownThreshold , 0, 1);

                    // WanderMovement always slow down close

                    newSpeed *= speedClose;
                    

                    if (displacedTarget.magnitude > runDistanceThreshold)
                    {
                        newSpeed = e.Speed.maxValue;
                    }


                    // When we turn around, slow down the entity
                    float slowerSpeed = Mathf.Lerp(newSpeed, newSpeed * 0.5f, Mathf.Abs(dir));


                    // WanderMovement always slow down turn
                    {
                        // Mathf.Lerp clamps its fraction to 0..1, so a ratio of 0.5 leaves 75
                        // percent of the speed and any ratio of 1 or more halves it.
                        newSpeed = slowerSpeed;
                    }

                    if (newSpeed > 0.05f && e.canMove)
                        e.transform.rotation = rot;

                }
            }
        }
        else
        {
            // Stop moving if we don't have a path!
            newSpeed = 0;

            moveDirection = Vector3.zero;
        }





        // Assign speed:
        if (e.canMove)
        {
            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, newSpeed, 0.5f);
        }
        else
        {
            // Unlike the patrol movement, a blocked entity eases down halfway each frame instead
            // of stopping at once.
            e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, 0, 0.5f);
        }



        // Grounded frames rebuild velocity from forward and speed; airborne frames add gravity to
        // the kept velocity.
        if(e.ccont.isGrounded)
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
    private void DrawRing(int segments, Vector3 target, float radius)
    {
    }

    /// <summary>
    /// rad 0 gives world forward (0, 0, 1), and positive angles turn toward +x, so pi/2 gives (1,
    /// 0, 0).
    /// </summary>
    private Vector3 DirectionFromAngle(float rad)
    {
        float x = Mathf.Sin(rad);
        float z = Mathf.Cos(rad);

        return new Vector3(x, 0, z);
    }

    /// <summary>
    /// Direction is uniform over the full circle and distance is drawn between deadzone and radius.
    /// With deadzone 1.5 and radius 10 the point lands 1.5 to 10 units from the anchor.
    /// </summary>
    public Vector3 CreateRandomWaypoint(Transform waypoint, float radius)
    {
        Vector3 direction = DirectionFromAngle(Random.value * 360 * Mathf.Deg2Rad);
        float distance = Random.Range(deadzone, radius);


        timer = baseWaitTime + Random.Range(0, additionalRandomWaitTime);
        // Without an anchor (unassigned or destroyed) the current target is kept.
        if (waypoint == null) return randomTarget;
        return waypoint.position +( direction * distance);
    }

    public void SetWaypoint(Transform t)
    {
        waypoint = t;
        hasPoint = true;
        randomTarget = CreateRandomWaypoint(waypoint, radius);
        // Draws timer a second time; this value replaces the one CreateRandomWaypoint has just
        // set.
        timer = baseWaitTime + Random.Range(0, additionalRandomWaitTime);
    }

    public override Vector3 GetMovementVector()
    {
        return moveDirection;
    }
}
