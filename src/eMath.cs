/*
 * Angle and wrap helpers for yaw math on the XZ plane.
 */
using UnityEngine;

public static class eMath {
	/// <summary>
	/// For positive b the result lies in [0, b): mod(-1, 5) is (-1 + 5) % 5 = 4.
	/// </summary>
	public static int mod(int a, int b) { return ((a % b) + b) % b; }
	public static float mod(float a, float b) { return ((a % b) + b) % b; }
	public static Vector3 DirectionFromAngle(float rad)
	{
		float x = Mathf.Sin(rad);
		float z = Mathf.Cos(rad);
		return new Vector3(x, 0, z);
	}
	
	public static bool AngleWithinRange(float start, float end, float angle)
	{
		if (Mathf.Abs(end - start) >= 360) return true;
		
		float t = NormalizeAngle(angle);
		float s = NormalizeAngle(start);
		
		// Start 350, end 10, angle 5: s becomes -10, e is 10, and 5 lies between them, so the
		// result is true.
		if (s > t) s = s - 360;
		float e = NormalizeAngle(end);
		if      (e < s) e = e + 360;
		else if (e - s >= 360) e = e - 360;
		
		if (t < s || t > e) return false;
		return true;
	}
	
	private static float NormalizeAngle(float degrees)
	{
		float turns = degrees / 360;
		degrees -= (int)turns * 360;
		if (0 > degrees) degrees += 360;
		
		return degrees;
	}
	
	public static float getWorldAngle(Vector3 direction)
	{
		float angle = Vector3.Angle(Vector3.forward, direction); 
		float sign = Vector3.Cross(Vector3.forward, direction).y > 0 ? 1 : -1;
		
		// Forward gives 180, back gives 0, and +X gives -90.
		angle = Mathf.Abs(180 - angle) * -sign;
		
		return angle;
	}
}
