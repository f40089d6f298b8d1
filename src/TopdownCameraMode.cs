/*
 * Places the camera on the target with zero rotation, raises it distanceUp, then aims it down at
 * the target.
 */
using UnityEngine;

[System.Serializable]
public class TopdownCameraMode : BaseCameraMode {

	public override void Follow(CameraRewrite cam) { 
        
        cam.transform.position = cam.target.transform.position;
        cam.transform.eulerAngles = Vector3.zero;

        cam.transform.Translate(Vector3.up * cam.distanceUp);

        cam.transform.LookAt(cam.target.transform.position);
		
	}

}
