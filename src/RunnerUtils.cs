using System.Collections;
using UnityEngine;

public static class RunnerUtils
{
    /// <summary>
    /// Moves at speed units per second; start equal to end divides by zero.
    /// </summary>
    public static IEnumerator move(Transform t, float speed, Vector3 start, Vector3 end, System.Action act)
    {
        float progress = 0;
        while (progress < 1)
        {
            progress += Time.deltaTime * speed / (end - start).magnitude;
            t.position = Vector3.Lerp(start, end, progress);
            yield return null;
        }
        t.position = end;
        act();
        yield return null;
    }

    public static float AngleFromVector2(Vector2 direction)
    {
        float angle = Vector2.Angle(Vector2.right, direction);
        // Cross product z gives the sign: counter-clockwise from right is positive, so the result
        // lies in -180 to 180.
        float sign = (Vector3.Cross(Vector2.right, direction).z > 0) ? 1 : -1;
        return angle * sign;
    }

    /// <summary>
    /// Measured from up, clockwise: 0 gives (0, 1), 90 gives (1, 0); this differs from
    /// AngleFromVector2.
    /// </summary>
    public static Vector2 Vector2FromAngle(float deg)
    {
        float x = Mathf.Sin(deg * Mathf.Deg2Rad);
        float y = Mathf.Cos(deg * Mathf.Deg2Rad);
        return new Vector2(x, y);
    }

    /// <summary>
    /// Determine whether or not an angle is within a range
    /// </summary>
    /// <param name="start">Start range</param>
    /// <param name="end">End range</param>
    /// <param name="angle">test angle</param>
    public static bool AngleWithinRange(float start, float end, float angle)
    {
        // A span of a full turn or more covers every angle.
        if (Mathf.Abs(end - start) >= 360f)
        {
            return true;
        }

        // Equivalent angles between 0 and 360
        float angleTest = NormalizeAngle(angle);
        float angleStart = NormalizeAngle(start);

        // Start must be lower than the angle test
        if (angleStart > angleTest)
            angleStart -= 360f;

        // Equivalent angles between angleStart and angleStart + 360
        float angleEnd = NormalizeAngle(end);
        if (angleEnd < angleStart)
            angleEnd += 360f;
        else if (angleEnd - angleStart >= 360f)
            angleEnd -= 360f;

        // Check whether the test angle is between the start and end angles
        if (angleTest < angleStart || angleTest > angleEnd)
            return false;

        return true;
    }

    /// <summary>
    /// Normalize an angle between 0 and 360
    /// </summary>
    /// <param name="degrees">Angle to normalize</param>
    /// <returns>Normalized angle</returns>
    private static float NormalizeAngle(float degrees)
    {
        float turns;
        turns = degrees / 360f;
        // Truncation keeps the sign: -370 becomes -10, then 350 below.
        degrees -= (int)turns * 360;
        if (0f > degrees)
        {
            degrees += 360f;
        }

        return degrees;
    }
}
