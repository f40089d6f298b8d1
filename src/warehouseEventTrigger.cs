/*
 * Polls overlap between this collider's bounds and the current character's controller each frame.
 * It fires onEnter on the first overlapping frame, onStay on each later one and onExit on the
 * first frame after the overlap ends. It runs only while a mission is set, and frames outside a
 * mission skip the update, wasIntersected included. A change in overlap across such a gap is
 * therefore reported on the next mission frame.
 */
using UnityEngine;

public class WarehouseEventTrigger : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent onEnter;
    public UnityEngine.Events.UnityEvent onStay;
    public UnityEngine.Events.UnityEvent onExit;


    Collider _col;

    Collider col
    {
        get
        {
            if (_col == null)
            {
                _col = GetComponent<Collider>();
            }

            return _col;
        }

        set
        {
            _col = value;
        }
    }

    bool enter;
    bool stay;
    bool exit;

    bool wasIntersected;

    void Update()
    {
        if (!GMRewrite.currentMission) { return; }
        bool intersected;

        intersected = col.bounds.Intersects(GMRewrite.currentCharacter.ccont.bounds);

        if (intersected && !wasIntersected)
        {
            enter = true; stay = false; exit = false;
        }
        else if (intersected && wasIntersected)
        {
            enter = false; stay = true; exit = false;
        }
        else if (!intersected && wasIntersected)
        {
            enter = false; stay = false; exit = true;
        }
        else
        {
            enter = stay = exit = false;
        }

        if(enter)
        {
            onEnter.Invoke();
        }
        else if(stay)
        {
            onStay.Invoke();
        }
        else if(exit)
        {
            onExit.Invoke();
        }

        wasIntersected = intersected;
    }
}
