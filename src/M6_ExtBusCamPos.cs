/*
 * Only holds Inspector-set references to a camera point and a spline.
 */
using UnityEngine;

public class M6_ExtBusCamPos : MonoBehaviour {
    public Transform cameraPoint;

    public BezierSpline busSpline;
}
