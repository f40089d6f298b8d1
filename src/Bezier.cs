using UnityEngine;

/// <summary>
/// A single cubic Bezier. The four points are stored as offsets from this object's position, and
/// the indexer gets and sets them in world space.
/// </summary>
public class Bezier : MonoBehaviour {

	public enum HandleType {
		Free, Aligned, Mirror
	}

	public HandleType handleType;

	[SerializeField]
	private Vector3[] points = new Vector3[4];

	public int SegmentResolution = 12;

	public Vector3 this[int i] {
		get {
			return transform.position + points[i];
		}
		set {
			points[i] = value - transform.position;
		}
	}

	public Vector3 START {
		get {
			return this[0];
		}
		set {
			this[0] = value;
		}
	}
	public Vector3 IN {
		get {
			return this[1];
		}
		set {
			this[1] = value;
		}
	}
	public Vector3 OUT {
		get {
			return this[2];
		}
		set {
			this[2] = value;
		}
	}
	public Vector3 END {
		get {
			return this[3];
		}
		set {
			this[3] = value;
		}
	}

	public Vector3 GetPosition(float t) {
		return GetPosition(START, IN, OUT, END, t);
	}

	public Vector3 GetDerivitive(float t) {
		return GetDerivitive(START, IN, OUT, END, t);
	}
	public Vector3 GetDirection(float t) {
		return GetDerivitive(t).normalized;
	}

	public Vector3 GetPosition(Transform x0, Transform x1, Transform x2, Transform x3, float t) {
		return GetPosition(x0.position, x1.position, x2.position, x3.position, t);
	}

	/// <summary>
	/// Polynomial form of the cubic. At t = 0 it gives x0, and at t = 1 the terms C + B + A + D sum
	/// to x3.
	/// </summary>
	public Vector3 GetPosition(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {
		Vector3 C = x3 - 3f * x2 + 3f * x1 - x0;
		Vector3 B = 3f * x2 - 6f * x1 + 3f * x0;
		Vector3 A = 3f * x1 - 3f * x0;
		Vector3 D = x0;
		return C * t * t * t + B * t * t + A * t + D;
	}

	/// <summary>
	/// Derivative of the polynomial above. At t = 0 it equals 3 * (x1 - x0), so it points from
	/// START toward IN.
	/// </summary>
	public Vector3 GetDerivitive(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {		
		Vector3 C = x3 - 3f * x2 + 3f * x1 - x0;
		Vector3 B = 3f * x2 - 6f * x1 + 3f * x0;
		Vector3 A = 3f * x1 - 3f * x0;
		return 3f * C * t * t + 2f * B * t + A;
	}

	public Vector3 GetDirection(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {
		return GetDerivitive(x0, x1, x2, x3, t).normalized;
	}

	//Paramaterize by arclength
	//s(t) = ?[a,t] |f'(u)| du
	public float GetArcLength(int resolution) {
		// Builds arcLengths as a side effect: resolution + 1 running chord-length totals, starting
		// at 0. GetArcLengthParamaterizedTime reads this table.
		arcLengths = new float[resolution + 1];
		arcLengths[0] = 0.0f;
		Vector3 oldPoint = GetPosition(0.0f);
		float arcLength = 0.0f;
		for (int i = 1; i <= resolution; i++) {
			Vector3 point = GetPosition((float)i / (float)resolution);
			arcLength += Vector3.Distance(oldPoint, point);
			arcLengths[i] = arcLength;
			oldPoint = point;
		}
		return arcLength;
	}

	private float[] arcLengths;

	public float GetArcLengthParamaterizedTime(float u) {
		// The table is only built on first use, with 100 samples. Later calls reuse it even if the
		// points have since moved.
		if (arcLengths == null || arcLengths.Length <= 0) {
			GetArcLength(100);
		}
		/*
		u	?? t : s(t) = u * s(1)
		t	= s^-1(u * s(1))
		*/
		/*
		What we're doing here is essentially a binary search,
		which is an algorithm that essentially optimally checks a sorted list to find a value.
		*/

		float[] sList = arcLengths;

		// u * s(1)
		float targetLength = u * sList[sList.Length - 1];
		int min = 0;
		int max = sList.Length;
		// Indices
		int idx = 0;
		while (min < max) {
			// Technically a min + floor(max - min / 2)
			idx = min + ((max - min) / 2);
			// If the value at idx is <, loop's with min = idx + 1
			if (sList[idx] < targetLength) {
				min = idx + 1;
			} else {
				// close in max
				max = idx;
			}
		}
		/*
		Essentially, if our value converges on end up being under our paramterized value,
		decrement it by 1, so we get the start point of interpolation
		*/
		if (sList[idx] > targetLength) {
			idx--;
		}
		// Interpolates linearly between neighbouring table entries, then divides by the last
		// index. With 101 entries, index 50 plus half a step gives 50.5 / 100, about 0.5.
		float x0 = sList[idx];
		if (x0 == targetLength) {
			return (float)idx / (float)(sList.Length - 1);
		}
		return (idx + (targetLength - x0) / (arcLengths[idx + 1] - x0)) / (float)(arcLengths.Length - 1);
	}

	public bool fixedLength;
	public bool DrawDirections;

	void OnDrawGizmos() {
		if (fixedLength) {
			DrawFixedLength();
		} else {
			DrawFixedSegments();
		}
	}

	void DrawFixedSegments() {
		var oldPoint = GetPosition(START, IN, OUT, END, 0f);

		// Equal steps in t, for example 1/12 per segment at the default resolution. These do not
		// give equal lengths on screen.
		for (var i = 1; i <= SegmentResolution; ++i) {
			var t = i / (float)SegmentResolution;
			var point = GetPosition(START, IN, OUT, END, t);
			Gizmos.color = i%2 == 0? Color.white:Color.black;
			Gizmos.DrawLine(oldPoint, point);

			if (DrawDirections) {
				Gizmos.color = Color.green;
				Gizmos.DrawLine(oldPoint, oldPoint + GetDirection(t));
			}
			oldPoint = point;
		}

		Gizmos.color = Color.gray;
		Gizmos.DrawLine(START, IN);
		Gizmos.DrawLine(OUT, END);
	}

	/// <summary>
	/// Steps through equal fractions of arc length, so the drawn segments come out roughly equal in
	/// length.
	/// </summary>
	void DrawFixedLength() {
		GetArcLength(100);
		var time = GetArcLengthParamaterizedTime(0f);
		var oldPoint = GetPosition(time);
		for (var i = 1; i <= SegmentResolution; ++i) {

			var t = i / (float)SegmentResolution;
			time = GetArcLengthParamaterizedTime(t);
			var point = GetPosition(time);
			Gizmos.color = i%2 == 0? Color.white:Color.black;
			Gizmos.DrawLine(oldPoint, point);

			if (DrawDirections) {
				Gizmos.color = Color.green;
				Gizmos.DrawLine(oldPoint, oldPoint + GetDirection(time));
			}
			oldPoint = point;
		}

		Gizmos.color = Color.gray;
		Gizmos.DrawLine(START, IN);
		Gizmos.DrawLine(OUT, END);
	}
}
