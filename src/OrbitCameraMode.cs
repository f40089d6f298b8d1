/*
 * Orbits a third-person camera around its target, steered by sideways device tilt. Each frame the
 * tilt goes through the camera's curve into a yaw step scaled by the entity's Agility. While the
 * entity cannot move, the angle snaps to the entity's heading instead. The camera is then placed
 * on that bearing, kept in front of walls by a sphere cast, eased in with SmoothDamp and aimed at
 * the target.
 */
using UnityEngine;

[System.Serializable]
public class OrbitCameraMode : BaseCameraMode
{
    public float currentAngle = 0;

    public float angleMax = 135;

    private float accoffset
    {
        get
        {
            return _accoffset;
        }
    }

    private float _accoffset;

    /// <summary>
    /// The negated X reading of the last frame.
    /// </summary>
    private float acceleration;

    private Entity _e;
    public Entity e
    {
        get
        {
            if (_e == null)
            {
                _e = GMRewrite.currentCharacter;
            }

            return _e;
        }
        set
        {
            _e = value;
        }
    }

    /// <summary>
    /// SmoothDamp velocity state kept between frames.
    /// </summary>
    private Vector3 vel;
    public OrbitCameraMode() : this(0)
    {

    }

    public OrbitCameraMode(float angle)
    {
        currentAngle = angle;
    }

    public OrbitCameraMode SetEntity(Entity e)
    {
        this.e = e;
        return this;
    }
    public override void Follow(CameraRewrite cam)
    {
        OriginalMode(cam);
    }

    private void OriginalMode(CameraRewrite cam)
    {
        float turn = 0;

        acceleration = -Input.acceleration.x;

        // The curve gets the tilt's magnitude, and the sign is then inverted. Acceleration 0.3
        // with curve(0.3) = 0.5 gives turn = -0.5.
        turn = cam.tiltModeValueCurve.Evaluate(Mathf.Abs(acceleration)) * -Mathf.Sign(acceleration);

        // Example: turn -0.5, Agility.maxValue 90 and a 0.02 s frame give a step of -0.9 degrees.
        var step = turn * e.Agility.maxValue * Time.deltaTime;

        if (e.canMove)
        {
            // The clamp limits a single frame's change to ±Agility.maxValue degrees.
            currentAngle += Mathf.Clamp(step, -e.Agility.maxValue, e.Agility.maxValue);
        }
        else
        {
            // While movement is locked, the orbit angle follows the entity's facing so steering
            // resumes from there.
            currentAngle = eMath.getWorldAngle(e.transform.forward);
        }


        var rotateVector = eMath.DirectionFromAngle(currentAngle * Mathf.Deg2Rad);

        // The camera sits distanceAway along the orbit direction and distanceUp above it.
        Vector3 resultPosition = rotateVector * cam.distanceAway + Vector3.up * cam.distanceUp;

        var interpose = rotateVector * cam.targetOffset.z + Vector3.up * cam.targetOffset.y;
        resultPosition = cam.target.position + interpose + resultPosition;

        WallHit(cam.target.position + interpose, ref resultPosition, cam.cameraMinDistance, cam.cameraMaxDistance, cam.collisionRadius, cam.collidesWith);
        cam.transform.position = Vector3.SmoothDamp(cam.transform.position, resultPosition, ref vel, timeToSmooth);

        cam.transform.LookAt(cam.target.position + interpose);
    }

    /// <summary>
    /// Puts the camera at the first sphere-cast hit or at maxDistance along the target-to-camera
    /// ray, clamped to [minDistance, maxDistance]. It keeps the desired Y and backs off by the
    /// radius toward the target.
    /// </summary>
    private void WallHit(Vector3 targetPosition, ref Vector3 cameraPosition, float minDistance, float maxDistance, float radius, LayerMask layermask)
    {
        RaycastHit hit;

        Vector3 dir = cameraPosition - targetPosition;
        Ray ray = new Ray(targetPosition, dir);
        float distance = maxDistance + 1;

        if (Physics.SphereCast(ray, radius, out hit, distance, layermask.value))
        {
            distance = hit.distance;
        }

        if (distance > maxDistance)
        {
            distance = maxDistance;
        }

        if (distance < minDistance)
        {
            distance = minDistance;
        }

        Vector3 rayPoint = ray.GetPoint(distance);
        cameraPosition = new Vector3(rayPoint.x, cameraPosition.y, rayPoint.z) - (dir.normalized * radius);
    }
}
