/*
 * One-time dig spot that works like a bounds-based trigger. Outside a mission it compares its
 * collider's bounds with the current character's controller each frame to detect enter, stay and
 * exit. Entering shows the dig button and exiting restores jump. A dig while overlapping hides the
 * object and shows the dialogue; when the dialogue ends, 3000 points are added and the static
 * triggered flag is set, so instances that start later deactivate themselves in Start.
 */
using UnityEngine;

public class dogpark_pointTrigger : MonoBehaviour
{
    public ComicLine[] dialogue;

    [SerializeField()]
    [HideInInspector]
    static bool triggered = false;

    public static bool Triggered
    {
        get{
            return triggered;
        }
        set{
            triggered = value;
        }
    }

    void Start()
    {
        if(triggered && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    Collider _col;

    Collider col
    {
        get
        {
            if(_col == null){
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
        if (GMRewrite.currentMission) { return; }
        bool intersected;

        // Overlap of axis-aligned bounds is polled each frame instead of using trigger callbacks.
        intersected = col.bounds.Intersects(GMRewrite.currentCharacter.ccont.bounds);

        if(intersected && !wasIntersected)
        {
            enter = true; stay = false; exit = false;
        }
        else if(intersected && wasIntersected)
        {
            enter = false; stay = true; exit = false;
        }
        else if(!intersected && wasIntersected)
        {
            enter = false; stay = false; exit = true;
        }
        else
        {
            enter = stay = exit = false;
        }


        if(enter)
        {
            if(!InputController.instance.DigButton.IsActive())
            {
                InputController.instance.ChangeMainButton(InputController.MainButtonType.DIG);
            }
        }
        else if(stay)
        {
            if((GMRewrite.currentCharacter as PlayerController).digTick)
            {
                // Deactivating here stops further Update calls, so a dig flag held over several
                // frames can't show the dialogue twice.
                gameObject.SetActive(false);

                DialogueComic.instance.DisplayDialogue(dialogue, 0, () => 
                    {
                        // increment score by 3000
                        GMRewrite.SetScore(GMRewrite.GetScore() + 3000);

                        triggered = true;
                    
                    });

                // The button goes back to jump right away because the object is now inactive and
                // won't see the exit frame.
                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
            }
        }
        else if(exit)
        {
            if(!InputController.instance.JumpButton.IsActive())
            {
                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
            }
        }

        // Saved after the checks so the next frame compares against this frame's overlap.
        wasIntersected = intersected;
    }
}
