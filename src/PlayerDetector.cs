/*
 * Keeps detected true while the current character's own game object is inside this trigger and
 * clears it when that object exits; other colliders leave the flag alone.
 */
using UnityEngine;

public class PlayerDetector : MonoBehaviour
{
    public bool detected;

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            detected = true;
        }
    }

    void OnTriggerStay(Collider col)
    {
        if(col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            detected = true;
        }
    }

    void OnTriggerExit(Collider col)
    {
        if(col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            detected = false;
        }
    }
}
