/*
 * Points the player's sniffZone at this transform while the current character is inside the
 * trigger with none of the Sprint, Sniff, Laying, Trick, Jump or Barking animator bools set, and
 * clears it when the character leaves. The busy check runs before the collider check, so entries
 * during those states are ignored. Blocked frames leave any earlier reference in place, and
 * OnTriggerStay sets it once the bools clear.
 */
using UnityEngine;

public class SniffZone : MonoBehaviour
{
    public Mission07Extension mission07Extension;

    public void OnTriggerEnter(Collider col)
    {
        if (GMRewrite.currentCharacter.anim.GetBool("Sprint") ||
            GMRewrite.currentCharacter.anim.GetBool("Sniff")||
            GMRewrite.currentCharacter.anim.GetBool("Laying")||
            GMRewrite.currentCharacter.anim.GetBool("Trick")||
            GMRewrite.currentCharacter.anim.GetBool("Jump")||
            GMRewrite.currentCharacter.anim.GetBool("Barking"))
        {
            return;
        }


        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            (GMRewrite.currentCharacter as PlayerController).sniffZone = transform;
        }
    }

    public void OnTriggerStay(Collider col)
    {
        if (GMRewrite.currentCharacter.anim.GetBool("Sprint") ||
            GMRewrite.currentCharacter.anim.GetBool("Sniff") ||
            GMRewrite.currentCharacter.anim.GetBool("Laying") ||
            GMRewrite.currentCharacter.anim.GetBool("Trick") ||
            GMRewrite.currentCharacter.anim.GetBool("Jump") ||
            GMRewrite.currentCharacter.anim.GetBool("Barking"))
        {
            return;
        }

        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            (GMRewrite.currentCharacter as PlayerController).sniffZone = transform;
        }
    }

    public void OnTriggerExit(Collider col)
    {
        // Exit clears the reference without the busy check, so leaving always drops it.
        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            (GMRewrite.currentCharacter as PlayerController).sniffZone = null;
        }
    }
}
