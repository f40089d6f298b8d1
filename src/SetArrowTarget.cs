/*
 * When the current character enters this object's trigger, the shared objective arrow is pointed
 * at this object's target; any other collider is ignored.
 */
using UnityEngine;

public class SetArrowTarget : MonoBehaviour {

    public Transform target;
	void OnTriggerEnter(Collider col)
    {
        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            ObjectiveArrow.instance.target = target;
        }
    }

}
