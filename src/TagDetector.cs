/*
 * Sets detected while any collider whose object carries the compareTo tag is in the trigger, and
 * clears it when any such object exits, even if others with the tag remain inside.
 */
using UnityEngine;

public class TagDetector : MonoBehaviour
{
    public bool detected;

    public string compareTo;

    void Update()
    {

    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.CompareTag(compareTo))
        {
            detected = true;
        }
    }

    void OnTriggerStay(Collider col)
    {
        if (col.gameObject.CompareTag(compareTo))
        {
            detected = true;
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.gameObject.CompareTag(compareTo))
        {
            detected = false;
        }
    }
}
