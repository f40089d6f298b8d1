/*
 * Switches the main button to dig while the current character is inside this trigger and back to
 * jump when it leaves; other colliders are ignored.
 */
using UnityEngine;

public class TutorialDigPoint : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.DIG);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        }
    }
}
