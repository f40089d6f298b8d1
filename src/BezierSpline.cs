/*
 * Holds a chain of cubic Bezier curves as one flat array of control points in the object's local
 * space, where every third index is an anchor shared by two neighbouring curves and the points
 * between are handles. Each anchor has one entry in modes, and SetControlPoint,
 * SetControlPointMode and EnforceMode work together so that moving an anchor carries its handles
 * and moving a handle reshapes its opposite handle. With Loop on, the last anchor is kept equal to
 * the first. The evaluation methods map a global t in [0,1] to one curve and a local t, and return
 * world positions.
 */
using System;
using UnityEngine;

public class BezierSpline : MonoBehaviour {

	public bool DrawDirections;

	[SerializeField]
	private Vector3[] points = new Vector3[4];

	public int SegmentResolution = 12;

	/// <summary>
	/// One mode per anchor, so its length stays at CurveCount + 1; AddCurve and RemoveCurve resize
	/// it together with points.
	/// </summary>
	public Bezier.HandleType[] modes = new Bezier.HandleType[2];


	public Vector3 this[int i] {
		get {
			return points[i];
		}

		set {
			points[i] = value;
		}
	}

	[SerializeField]
	bool loop;

	/// <summary>
	/// Turning the loop on copies the first mode to the last slot and calls SetControlPoint(0,
	/// points[0]). Its delta is zero, so the handles stay where they are, the end anchor is snapped
	/// onto the start anchor and the modes are then enforced.
	/// </summary>
	public bool Loop {
		get {
			return loop;
		}
		set {
			loop = value;
			if (value == true) {
				modes[modes.Length - 1] = modes[0];
				SetControlPoint(0, points[0]);
			}
		}
	}

	public int ControlPointCount {
		get {
			return points.Length;
		}
	}

	public Vector3 GetControlPoint(int index) {
		return points[index];
	}

	/// <summary>
	/// Moving an anchor (an index divisible by 3) shifts its neighbouring handles by the same
	/// delta, so the curve shape around it moves rigidly. In a loop, index 0 and the last index are
	/// the same anchor, so each of them also updates the other one and the handles on both sides of
	/// the seam. A handle is just stored and then passed to EnforceMode.
	/// </summary>
	public void SetControlPoint(int index, Vector3 point) {
		if (index % 3 == 0) {
			Vector3 delta = point - points[index];
			if (loop) {
				if (index == 0) {
					points[1] += delta;
					points[points.Length - 2] += delta;
					points[points.Length - 1] = point;
				} else if (index == points.Length - 1) {
					points[0] = point;
					points[1] += delta;
					points[index - 1] += delta;
				} else {
					points[index - 1] += delta;
					points[index + 1] += delta;
				}
			} else {
				if (index > 0) {
					points[index - 1] += delta;
				}
				if (index + 1 < points.Length) {
					points[index + 1] += delta;
				}
			}

		
		}
		points[index] = point;
		EnforceMode(index);
	}
	public Bezier.HandleType GetControlPointMode(int index) {
		// Maps a point to its anchor's mode: indices 0 and 1 give mode 0, and indices 2, 3 and 4
		// give mode 1, so both handles around anchor 3 share one mode.
		return modes[(index + 1) / 3];
	}

	public void SetControlPointMode(int index, Bezier.HandleType mode) {
		int modeIndex = (index + 1) / 3;
		modes[modeIndex] = mode;

		// In a loop the first and last modes describe the same anchor, so the two are set
		// together.
		if (loop) {
			if (modeIndex == 0) {
				modes[modes.Length - 1] = mode;
			} else if (modeIndex == modes.Length - 1) {
				modes[0] = mode;
			}
		}
		EnforceMode(index);
	}

