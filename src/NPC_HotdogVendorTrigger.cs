/*
 * Each frame, checks whether the current character's CharacterController bounds overlap this
 * object's BoxCollider, and compares the result with the previous frame's to get enter, stay and
 * exit edges. On enter it enables the vendor's throwing and switches the main button to CATCH. On
 * exit it disables throwing and switches back to JUMP; each switch is skipped if that button is
 * already active. Nothing runs while a mission is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class NPC_HotdogVendorTrigger : MonoBehaviour {
    public NPC_HotdogVendor vendor;

    BoxCollider _col;
    BoxCollider col {
        get {
            if (_col == null) {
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
	
	// Update is called once per frame
	void Update () {
        if (GMRewrite.currentMission) {
            return;
        }
        bool intersect;
        intersect = col.bounds.Intersects(GMRewrite.currentCharacter.ccont.bounds);
        if (intersect && !wasIntersected) {
            enter = true;
            stay = false;
            exit = false;
	    } else if (intersect && wasIntersected) {
            enter = false;
            stay= true;
            exit = false;
        } else if (!intersect && wasIntersected) {
            enter = false;
            stay = false;
            exit = true;
        } else {
            enter = stay = exit = false;
        }

        // ENTER
	    if (enter) {
            Debug.Log("Enter");
            if (!InputController.instance.CatchButton.IsActive()) {
                vendor.canThrow = true;
                InputController.instance.ChangeMainButton(InputController.MainButtonType.CATCH);
            }
	    }
            // Stay
        else if (stay) {
            Debug.Log("Stay");
	    }
            // Exit
        else if (exit) {
            Debug.Log("Exit");
            if (!InputController.instance.JumpButton.IsActive()) {
                vendor.canThrow = false;
                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
            }
	    }
        // Stored last, so the next frame's comparison sees this frame's overlap.
        wasIntersected = intersect;
	}
}
