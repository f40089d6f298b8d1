/*
 * Camera mode that copies the target transform's position and rotation onto the camera on each
 * Follow call.
 */
using UnityEngine;

public class IDLECamera : BaseCameraMode
{
    private Transform target;

    public IDLECamera(Transform target)
    {
        this.target = target;
    }

    public void Follow(CameraRewrite cam)
    {
        cam.transform.position = target.position;
        cam.transform.rotation = target.rotation;
    }
}
