/*
 * Moves this object to a world position that other code supplies.
 */
using UnityEngine;

public class ComicCamera : MonoBehaviour 
{
	public void SetPosition(Vector3 v)
	{
		transform.position = v;
	}
}
