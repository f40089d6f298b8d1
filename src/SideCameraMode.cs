/*
 * Turns on orthographic projection, copies the target's pose, shifts distanceAway along the
 * camera's right axis (reversed unless target yaw is exactly 0), then faces the target.
 */
using UnityEngine;

[System.Serializable]
public class SideCameraMode : BaseCameraMode {

    public void Follow(CameraRewrite cam)
    {
        cam.GetComponent<Camera>().orthographic = true;
        

        cam.transform.position = cam.target.transform.position;
        cam.transform.rotation = cam.target.transform.rotation;

        cam.transform.Translate(Vector3.right * cam.distanceAway * (cam.target.transform.eulerAngles.y == 0 ? 1 : -1));

        cam.transform.LookAt(cam.target.transform.position);

    }
}
