/*
 * Returns a pooled object to its ObjectPool once it is both more than 350 units from the current
 * character and outside the camera's view. Deactivating it triggers OnDisable, which puts it back
 * in the pool.
 */
using UnityEngine;
using System.Linq;

public class PoolMember : MonoBehaviour {
    public ObjectPool pool;
    public Test conditions;
    void Start()
    {
        // Combined with += , a delegate with return values returns only the last handler's result,
        // so Update asks each handler in turn.
        conditions += () => OutOfRange(transform, GMRewrite.currentCharacter.transform, 350);
        conditions += () => OutOfFrustum(transform, CameraRewrite.instance.GetComponent<Camera>());
    }

    private bool OutOfRange(Transform t, Transform o, float f)
    {
        return Vector3.Distance(t.position,o.position) > f;
    }

    private bool OutOfFrustum(Transform t, Camera c)
    {
        // A 1-unit box around the object's position is tested, so an object whose centre is just
        // off-screen can still count as visible.
        Bounds b = new Bounds(t.position,Vector3.one);
       
        if (!GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(c), b))
        {
           return true;
        };
    return false;
    }

    void Update()
    {
    // The object is disabled only when every condition is true; All stops at the first false.
    if(conditions.GetInvocationList().All(c => ((Test)c)()))gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Runs on any deactivation, so the object is returned to the pool whenever it is disabled.
        pool.Return(gameObject);
    }
}
