/*
 * Each physics step, takes this object's world position to viewport space and back to world, adds
 * offset, and hands the point to matchPoint; the gizmo marks that point.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI_ViewToWorld : MonoBehaviour
{
    public Camera camera;
    public CC_MatchPoint matchPoint;
    public Vector3 offset;
    Vector3 worldPos = Vector3.zero;

    void FixedUpdate ()
    {
        Vector3 viewPos = camera.WorldToViewportPoint(transform.position);
        worldPos = camera.ViewportToWorldPoint(viewPos);

        worldPos += offset;

        matchPoint.SetPosition(worldPos);
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(worldPos, 3f);
    }
    static float refAspect = 1.7786459f;
}
