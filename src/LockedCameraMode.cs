/*
 * Switches the camera to perspective and snaps it onto the target's position and rotation, logging
 * the target's name.
 */
using UnityEngine;

[System.Serializable]
public class LockedCameraMode : BaseCameraMode {

	public override void Follow(CameraRewrite cam) { 
		cam.GetComponent<Camera>().orthographic = false;
        Debug.Log("Target: " + cam.target.name);
        cam.transform.position = cam.target.position;
        cam.transform.rotation = cam.target.rotation;
    }

}
