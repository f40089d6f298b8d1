/*
 * Orbits the camera around a target while the left mouse button is held, and keeps geometry on
 * collideWith layers from coming between them. Each LateUpdate moves the camera back a little and
 * applies mouse rotation. It then places the camera on the ray from the target through the camera,
 * at a distance the sphere cast limits. Debug circles mark the desired spot (red) and the final
 * spot (green).
 */
using UnityEngine;
/// <summary>
/// CC Orbit
/// Camera is rotated around the target while the left mouse button is held
/// </summary>
public class CC_Orbit : MonoBehaviour {
    public Transform target;
	public LayerMask collideWith;
	
    public float cameraDistance = 10f;
    public float cameraSpeed = 1f;
	
	public float collisionRadius = 1f;

    void LateUpdate()
    {
		// Dolly back
		transform.Translate(-Vector3.forward * cameraSpeed * Time.deltaTime);
		
		if(Input.GetMouseButton(0))
		{
			float xSpeed = Input.GetAxis("Mouse X") * cameraSpeed;
			float ySpeed = Input.GetAxis("Mouse Y") * cameraSpeed;
			 
	        transform.RotateAround (target.position, Vector3.up, xSpeed * Time.deltaTime);
	        transform.RotateAround (target.position, transform.right, -ySpeed * Time.deltaTime);
		}
		
		// The cast runs one unit past cameraDistance so it also catches geometry just behind the
		// desired spot; a hit puts the camera one unit short of it.
		float finalCameraDistance = cameraDistance + 1f;
		Ray camRay = new Ray(target.position, transform.position - target.position);
		DrawWireSphere(target.position + (transform.position-target.position).normalized * cameraDistance,collisionRadius,Color.red);
		
		RaycastHit hit;
		if(Physics.SphereCast (camRay, collisionRadius, out hit, finalCameraDistance,(int)collideWith)) {
			finalCameraDistance = hit.distance - 1f;
		}
		
		// Clamps to 0..cameraDistance: with cameraDistance 10 and a hit at 0.5, 0.5 - 1 = -0.5
		// becomes 0, so the camera sits on the target.
		if(finalCameraDistance > cameraDistance) {
			finalCameraDistance = cameraDistance;
		}
		
		if(finalCameraDistance < 0f) {
			finalCameraDistance = 0f;
		}
		Vector3 newTargetPosition = camRay.GetPoint(finalCameraDistance);
		DrawWireSphere(newTargetPosition,collisionRadius,Color.green);
		
		transform.position = newTargetPosition;
    }

	/// <summary>
	/// Draws three 32-segment circles, in the XZ, YZ and XY planes, with Debug.DrawLine, which
	/// lasts one frame by default.
	/// </summary>
	private void DrawWireSphere(Vector3 position, float radius, Color color)
	{
		float theta = 0f;
		float x = Mathf.Sin(theta);
		float y = Mathf.Cos(theta);
		float step = 360f/32f;

		Vector3 vecA = Vector3.zero;
		Vector3 vecB = Vector3.zero;

		// Each circle ends at 360 degrees, which is effectively the angle-0 point, so the next
		// circle starts there too.
		for(int j=0; j<3; j++)
		{
			vecA = Vector3.zero;
						
			switch (j)
			{
				case 0: vecA = new Vector3(x, 0.0f, y); break;
				case 1: vecA = new Vector3(0.0f, x, y); break; 
				case 2: vecA = new Vector3(x, y, 0.0f); break;
				default: break;
			}
			
			for (int i = 1; i <= 32; ++i)
			{
				x = Mathf.Sin(step * i * Mathf.Deg2Rad);
				y = Mathf.Cos(step * i * Mathf.Deg2Rad);
				
				vecB = Vector3.zero;
				
				switch (j)
				{
					case 0: vecB = new Vector3(x, 0.0f, y); break;
					case 1: vecB = new Vector3(0.0f, x, y); break; 
					case 2: vecB = new Vector3(x, y, 0.0f); break;
					default: break;
				}
				
				Debug.DrawLine(position + vecA*radius, position + vecB*radius, color);
				vecA = vecB;
			}
		}
	}
}