	/// <summary>
	/// Rebuilds the handle opposite the one that was just edited. For a handle before the anchor,
	/// the handle after it is rebuilt, and for an anchor or a later handle, the earlier one is.
	/// Mirror sets the opposite handle to the same length and the reverse direction, so with the
	/// anchor at (3,0,0) and the fixed handle at (2,0,0) the other becomes (4,0,0). Aligned keeps
	/// that handle's current length and only takes the reversed direction.
	/// </summary>
	void EnforceMode(int index) {
		int modeIndex = (index + 1) / 3;
		Bezier.HandleType mode = modes[modeIndex];
		
		// Free anchors are left alone, and so are the two end anchors of an open spline, which
		// have only one handle.
		if (mode == Bezier.HandleType.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1)) {
			return;
		}
		int middleIndex = modeIndex * 3; //We get the index of the middle control Point
		int fixedIndex, enforcedIndex;

		if (index < middleIndex) {
			fixedIndex = middleIndex - 1; //If the control point is before the middle, the fixed is the following
			// Wrapping below zero picks the handle before the last anchor, which in a loop sits
			// next to anchor 0.
			if (fixedIndex < 0) {
				fixedIndex = points.Length - 2;
			}
			enforcedIndex = middleIndex + 1; //And the enforced is the follow up
			if (enforcedIndex >= points.Length) {
				enforcedIndex = 1;
			}
		} else {
			fixedIndex = middleIndex + 1;
			if (fixedIndex >= points.Length) {
				fixedIndex = 1;
			}
			enforcedIndex = middleIndex - 1;
			if (enforcedIndex < 0) {
				enforcedIndex = points.Length - 2;
			}
		}

		Vector3 middle = points[middleIndex];
		Vector3 enforcedTangent = middle - points[fixedIndex];

		if (mode == Bezier.HandleType.Aligned) {
			// A zero-length fixed tangent normalizes to zero, so the enforced handle collapses
			// onto the anchor.
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
		}

