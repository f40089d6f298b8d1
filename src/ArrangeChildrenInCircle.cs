/*
 * Declares a class whose only member is a private static radius set to 5.
 */
using UnityEngine;

public class ArrangeChildrenInCircle
{
    static float radius = 5f;
}
