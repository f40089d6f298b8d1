/*
 * While the current character stays in this trigger with health above zero, it loses one health
 * point and the burning indicator is shown. Another point can only be taken after burnTimer
 * seconds, so with the default one second, standing in the fire costs about one point per second.
 * OnDisable resets the flag and hides the indicator, so a coroutine cut short by deactivation
 * can't leave them set.
 */
using UnityEngine;
using System.Collections;

public class fireDamage : MonoBehaviour
{
    bool burning;
    float burnTimer = 1f;

    void OnTriggerStay(Collider col)
    {
        if (col.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            if (GMRewrite.currentCharacter.Health.currentValue > 0)
            {
                // burning blocks overlapping coroutines, since OnTriggerStay fires on every
                // physics step.
                if (!burning)
                {
                   Burn();
                }
            }
        }
    }

    void OnDisable()
    {
        burning = false;
        if (InputController.instance)
        {
            if (InputController.instance.Burning)
            {
                InputController.instance.Burning.SetActive(false);
            }
        }
    }

    void Burn()
    {
        StartCoroutine(burn());
    }

    IEnumerator burn()
    {
        burning = true;
        InputController.instance.Burning.SetActive(true);
        GMRewrite.currentCharacter.Health.currentValue -= 1;
        
        yield return new WaitForSeconds(burnTimer);
        InputController.instance.Burning.SetActive(false);
        burning = false;
    }
}
