/*
 * Changes the displayed comic panel by loading a sprite by name from Resources.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComicCanvas : MonoBehaviour
{
	public ComicPanelMover mover;
	public Image ComicPanel;
	public string[] cutsceneNames;
	public Sprite[] sprites;

	/// <summary>
	/// i must be a valid index into cutsceneNames.
	/// </summary>
	public void ChangePanel(int i)
	{
		ComicPanel.sprite = Resources.Load<Sprite>(cutsceneNames[i]);
		print("ComicPanel: " + ComicPanel.sprite.name);
	}
}
