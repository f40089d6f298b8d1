/*
 * Sets the object's Animator Sitting bool once at start; Update does nothing.
 */
using UnityEngine;

public class autoPilotB : MonoBehaviour
{
	void Start()
	{
		gameObject.GetComponent<Animator>().SetBool("Sitting", true);
	}

	void Update()
	{

	}
}
