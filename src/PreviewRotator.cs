/*
 * Spins a target transform around its world Y axis when the pointer is dragged across this UI
 * rect. The speed decays each frame, and the rotation can optionally snap to fixed angles. Drag
 * events turn the pointer into rect-local coordinates and set `angle`, a speed in degrees per
 * second. Update applies that speed, lowers it toward zero, and snaps the rotation once it is
 * slow. At the end of each frame Update copies currentPosition into previousPosition, so each drag
 * delta covers one frame. A second press within doubleClickFrames frames flips snap when canChange
 * is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PreviewRotator : MonoBehaviour,
	IPointerDownHandler, IDragHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler
{
	private RectTransform _rt;
	/// <summary>
	/// Casts and caches on first use; the value is null if this object has no RectTransform.
	/// </summary>
	private RectTransform rectTransform { get { if (_rt == null) _rt = transform as RectTransform; return _rt; } set { _rt = value; } }

	public Transform thingToRotate;
	public float sensitivity = 1f;
	public float maxAngle = 360f;
	public float decay = 180f;

	[Header("Snap Settings")]
	public bool canSnap = false;
	public bool snap = false;
	public bool canChange = false;
	public float deltaTimeScale = 4f;
	public float snapDegree = 120f;
	public float snapOffset = 0f;

	private float angle;
	private float previousAngle;
	private Vector2 previousPosition;
	private Vector2 currentPosition;

	[Header("Double Click Settings")]
	public int doubleClickFrames = 25;
	private int doubleClick = 0;

	void Update()
	{
		float signal = Mathf.Sign(angle);

		Vector3 currentRotation = thingToRotate.rotation.eulerAngles;

		// Above 5 in magnitude, the speed drops by decay*deltaTime each frame. With decay 180 and
		// a 0.02 s frame, 100 becomes 96.4. At 5 or below the speed is zeroed and snapping may
		// run.
		if (Mathf.Abs(angle) > 5)
		{
			float a = angle;
			float b = a - (decay*signal);
			angle = Mathf.Lerp(a, b, Time.deltaTime);
		}
		else
		{
			angle = 0;

			if (canSnap && snap)
			{
				float offset = 0 + snapOffset;

				// Rounds Y to the nearest multiple of snapDegree after shifting it by snapOffset.
				// With Y 130, snapDegree 120 and offset 0 the target is 120. Because Lerp uses
				// deltaTimeScale*deltaTime, the rotation eases toward the target over several
				// frames.
				float snappedY = (Mathf.Round((offset + currentRotation.y) / snapDegree)  * snapDegree) - offset;

				currentRotation.y = Mathf.Lerp(currentRotation.y, snappedY, deltaTimeScale * Time.deltaTime);
			}
		}


		float step = angle * Time.deltaTime;

		// Steps of 0.1 degree or less are not applied, and the speed is cleared as well.
		if (Mathf.Abs(step) > 0.1f)
		{
			currentRotation.y += step;
		}
		else
		{
			step = angle = 0;
		}

		thingToRotate.rotation = Quaternion.Euler(currentRotation);

		// Counts down the double-click window once per frame.
		if (doubleClick > 0) doubleClick--;

		previousPosition = currentPosition;
	}

	public void SetAngle0()
	{
		angle = 0;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
			eventData.position, eventData.pressEventCamera, out currentPosition);

		if (doubleClick > 0)
		{
			if (canChange) snap ^= true;
			doubleClick = 0;
		}
		else
		{
			doubleClick = doubleClickFrames;
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
			eventData.position, eventData.pressEventCamera, out currentPosition);
	}

	public void OnDrag(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
			eventData.position, eventData.pressEventCamera, out currentPosition);
		DoAngleCalc();
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
			eventData.position, eventData.pressEventCamera, out currentPosition);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform,
			eventData.position, eventData.pressEventCamera, out currentPosition);
	}

	void DoAngleCalc()
	{
		Vector2 difference = (currentPosition - previousPosition);

		//Get the cross product
		var Z = Vector3.Cross(difference, Vector3.up).z;

		// The cross product of (dx, dy, 0) with up has z equal to dx. A rightward drag therefore
		// gives a negative speed, and the vertical part only adds to the magnitude.
		var dirMatch = Z > 0f ? -1f : 1f;

		//Calculate the difference
		float diff = difference.magnitude / rectTransform.rect.size.x * sensitivity;

		// The drag length is taken as a fraction of the rect width, times sensitivity. For
		// example, 50 units on a 500-wide rect with sensitivity 1 and maxAngle 360 gives 36. The
		// result is clamped to maxAngle before the sign is applied.
		angle = Mathf.Clamp((diff * maxAngle), 0f, maxAngle) * dirMatch;
	}

	void OnDisable()
	{
		// Clears the speed so the object does not resume spinning when the component is enabled
		// again.
		SetAngle0();
	}
}
