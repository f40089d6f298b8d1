using UnityEngine;

/// <summary> Simply sets the depth mode of the camera image, for use with a shader </summary>
public class EnableCameraDepth : MonoBehaviour
{
    private Camera _cam;
    public Camera cam
    {
        get
        {
            if( !_cam )
            {
                _cam = GetComponent<Camera>();
            }
            return _cam;
        }
    }

    public DepthTextureMode mode = DepthTextureMode.DepthNormals;

	// Use this for initialization
	void Start ()
    {
        // Set once at start; later changes to mode do not take effect.
        cam.depthTextureMode = mode;
	}
}
