/*
 * Switches the player to the character with CharacterID when the current character's controller
 * bounds start to overlap this collider; the check runs each frame outside missions. The first
 * switch shows the dialogue from dialogueIndex and swaps in its completion callback, while later
 * entries swap at once. swapCharacter clears canChange after a swap, and only an exit sets it
 * again, so a re-entry while it is false does nothing.
 */
using UnityEngine;
using System.Collections;

public class PlayAsRobotTrigger : MonoBehaviour
{
    public int CharacterID;
    public int dialogueIndex = -1;
    public ComicLine[] dialogue;
    /// <summary>
    /// An instance field, not static, so whether the dialogue was shown is tracked separately for
    /// each trigger.
    /// </summary>
    public bool triggered;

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

    bool canChange = true;

    void Update()
    {
        if (GMRewrite.currentMission) { return; }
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
            if(canChange)
            {
                if (!triggered)
                {
                    DialogueComic.instance.DisplayDialogue(dialogue, dialogueIndex, () =>
                    {
                        SwapCharacter();
                    });

                    // Set right away rather than in the callback, so an entry before the dialogue
                    // closes already takes the direct swap path.
                    triggered = true;
                }
                else
                {
                    SwapCharacter();
                }
            }
        }
        else if(stay)
        {

        }
        else if(exit)
        {
            canChange = true;
        }



        wasIntersected = intersected;
    }

    void SwapCharacter()
    {
        StartCoroutine(swapCharacter());
    }

    IEnumerator swapCharacter()
    {
        // The outgoing character's pose is captured so the incoming one can be placed on the same
        // spot afterwards.
        Vector3 pos = GMRewrite.currentCharacter.transform.position;
        Quaternion rot = GMRewrite.currentCharacter.transform.rotation;
        GMRewrite.ChangeCharacter(CharacterID);

        // CharacterID must be a valid index into both arrays, or this throws and the coroutine
        // stops before the pose is restored.
        GMRewrite.unlockedCharacters[CharacterID] = true;
        GMRewrite.purchasedCharacters[CharacterID] = true;

        if (CharacterID == 5)
            SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_ID_PLACEHOLDER_2");
        else if (CharacterID == 7)
            SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_ID_PLACEHOLDER_3");

        // Waits until the end of the frame before reapplying the current control method and
        // restoring position and rotation.
        yield return new WaitForEndOfFrame();
        GMRewrite.ChangeControlMethod(GMRewrite._controlMethod);

        GMRewrite.currentCharacter.transform.position = pos;
        GMRewrite.currentCharacter.transform.rotation = rot;


        canChange = false;
    }
}
