/*
 * Sets this object's world position to whatever point SetPosition receives.
 */
using UnityEngine;

public class CC_MatchPoint : MonoBehaviour
{
    public void SetPosition(Vector3 position) {
        transform.position = position;
    }
}
