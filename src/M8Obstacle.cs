/*
 * Base obstacle: Activate does nothing by default, and Reset stops every coroutine this component
 * runs.
 */
using UnityEngine;

public class M8Obstacle : MonoBehaviour {

	public virtual void Activate(){
	}

	public virtual void Reset(){
		StopAllCoroutines();
	}
}
