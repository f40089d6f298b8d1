using UnityEngine;

public class NPC_ReparentTrigger : MonoBehaviour
{
	public Entity vehicle;
	BoxCollider _col;
	BoxCollider col
	{
		get {
			if (_col == null)
			{
				_col = GetComponent<BoxCollider>();
			}
			return _col;
		}
		set {
			_col = value;
		}
	}
	bool enter;
	bool stay;
	bool exit;
	bool wasIntersected;

	Vector3 oldPosition;
	Quaternion oldRotation;
	void Awake()
	{
		var rb = GetComponentInParent<Rigidbody>();
		if (!rb)
		{
			gameObject.AddComponent<Rigidbody>().isKinematic = true;
			gameObject.layer = LayerMask.NameToLayer("Stop Triggers");
		}
	}
	void Update()
	{
		#region type of trigger determination
		// Manual bounds test rather than trigger callbacks, so the enter/stay/exit state is
		// rebuilt each frame from the previous frame's result.
		bool intersect = col.bounds.Intersects(
			GMRewrite.currentCharacter.ccont.bounds
			);
		if (intersect && !wasIntersected)
		{
			// entered
			enter = true;
			stay = false;
			exit = false;
		}
		else if (intersect && wasIntersected)
		{
			// stay
			enter = false;
			stay = true;
			exit = false;
		}
		else if (!intersect && wasIntersected)
		{
			// exit
			enter = false;
			stay = false;
			exit = true;
		}
		else //(!intersect && !wasIntersected)
		{
			enter = stay = exit = false;
		}
		#endregion

		var pos = transform.position;
		var rot = transform.rotation;
		if (stay)
		{
			// Carry the player by this frame's delta: the rotation change is applied to the
			// player, and the player's offset from the pivot is turned by it, then moved with the
			// pivot's position delta.
			var d = pos - oldPosition;
			var r = Quaternion.Inverse(oldRotation) * rot;
			GMRewrite.currentCharacter.transform.rotation *= r;
			GMRewrite.currentCharacter.transform.position = oldPosition + d + r * (GMRewrite.currentCharacter.transform.position - oldPosition);
		}
		
		// Stored every frame even when not intersecting, so the first stay frame moves the player
		// only by one frame's delta.
		oldPosition = pos;
		oldRotation = rot;
		wasIntersected = intersect;
	}
}
