/*
 * Shows the assigned comic dialogue from index 0 and invokes OnFinished only from the completion
 * callback, after the dialogue ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class ExtraDialogue : MonoBehaviour
{
    public ComicLine[] dialogue;

    public UnityEvent OnFinished;

    public void DisplayDialogue()
    {

        DialogueComic.instance.DisplayDialogue(dialogue, 0, () =>
        {

            OnFinished.Invoke();
            
        });
        
    }
}
