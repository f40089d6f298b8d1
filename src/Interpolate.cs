using UnityEngine;

public static class Interpolate {
	
	/// Calculates a point between points with catmul-rom interpolation
	/// previous - point before current
	/// start - current. Where to start
	/// end - end position
	/// next - point after end
	/// elapsedTime - time elapsed; divided by duration it gives the percentage of distance from start to end
	/// duration - max elapsed time (start time - current time)
	public static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float elapsedTime, float duration)
	{
		// A ratio of 0 returns start and 1 returns end. Outside 0..1 the curve extrapolates. A
		// duration of zero yields infinity or NaN.
		float totalTime = elapsedTime / duration;
		float totalTimeSqrd = totalTime * totalTime;
		float totalTimeCubd = totalTimeSqrd * totalTime;
		
		return previous * (-0.5f * totalTimeCubd + totalTimeSqrd - 0.5f * totalTime) + start *
			(1.5f * totalTimeCubd + -2.5f * totalTimeSqrd + 1.0f) + end * 
				(-1.5f * totalTimeCubd + 2.0f * totalTimeSqrd + 0.5f * totalTime) + next *
					(0.5f * totalTimeCubd - 0.5f * totalTimeSqrd);
	}
	
}
