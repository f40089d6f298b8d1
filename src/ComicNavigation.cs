using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The buttons that page through and close a comic.
/// </summary>
public class ComicNavigation : MonoBehaviour {
	public Button[] buttons;

	public void SetAllActive(bool active, bool interactable)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].gameObject.SetActive(active);
			buttons[i].interactable = interactable;
		}
	}
}
