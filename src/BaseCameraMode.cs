/*
 * Base camera behaviour holding smoothing times; Follow does nothing unless overridden.
 */
using UnityEngine;

public class BaseCameraMode : ICameraMode {
	
	public float baseTimeToSmooth = 0.13f;
	
	public float timeToSmooth = 0.13f;
	
	public virtual void Follow(CameraRewrite cam)
	{
		
	}
}
