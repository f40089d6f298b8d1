/*
 * Drives a third-person camera that trails above and behind its target. Follow computes the
 * desired spot, uses a sphere cast in WallHit to pull it in front of any wall, and eases the
 * camera there with SmoothDamp. It then aims the camera at the offset target point.
 */
using UnityEngine;

[System.Serializable]
public class FollowCameraMode : BaseCameraMode
{
    private Vector3 cameraVelocity;

    public FollowCameraMode()
    {

    }

    public override void Follow(CameraRewrite cam)
    {

        Vector3 resultPosition = cam.target.position;
        resultPosition += Vector3.up * cam.distanceUp - cam.target.forward * cam.distanceAway;

        // Height uses world up, but the depth offset is taken backwards along the target's forward
        // axis.
        Vector3 interpose = Vector3.up * cam.targetOffset.y - cam.target.forward * cam.targetOffset.z;
        resultPosition += interpose;

        WallHit(cam.target.position + interpose, ref resultPosition, cam.cameraMinDistance, cam.cameraMaxDistance, cam.collisionRadius, cam.collidesWith);

        // cameraVelocity keeps the SmoothDamp state between frames.
        cam.transform.position = Vector3.SmoothDamp(cam.transform.position, resultPosition, ref cameraVelocity, timeToSmooth);

        cam.transform.LookAt(cam.target.position + interpose);
    }

    /// <summary>
    /// Places the camera along the target-to-camera ray at the first hit distance, or at
    /// maxDistance if nothing is hit within maxDistance+1. The distance is then clamped to
    /// [minDistance, maxDistance]. With min 1, max 5 and a hit at 3, XZ comes from 3 units along
    /// the ray, Y keeps the desired height, and the result is then pulled back by the radius along
    /// the ray direction.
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
        cameraPosition = new Vector3(rayPoint.x, cameraPosition.y, rayPoint.z) - dir.normalized * radius;
    }
}
