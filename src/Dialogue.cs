/*
 * Defines the Line record for one spoken line and a Dialogue component that shows a conversation
 * one line at a time. DisplayDialogue stores the line array, the current cue and a callback,
 * pauses scaled time and hides the play UI. Back, Next and Skip then move storedCue and hand it to
 * DialogueAdvance. DialogueAdvance either redraws the current line or closes the conversation.
 * Closing happens when the cue runs past the end, or when moving forward reaches a line flagged
 * newStart. On close it restores the play UI, sets timeScale back to 1 and runs the stored
 * callback. The buttons read the stored fields, so DisplayDialogue must run before any of them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so Unity can store arrays of lines in component fields. A non-empty inflection is
/// shown in brackets after the speaker. newStart marks the first line of a later segment. critical
/// makes Skip stop on a line.
/// </summary>
[System.Serializable]
public class Line
{
    public string line;
    public bool speakerOnLeft;
    public character speaker;
    public string inflection;
    public bool critical;
    public bool newStart;

    /// <summary>
    /// Each member's numeric value indexes headshotsLeft and textColor, so both arrays must follow
    /// this order and be at least this long. Unity stores serialized enums as numbers, so inserting
    /// or reordering members changes which character existing data points to.
    /// </summary>
    public enum character
    {
        PUMP,       // Driver
        BENTLEY,    // Passenger Front
        MARLEY,     // Passenger Back Left
        GUS,        // Passenger Back Right

        CHLOE,      // Characters
        BENNY,
        BRUCE,
        MAY,
        LUCKY,
        LEILA,
        FRANK,
        CHIEF,
        NANCY,
        TRAY,
        JIMMY,
        REL,
        JADA,
        VINO,
        ROSCOE,
        BOSKO,
        THROCKMORTON,

        MAN,       // Generics
        WOMAN,
        BOY,
        GANGSTER
    };
}

public class Dialogue : MonoBehaviour
{
    public static Dialogue instance;

    public Sprite[] headshotsLeft;
    public Sprite[] headshotsRight;
    public Color[] textColor;

    public GameObject playContainer;
    public GameObject textRight, textLeft;
    public GameObject headLeft, headRight;

    /// <summary>
    /// State shared between DisplayDialogue and the Back, Next and Skip buttons, which all read it
    /// rather than taking arguments.
    /// </summary>
    System.Action storedAction;
    Line[] storedDialogue;
    int storedCue;

    string composedLine;

    float tapThreshhold = 200f;

    void Awake()
    {
        // The first Dialogue to wake becomes the shared instance; any later one keeps running but
        // is not reachable through instance.
        if( instance == null)
        {
            instance = this;
        }
    }

    public void DisplayDialogue(Line[] dialogue, int cue, System.Action act)
    {
        // A cue below zero, past the end, or pointing at a null entry shows nothing and runs act
        // at once, without pausing time or storing anything.
        if (cue <= -1)
        {
            act.Invoke();
            return;
        }
        if (cue >= dialogue.Length)
        {
            act.Invoke();
            return;
        }
        if (dialogue[cue] == null)
        {
            act.Invoke();
            return;
        }

        storedDialogue = dialogue;
        storedCue = cue;
        storedAction = act;

        // Freezes scaled time and physics while lines are on screen; DialogueAdvance sets
        // timeScale back to 1, not to any earlier value, when the conversation closes.
        Time.timeScale = 0;

        playContainer.SetActive(false);

        // Speaker PUMP, inflection "angry", line "Hi" gives "PUMP (angry): \nHi"; with an empty
        // inflection it gives "PUMP: \nHi".
        composedLine = dialogue[cue].speaker.ToString() + ( dialogue[cue].inflection != string.Empty ? " (" + dialogue[cue].inflection + "): \n" : ": \n") + dialogue[cue].line;

        // A speaker on the left gets the left head paired with the right text box, and the reverse
        // for the right. Both the sprite and the text colour are picked by the speaker's enum
        // value.
        if (dialogue[cue].speakerOnLeft)
        {
            headLeft.GetComponent<Image>().sprite = headshotsLeft[(int)dialogue[cue].speaker];
            textRight.GetComponent<Text>().color = (textColor[(int)dialogue[cue].speaker]);
            textRight.GetComponent<Text>().text = composedLine;
            headLeft.SetActive(true);
            textRight.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            headRight.GetComponent<Image>().sprite = headshotsLeft[(int)dialogue[cue].speaker];
            textLeft.GetComponent<Text>().color = (textColor[(int)dialogue[cue].speaker]);
            textLeft.GetComponent<Text>().text = composedLine;
            headRight.SetActive(true);
            textLeft.transform.parent.gameObject.SetActive(true);
        }
    }

    void DialogueAdvance(bool forward, Line[] dialogue, int cue)
    {
        // Closes when Next steps one past the last line, or when moving forward lands on a
        // newStart line. That newStart line is not shown here; a later DisplayDialogue call with
        // its cue starts the next segment there. Back passes forward as false, so it redraws a
        // newStart line instead of closing.
        if (cue == dialogue.Length ||
            (dialogue[cue].newStart && forward))
        {
            headLeft.SetActive(false);
            textRight.transform.parent.gameObject.SetActive(false);
            headRight.SetActive(false);
            textLeft.transform.parent.gameObject.SetActive(false);
            playContainer.SetActive(true);

            Time.timeScale = 1;
            // The filter only catches the exception when no action was stored, logging a warning;
            // an exception thrown inside a non-null action still propagates.
            try 
            { 
                storedAction(); 
            }
            catch (System.NullReferenceException e) when (storedAction == null)
            { 
                Debug.LogWarning("Action is Null: \n" + e.Message); 
            }

            return;
        }
        else
        {
            composedLine = dialogue[cue].speaker.ToString() + (dialogue[cue].inflection != string.Empty ? " (" + dialogue[cue].inflection + "): \n" : ": \n") + dialogue[cue].line;

            // Unlike DisplayDialogue, this path first hides the opposite side, so only one speaker
            // is visible when the side changes between lines.
            if (dialogue[cue].speakerOnLeft)
            {
                headRight.SetActive(false);
                textLeft.transform.parent.gameObject.SetActive(false);
                headLeft.GetComponent<Image>().sprite = headshotsLeft[(int)dialogue[cue].speaker];
                textRight.GetComponent<Text>().color = (textColor[(int)dialogue[cue].speaker]);
                textRight.GetComponent<Text>().text = composedLine;
                headLeft.SetActive(true);
                textRight.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                headLeft.SetActive(false);
                textRight.transform.parent.gameObject.SetActive(false);
                headRight.GetComponent<Image>().sprite = headshotsLeft[(int)dialogue[cue].speaker];
                textLeft.GetComponent<Text>().color = (textColor[(int)dialogue[cue].speaker]);
                textLeft.GetComponent<Text>().text = composedLine;
                headRight.SetActive(true);
                textLeft.transform.parent.gameObject.SetActive(true);
            }
        }
    }


    public void Back()
    {
        // Back never moves off the first line or off a newStart line, so it cannot step back into
        // an earlier segment; it just redraws the current line.
        if( storedCue > 0 && storedDialogue[storedCue].newStart == false)
        {
            storedCue--;
        }

        DialogueAdvance(false, storedDialogue, storedCue);
    }
    public void Next()
    {
        // On the last line this makes storedCue equal the array length, which DialogueAdvance
        // treats as the end of the conversation.
        storedCue++;
        DialogueAdvance(true, storedDialogue, storedCue);
    }
    public void Skip()
    {
        if( storedCue + 2 == storedDialogue.Length ||
            storedCue + 1 == storedDialogue.Length ||
            ( storedCue < storedDialogue.Length && storedDialogue[storedCue + 1].newStart) )
        {
            Next();
            return;
        }

        storedCue++;
        // Stops on a critical line, or on the last line before a new segment, so that line is
        // shown; any other line is passed over by recursing.
        if ( storedDialogue[storedCue].critical || 
            storedDialogue[storedCue + 1].newStart )
        {
            DialogueAdvance(true, storedDialogue, storedCue);
        }
        else
        {
            Skip();
        }
    }
}
