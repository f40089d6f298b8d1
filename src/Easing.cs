/*
 * Maps t from 0 to d onto a curve from b to b + c, up to float rounding, through the fraction p =
 * t/d. For example, QuadEaseOut with b = 0, c = 10 and t = d/2 gives p = 0.5 and -10·0.5·(-1.5) =
 * 7.5.
 */
using UnityEngine;

/// <summary>
/// Easing equations: the value at time t of duration d that starts at b and changes by c.
/// </summary>
public class Easing {
	public enum Equations {
		Linear,
		QuadEaseIn, QuadEaseOut, QuadEaseInOut,
		CubicEaseIn, CubicEaseOut, CubicEaseInOut,
		SineEaseIn, SineEaseOut, SineEaseInOut
	}

	public float Ease(Equations eq, float t, float b, float c, float d) {
		float p = t / d;
		switch (eq) {
			case Equations.QuadEaseIn: return c * p * p + b;
			case Equations.QuadEaseOut: return -c * p * (p - 2f) + b;
			case Equations.QuadEaseInOut:
				// In-out cases measure t in half durations, so p runs from 0 to 2. Below 1, the
				// first half eases in to b + c/2, and the rest eases out.
				p = t / (d / 2f);
				if (p < 1f) return c / 2f * p * p + b;
				p -= 1f;
				return -c / 2f * (p * (p - 2f) - 1f) + b;
			case Equations.CubicEaseIn: return c * p * p * p + b;
			case Equations.CubicEaseOut: p -= 1f; return c * (p * p * p + 1f) + b;
			case Equations.CubicEaseInOut:
				p = t / (d / 2f);
				if (p < 1f) return c / 2f * p * p * p + b;
				p -= 2f;
				return c / 2f * (p * p * p + 2f) + b;
			case Equations.SineEaseIn: return -c * Mathf.Cos(p * (Mathf.PI / 2f)) + c + b;
			case Equations.SineEaseOut: return c * Mathf.Sin(p * (Mathf.PI / 2f)) + b;
			case Equations.SineEaseInOut: return -c / 2f * (Mathf.Cos(Mathf.PI * p) - 1f) + b;
			// Linear has no case of its own and lands here.
			default: return c * p + b;
		}
	}
}
