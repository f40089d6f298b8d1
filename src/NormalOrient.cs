/*
 * Tilts a chosen transform to match the ground under this object. Every 0.3 seconds it casts four
 * rays straight down from the corners of a width-by-height rectangle and blends the hit normals
 * into a target rotation. Every frame it slerps the transform toward that target. Closer hits
 * count more in the blend.
 */
using UnityEngine;

public class NormalOrient : MonoBehaviour
{

    #region THIS_TOO
    public Transform thingToRotate;
    /// <summary>
    /// Static, so changing it affects every instance; the sample arrays are sized from it when each
    /// instance is created.
    /// </summary>
    public static int NumberOfSamples = 4;
    public LayerMask layerMask;
    private const float Interval = .3f;
    private float timer = 0;

    public float width = 1;
    public float height = 1;

    public float maxDistance = 1;

    public Vector3 offset = Vector3.up;

    Quaternion rotation = Quaternion.identity;

    public float damping = 1;

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= Interval)
        {
            timer = 0;

            // forward is built perpendicular to the blended normal, so LookRotation can use that
            // normal as up.
            var normal = doSomeRaycastingShit().normalized;
            var forward = Vector3.Cross(transform.right, normal);


            rotation = Quaternion.identity;
            if (normal != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(forward, normal);
            }
            else
            {
                // With no usable normal, the target becomes this object's own rotation, not
                // thingToRotate's.
                rotation = transform.rotation;
            }
        }
        // Runs every frame, toward the target set at the last sample, so the turn is smooth
        // between samples.
        thingToRotate.rotation = Quaternion.Slerp(thingToRotate.rotation, rotation, damping * Time.deltaTime);
    }
    #endregion

    #region THIS_THREE
    private float[] distances = new float[NumberOfSamples];

    private Vector3[] normals = new Vector3[NumberOfSamples];
    private float[] weights = new float[NumberOfSamples];

    /// <summary>
    /// With four samples, sampleID is 1 for every ray. The local corners are (-w, 0, h), (w, 0, h),
    /// (-w, 0, -h) and (w, 0, -h) for i = 0 to 3. offset is added in world space after
    /// TransformPoint.
    /// </summary>
    private Vector3 doSomeRaycastingShit()
    {
        var samples = NumberOfSamples;

        var ray = new Ray();
        RaycastHit hit;
        var minMagnitude = maxDistance;
        var maxMagnitude = 0f;

        for (int i = 0; i < samples; i++)
        {
            var positiveX = (i % 2 == 0);
            var positiveZ = (i / 2 % 2 == 0);

            var sampleID = 1 + i / 4;
            var localSample = new Vector3(sampleID * (positiveX ? -width : width), 0, sampleID * (positiveZ ? height : -height));
            ray.origin = offset + transform.TransformPoint(localSample);
            ray.direction = Vector3.down; // Choose Down if you want to have a flat terrain

            if (Physics.Raycast(ray, out hit, maxDistance, layerMask))
            {


                distances[i] = hit.distance;
                normals[i] = hit.normal;
                if (hit.distance < minMagnitude) minMagnitude = hit.distance;
                if (hit.distance > maxMagnitude) maxMagnitude = hit.distance;
            }
            else
            {
                // A miss counts as the maximum distance with an up normal, and it raises
                // maxMagnitude to maxDistance, so it contributes nothing to the blend.
                distances[i] = maxDistance;
                normals[i] = Vector3.up;
                maxMagnitude = maxDistance;

            }
            Debug.DrawRay(ray.origin, ray.direction * distances[i]);
        }

        var sum = Vector3.zero;
        for (int i = 0; i < samples; i++)
        {
            // Each weight maps a distance into 0..1 between the nearest and farthest sample, and
            // each normal is scaled by 1 - weight. Example: hits at 0.2, 0.4 and 0.6 plus one miss
            // with maxDistance 1 give weights 0, 0.25, 0.5 and 1, so the normals contribute 1,
            // 0.75, 0.5 and 0.
            weights[i] = normalize(distances[i], minMagnitude, maxMagnitude);
            sum += normals[i] * (1f - weights[i]);
        }
        return sum / (float)(NumberOfSamples);
    }

    private float normalize(float x, float min, float max)
    {
        return (x - min) / (max - min);
    }

    /// <summary>
    /// hit.collider must be a MeshCollider, since the cast throws otherwise. The vertex normals of
    /// the hit triangle are blended by the hit's barycentric coordinates, then turned into world
    /// space.
    /// </summary>
    private Vector3 GetMeshColliderNormal(RaycastHit hit)
    {

        MeshCollider collider = (MeshCollider)hit.collider;
        Mesh mesh = collider.sharedMesh;
        Vector3[] normals = mesh.normals;
        int[] triangles = mesh.triangles;

        // Extract local space normals of the triangle we hit
        Vector3 n0 = normals[triangles[hit.triangleIndex * 3 + 0]];
        Vector3 n1 = normals[triangles[hit.triangleIndex * 3 + 1]];
        Vector3 n2 = normals[triangles[hit.triangleIndex * 3 + 2]];

        // interpolate using the barycentric coordinate of the hitpoint
        Vector3 baryCenter = hit.barycentricCoordinate;

        // Use barycentric coordinate to interpolate normal
        Vector3 interpolatedNormal = n0 * baryCenter.x + n1 * baryCenter.y + n2 * baryCenter.z;
        // normalize the interpolated normal
        interpolatedNormal.Normalize();

        // Transform local space normals to world space
        Transform hitTransform = hit.transform;
        interpolatedNormal = hitTransform.TransformDirection(interpolatedNormal);
        return interpolatedNormal;
    }
    #endregion


}
