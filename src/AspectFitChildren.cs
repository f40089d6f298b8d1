using UnityEngine;

//Description: Scripts that modifies child objects' transform component based on their parent camera's aspect ratio/

public class AspectFitChildren : MonoBehaviour {

	public Camera parentCam;
	
	public Vector2 ReferenceResolution = new Vector2(1366, 768);
	private float referenceAspect = 1f;
	public float aspectRatio = 1f;

	public float rotateby = 120f;
	
	private Vector3 positionOffset;
	public bool rotate;
	
	// Use this for initialization
	void Awake () {
		// The default 1366x768 gives about 1.78.
		referenceAspect = ReferenceResolution.x / ReferenceResolution.y;
		// Integer division truncates here, but Update overwrites the value every frame from the
		// camera.
		aspectRatio = Screen.width / Screen.height;
		positionOffset = transform.position - parentCam.transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		aspectRatio = parentCam.aspect;

		// Wider screens push children further sideways and pull them closer in depth. At twice the
		// reference aspect, x doubles and z halves.
		transform.position = parentCam.transform.position + new Vector3 (positionOffset.x * (aspectRatio / referenceAspect), positionOffset.y, positionOffset.z / (aspectRatio / referenceAspect));
		if (rotate)
		{
			transform.rotation = Quaternion.AngleAxis (rotateby * (aspectRatio / referenceAspect), Vector3.up);
		}
	}
}
