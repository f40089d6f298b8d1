/*
 * Sets the object's Animator Sweeping bool once at start; nothing runs per frame.
 */
using UnityEngine;

public class autoPilot : MonoBehaviour
{
	void Start ()
	{
		gameObject.GetComponent<Animator>().SetBool("Sweeping", true);
	}
	
	void Update () {
		
	}
}
