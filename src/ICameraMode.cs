/// <summary>
/// Contract for a camera mode, which is handed the camera in Follow.
/// </summary>
public interface ICameraMode
{
	void Follow( CameraRewrite cam );
}
