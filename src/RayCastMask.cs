using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
{
	private Image _image;
	private Sprite _sprite;

	void Start()
	{
		_image = GetComponent<Image>();
	}

	#region ICanvasRaycastFilter implementation
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		// Read on every call so that sprite swaps take effect immediately.
		_sprite = _image.sprite;

		RectTransform t = (RectTransform)transform;
		Vector2 position;
		RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, sp, eventCamera, out position);
		// Shifts from pivot-relative to bottom-left-relative. With pivot 0.5 and width 100, x =
		// -50 becomes 0.
		Vector2 local = new Vector2(
			          position.x + t.pivot.x * t.rect.width,
			          position.y + t.pivot.y * t.rect.height
		          );


		
		//find local position of the clicked point
		
		//find which pixel in the mask texture corresponds to that point
		Rect r = _sprite.textureRect;
		Rect rt = t.rect;

		int u = 0;
		int v = 0;

		//implement uv texture mapping here. Why doesn't this already exist?
		switch(_image.type)
		{
			case Image.Type.Sliced:
				Vector4 border = _sprite.border;

				//these are backwards from what I thought would work, but this is exactly what Unity does
				if(local.x < border.x) 
				{
					u = Mathf.FloorToInt(r.x + local.x); 
				}
				else if(local.x > rt.width  - border.z) 
				{
					u = Mathf.FloorToInt(r.x + r.width - (rt.width - local.x)); 
				}
				else 
				{
					// Sliced corners map one-to-one in pixels, and only the middle band is scaled
					// between the borders.
					u = Mathf.FloorToInt(r.x + border.x + ((local.x - border.x) / (rt.width - border.x - border.z)) * (r.width  - border.x - border.z)); 
				}
				
				if(local.y < border.y) 
				{ 
					v = Mathf.FloorToInt(r.y + local.y); 
				}
				else if(local.y > rt.height - border.w) 
				{ 
					v = Mathf.FloorToInt(r.y + r.height - (rt.height - local.y)); 
				}
				else 
				{
					v = Mathf.FloorToInt(r.y + border.y + ((local.y - border.y) / (rt.height - border.y - border.w)) * (r.height - border.y - border.w)); 
				}
				break; 
			case Image.Type.Simple: 
			default: 
				// Proportional mapping. With a rect 200 wide, a sprite 100 wide and local.x = 50,
				// u = r.x + 25.
				u = Mathf.FloorToInt(r.x + (r.width * local.x) / rt.width); 
				v = Mathf.FloorToInt(r.y + (r.height * local.y) / rt.height); 
				break; 
		}


		//if the pixel is opaque, return true
		try
		{
			// GetPixel throws when the texture is not readable. The component then removes itself,
			// so the filter stops after the first failure.
			Color color = _sprite.texture.GetPixel(u, v); 
			return color.a > 0; 
		}
		catch (UnityException e)
		{
			Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'" + "\n" + e.Message); 
			Destroy(this);
			return false;
		}
	}
	#endregion
}
