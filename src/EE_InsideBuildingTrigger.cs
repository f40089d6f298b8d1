/*
 * One-time dig spot. Outside a mission it tests each frame whether its collider's bounds overlap
 * the current character's controller, and turns changes in that overlap into enter, stay and exit
 * states. Entering switches the main button to dig and exiting switches it back to jump. A dig
 * while overlapping hides the object and shows the dialogue; when the dialogue ends it adds score,
 * grants an achievement and sets the static triggered flag, which makes instances that start later
 * disable themselves.
 */
using UnityEngine;

public class EE_InsideBuildingTrigger : MonoBehaviour
{
    public ComicLine[] dialogue;

    [SerializeField()]
    [HideInInspector]
    static bool triggered = false;

    public static bool Triggered
    {
        get
        {
            return triggered;
        }

        set
        {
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
            if(_col == null)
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
        if (GMRewrite.currentMission) { return; }
        bool intersected;

        // Axis-aligned bounds are compared every frame instead of relying on trigger callbacks, so
        // this works without a trigger collider setup.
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


        if (enter)
        {
            if (!InputController.instance.DigButton.IsActive())
            {
                InputController.instance.ChangeMainButton(InputController.MainButtonType.DIG);
            }
        }
        else if (stay)
        {
            if ((GMRewrite.currentCharacter as PlayerController).digTick)
            {
                // Deactivating first stops Update, so a dig flag that stays set for several frames
                // opens the dialogue only once.
                gameObject.SetActive(false);

                DialogueComic.instance.DisplayDialogue(dialogue, 0, () =>
                {
                    // increment score by 12500
                    GMRewrite.SetScore(GMRewrite.GetScore() + 12500);
                    SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1");

                    triggered = true;

                });

                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
            }
        }
        else if (exit)
        {
            if (!InputController.instance.JumpButton.IsActive())
            {
                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
            }
        }

        // Stored last so the next frame can tell a fresh overlap from a continuing one.
        wasIntersected = intersected;
    }
}
