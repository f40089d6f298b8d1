/*
 * Camera mode whose Follow just runs the base behaviour.
 */
using UnityEngine;

public class M8CameraFollow : BaseCameraMode {

	public override void Follow(CameraRewrite cam) {
		base.Follow(cam);
	}
}