		points[enforcedIndex] = middle + enforcedTangent;
	}
	/// <summary>
	/// Appends one curve that continues straight on from the current end, placing three points each
	/// one unit further along the end direction. The new anchor copies the previous mode, and the
	/// old end anchor is then enforced so that its incoming handle matches the new outgoing one.
	/// </summary>
	public void AddCurve() {
		Vector3 direction = GetDirection(1f);
		Vector3 point = points[points.Length - 1];
		Array.Resize(ref points, points.Length + 3);
		point += direction;
		points[points.Length - 3] = point;
		point += direction;
		points[points.Length - 2] = point;
		point += direction;
		points[points.Length - 1] = point;

		Array.Resize(ref modes, modes.Length + 1);
		modes[modes.Length - 1] = modes[modes.Length - 2];

		EnforceMode(points.Length - 4);

		if (loop) {
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			EnforceMode(0); //Enforce points as well
		}
	}

	/// <summary>
	/// Drops the last three points and the last mode. In a loop it then re-closes the spline onto
	/// the start anchor.
	/// </summary>
	public void RemoveCurve() {
		Array.Resize(ref points, points.Length - 3);
		Array.Resize(ref modes, modes.Length - 1);

		if (loop) {
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			EnforceMode(0); //Enforce points as well
		}
	}

	/// <summary>
	/// Unity calls this when the component is added or reset in the editor. It gives one straight
	/// curve along local x, and both modes default to Free.
	/// </summary>
	public void Reset() {
		points = new Vector3[] {
			new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f), new Vector3(4f, 0f, 0f),
		};
		modes = new Bezier.HandleType[2];
	}

	public int CurveCount {
		get {
			// Seven points give (7 - 1) / 3 = 2 curves.
			return (points.Length - 1) / 3;
		}
	}

	/// <summary>
	/// The t is clamped, scaled by the curve count, and split into a curve index and a local t.
	/// With 2 curves, t = 0.6 gives 1.2, so the second curve is used (points 3 to 6) with local t
	/// 0.2. A t of 1 or more takes the last curve at its end, because index CurveCount would run
	/// past the array.
	/// </summary>
	public Vector3 GetPoint(float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		} else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}

		return transform.TransformPoint(GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
	}

	public Vector3 GetVelocity(float t) {
		int i;

		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		} else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		// Transforming the derivative as a point and subtracting the position turns it into a
		// world-space vector with the object's rotation and scale applied.
		return transform.TransformPoint(
			GetDerivitive(
				points[i],
				points[i + 1],
				points[i + 2],
				points[i + 3],
				t
				)
		) - transform.position;
	}

	public Vector3 GetPoint(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {
		Vector3 C = x3 - 3f * x2 + 3f * x1 - x0;
		Vector3 B = 3f * x2 - 6f * x1 + 3f * x0;
		Vector3 A = 3f * x1 - 3f * x0;
		Vector3 D = x0;
		return C * t * t * t + B * t * t + A * t + D;
	}

	public Vector3 GetDerivitive(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {
		Vector3 C = x3 - 3f * x2 + 3f * x1 - x0;
		Vector3 B = 3f * x2 - 6f * x1 + 3f * x0;
		Vector3 A = 3f * x1 - 3f * x0;
		return 3f * C * t * t + 2f * B * t + A;
	}

	/// <summary>
	/// The direction is computed from the stored local points without applying the object's
	/// transform.
	/// </summary>
	public Vector3 GetDirection(float t) {
		int i;
		if (t >= 1f) {
			t = 1f;
			i = points.Length - 4;
		} else {
			t = Mathf.Clamp01(t) * CurveCount;
			i = (int)t;
			t -= i;
			i *= 3;
		}
		return GetDirection(points[i], points[i + 1], points[i + 2], points[i + 3], t);
	}

	public Vector3 GetDirection(Vector3 x0, Vector3 x1, Vector3 x2, Vector3 x3, float t) {
		return GetDerivitive(x0, x1, x2, x3, t).normalized;
	}

	/// <summary>
	/// Samples aSteps + 1 evenly spaced times between the clamped bounds and returns the one whose
	/// world point has the smallest squared distance to aP. On a tie the earlier sample is kept.
	/// </summary>
	private float CPOB(Vector3 aP, float aStart, float aEnd, int aSteps) {
		aStart = Mathf.Clamp01(aStart);
		aEnd = Mathf.Clamp01(aEnd);
		float step = (aEnd - aStart) / aSteps; //Get our distance for how far to get each step

		float val = 0.0f;
		float dist = float.MaxValue;

		for (int i = 0; i <= aSteps; i++) {
			float t = aStart + step * i;
			float d_sq = (GetPoint(t) - aP).sqrMagnitude;

			if (d_sq < dist) {
				dist = d_sq;
				val = t;
			}
		}

		return val;
	}

	/// <summary>
	/// Uses a coarse pass of 101 samples over the whole spline, then eight passes centred on the
	/// best time so far. The window starts at ±0.1 and shrinks ninefold each time, so the second
	/// pass looks within about ±0.011. The bounds are clamped, so a window near 0 or 1 gets cut
	/// short.
	/// </summary>
	public float ClosestTimeOnBezier(Vector3 aP) {
		var t_OfCPOB = CPOB(aP, 0.0f, 1.0f, 100);
		float deltaRange = 0.1f;
		for (int i = 0; i < 8; i++) {
			t_OfCPOB = CPOB(aP, t_OfCPOB - deltaRange, t_OfCPOB + deltaRange, 100);
			deltaRange /= 9.0f;
		}
		return t_OfCPOB;
	}

	public Vector3 ClosestPointOnBezier(Vector3 aP) {
		return GetPoint(ClosestTimeOnBezier(aP));
	}


	/// <summary>
	/// Sums the straight chords between resolution + 1 evenly spaced world points, so it reads a
	/// little short on curved sections.
	/// </summary>
	public float getApproximateLength(int resolution) {
		Vector3 oldPoint = GetPoint(0.0f);
		float arcLength = 0.0f;
		for (int i = 1; i <= resolution; i++) {
			float t = (float)i / (float)resolution;
			Vector3 point = GetPoint(t);
			arcLength += Vector3.Distance(point, oldPoint);
			oldPoint = point;
		}
		return arcLength;
	}
}
