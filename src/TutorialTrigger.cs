/*
 * The first time the current character enters, the object deactivates itself and then invokes
 * onTriggerEnter, so it fires once per activation.
 */
using UnityEngine;
using UnityEngine.Events;

public class TutorialTrigger : MonoBehaviour
{
    public UnityEvent onTriggerEnter;
    // Use this for initialization
    void Start()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject == GMRewrite.currentCharacter.gameObject)
        {
            gameObject.SetActive(false);
            onTriggerEnter.Invoke();
        }
    }
}
