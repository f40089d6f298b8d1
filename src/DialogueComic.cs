/*
 * Defines ComicLine and a DialogueComic component that shows comic-style conversations over the
 * paused game, with two modes. In the sequential mode, DisplayDialogue stores the lines, cue and
 * callback, and Back, Next and Skip drive DialogueAdvance. DialogueAdvance redraws the current
 * line, or closes when the cue passes the end or a forward step meets a newStart line. The
 * optional fragment cue and count reveal the first few map fragment objects once the conversation
 * reaches that cue. Closing hides them again and resets the fragment state. In the choice mode,
 * DisplayDialogueFirstSecondThird shows one line with the three-button panel. First, Second, Third
 * or Cancel then writes feedbackInt and closes through EndDialogueFirstSecondThird. Both modes
 * pause scaled time while open and restore timeScale to 1 before invoking the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ComicLine
{
    public string line;
    public bool speakerOnLeft;
    public bool speakerOnTop;
    public character speaker;
    public bool critical;
    public bool newStart;

    /// <summary>
    /// NONE has value 0, so headshots[0] belongs to it and the named characters start at index 1.
    /// The headshots array must follow this exact order, and reordering changes serialized data
    /// that stores these values as numbers.
    /// </summary>
    public enum character
    {
        NONE,

        // Protagonists
        PUMP,       // Driver
        BENTLEY,    // Passenger Front
        MARLEY,     // Passenger Back Left
        GUS,        // Passenger Back Right

        // Other characters
        CHLOE,
        FRANK,
        JADA,
        RICKY, // Chief's Son Ricky
        VINO,      // Night Owl

        //Gang Man
        GUARD,
        // Generic Characters
        MAN_1,
        MAN_2,
        MAN_3,
        MAN_4,

        WOMAN_1,
        WOMAN_2,
        WOMAN_3,
        WOMAN_4,

        BOY_1,
        BOY_2,
        BOY_3,
        BOY_4,

        // NEW CHARACTERS FOR ROUND 3 
        BENNY,
        BRUCE,
        MAY,
        LUCKY,
        LEILA,
        CHIEF, // Back of head
        ROBOT
    };
}

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor as well, so instance can be assigned outside
/// play mode.
/// </summary>
[ExecuteInEditMode]
public class DialogueComic : MonoBehaviour
{
    public static DialogueComic instance;

    public Sprite[] headshots;
    public GameObject[] mapFragments;
    public GameObject playContainer;
    public GameObject textRight;
    public GameObject textUpperRight;
    public GameObject textLeft;
    public GameObject headLeft;
    public GameObject headUpperRight;
    public GameObject headRight;
    public GameObject buttonContainer;
    public GameObject buttonContainer123;

    System.Action storedAction;
    ComicLine[] storedDialogue;
    int storedCue;

    /// <summary>
    /// Written by the choice buttons just before the choice dialogue closes, so the stored callback
    /// can read the pick: 2, 1, 0, or -1 for cancel.
    /// </summary>
    public int feedbackInt = -1;
    /// <summary>
    /// The pair -1 and 0 means no fragments: every cue is at least -1, and the reveal loop then
    /// runs zero times.
    /// </summary>
    int storedFragmentCue = -1, storedFragmentQuantity;

    float tapThreshhold = 200f;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Opens a conversation that hides the play UI. It leaves any fragment cue and count from an
    /// earlier five-argument call in place until a conversation closes.
    /// </summary>
    public void DisplayDialogue(ComicLine[] dialogue, int cue, System.Action act)
    {
        DisplayDialogue(dialogue, cue, true, act);
    }

    /// <summary>
    /// Example: fragCue 3 with fragQuant 2 turns on mapFragments[0] and [1] once the shown cue
    /// reaches 3. They stay on until the conversation closes, and fragQuant must not exceed the
    /// array length.
    /// </summary>
    public void DisplayDialogue(ComicLine[] dialogue, int cue, int fragCue, int fragQuant, System.Action act)
    {
        storedFragmentCue = fragCue;
        storedFragmentQuantity = fragQuant;

        DisplayDialogue(dialogue, cue, true, act);
    }

    public void DisplayDialogue(ComicLine[] dialogue, int cue, bool hidePlayContainer, System.Action act)
    {
        // Only -1 means nothing to show: act runs immediately, and no state is stored or paused.
        if (cue == -1)
        {
            act.Invoke();
            return;
        }

        storedDialogue = dialogue;
        storedCue = cue;
        storedAction = act;

        Time.timeScale = 0;

        // When false, the play UI stays visible under the dialogue; closing still activates it
        // either way.
        if (hidePlayContainer)
        {
            playContainer.SetActive(false);
        }

        if (cue >= storedFragmentCue)
        {
            for (int i = 0; i < storedFragmentQuantity; i++)
            {
                mapFragments[i].SetActive(true);
            }
        }

        // Here a left speaker uses the left head and the left text box, and a right speaker uses
        // the right pair.
        if (dialogue[cue].speakerOnLeft)
        {
            headLeft.GetComponent<Image>().sprite = headshots[(int)dialogue[cue].speaker];
            textLeft.GetComponent<Text>().text = dialogue[cue].line;
            headLeft.SetActive(true);
            textLeft.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            headRight.GetComponent<Image>().sprite = headshots[(int)dialogue[cue].speaker];
            textRight.GetComponent<Text>().text = dialogue[cue].line;
            headRight.SetActive(true);
            textRight.transform.parent.gameObject.SetActive(true);
        }

        // The Back, Next and Skip buttons live in this container; it is hidden again when the
        // conversation closes.
        buttonContainer.SetActive(true);
    }

    void DialogueAdvance(bool forward, ComicLine[] dialogue, int cue)
    {
        // Returns without doing anything when no conversation has been stored yet.
        if (dialogue == null)
        {
            return;
        }

        // Any NullReferenceException while drawing or closing is logged instead of propagating,
        // for example from a null line or an unassigned UI object. This includes one thrown inside
        // a non-null stored action, which the inner filtered catch lets through.
        try
        {
            // Same close rule as the plain dialogue: past the last line, or a forward step onto a
            // newStart line. Back passes false and redraws instead.
            if (cue == dialogue.Length ||
            (dialogue[cue].newStart && forward))
            {
                headLeft.SetActive(false);
                textRight.transform.parent.gameObject.SetActive(false);
                headRight.SetActive(false);
                textLeft.transform.parent.gameObject.SetActive(false);
                buttonContainer.SetActive(false);
                playContainer.SetActive(true);
                foreach (GameObject m in mapFragments)
                {
                    m.SetActive(false);
                }
                // Resetting the fragment state here stops the next conversation from revealing
                // fragments unless it passes its own count.
                storedFragmentCue = -1;
                storedFragmentQuantity = 0;

                Time.timeScale = 1;
                try
                {
                    storedAction();
                }
                catch (System.NullReferenceException e) when (storedAction == null)
                {
                    Debug.LogWarning("Action is Null: \n" + e.Message);
                }

            }
            else
            {
                // The reveal is repeated on every step, so fragments appear as soon as navigation
                // reaches the fragment cue.
                if (cue >= storedFragmentCue)
                {
                    for (int i = 0; i < storedFragmentQuantity; i++)
                    {
                        mapFragments[i].SetActive(true);
                    }
                }

                if (dialogue[cue].speakerOnLeft)
                {
                    headRight.SetActive(false);
                    textRight.transform.parent.gameObject.SetActive(false);
                    headLeft.GetComponent<Image>().sprite = headshots[(int)dialogue[cue].speaker];
                    textLeft.GetComponent<Text>().text = dialogue[cue].line;
                    headLeft.SetActive(true);
                    textLeft.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    headLeft.SetActive(false);
                    textLeft.transform.parent.gameObject.SetActive(false);
                    headRight.GetComponent<Image>().sprite = headshots[(int)dialogue[cue].speaker];
                    textRight.GetComponent<Text>().text = dialogue[cue].line;
                    headRight.SetActive(true);
                    textRight.transform.parent.gameObject.SetActive(true);
                }
            }
        }
        catch (System.NullReferenceException e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Sets up the choice mode. It always draws the speaker on the left with the three-choice
    /// buttons instead of the navigation buttons. It does not check for cue -1, and nothing
    /// advances it; only a choice button ends it.
    /// </summary>
    public void DisplayDialogueFirstSecondThird(ComicLine[] dialogue, int cue, System.Action act)
    {
        storedDialogue = dialogue;
        storedCue = cue;
        storedAction = act;

        Time.timeScale = 0;

        playContainer.SetActive(false);

        headLeft.GetComponent<Image>().sprite = headshots[(int)dialogue[cue].speaker];
        textLeft.GetComponent<Text>().text = dialogue[cue].line;
        headLeft.SetActive(true);
        textLeft.transform.parent.gameObject.SetActive(true);

        buttonContainer123.SetActive(true);
    }

    /// <summary>
    /// Hides the choice UI, restores the play UI and time, then runs the callback. Callers set
    /// feedbackInt before calling this, so the callback sees the choice.
    /// </summary>
    void EndDialogueFirstSecondThird()
    {
        print("ending");
        headLeft.SetActive(false);
        textLeft.transform.parent.gameObject.SetActive(false);
        buttonContainer123.SetActive(false);
        playContainer.SetActive(true);

        Time.timeScale = 1;
        try
        {
            storedAction();
        }
        catch (System.NullReferenceException e) when (storedAction == null)
        {
            Debug.LogWarning("Action is Null: \n" + e.Message);
        }
    }

    /// <summary>
    /// Never steps back past the first line or out of a newStart line; in those cases the current
    /// line is redrawn.
    /// </summary>
    public void Back()
    {
        if (storedCue > 0 && storedDialogue[storedCue].newStart == false)
        {
            storedCue--;
        }

        DialogueAdvance(false, storedDialogue, storedCue);
    }
    /// <summary>
    /// Once storedCue has gone past the length, further presses only increase it and draw nothing.
    /// </summary>
    public void Next()
    {
        storedCue++;
        if (storedCue <= storedDialogue.Length)
        {
            DialogueAdvance(true, storedDialogue, storedCue);
        }
    }
    /// <summary>
    /// Same search as the plain dialogue. It acts as one Next near the end or before a newStart
    /// line. Otherwise it moves forward until a critical line, or the line before a new segment,
    /// and shows that.
    /// </summary>
    public void Skip()
    {
        if (storedCue + 2 == storedDialogue.Length ||
            storedCue + 1 == storedDialogue.Length ||
            (storedCue < storedDialogue.Length && storedDialogue[storedCue + 1].newStart))
        {
            Next();
            return;
        }

        storedCue++;
        if (storedDialogue[storedCue].critical ||
            storedDialogue[storedCue + 1].newStart)
        {
            DialogueAdvance(true, storedDialogue, storedCue);
        }
        else
        {
            Skip();
        }
    }


    /// <summary>
    /// The first choice maps to 2 and the third to 0, so a larger feedbackInt means an earlier
    /// button.
    /// </summary>
    public void First()
    {
        feedbackInt = 2;
        EndDialogueFirstSecondThird();
    }
    public void Second()
    {
        feedbackInt = 1;
        EndDialogueFirstSecondThird();
    }
    public void Third()
    {
        feedbackInt = 0;
        EndDialogueFirstSecondThird();
    }
    public void Cancel()
    {
        feedbackInt = -1;
        EndDialogueFirstSecondThird();
    }
}
