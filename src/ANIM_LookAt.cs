/*
 * While tracking with a target set, each frame turns this object to face the target plus an offset
 * rotated into the target's axes.
 */
using UnityEngine;

public class ANIM_LookAt : MonoBehaviour
{
	public Transform target;
	public bool tracking;
	public Vector3 offset = Vector3.zero;

	void Update () {
		if(tracking && target)
		{
			Vector3 localTarget = target.transform.position + target.transform.TransformDirection(offset);
			transform.LookAt(localTarget);
		}
		
	}
}
