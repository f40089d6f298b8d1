using UnityEngine;

/// <summary>
/// Drives a comic: the canvas that shows its panel, the navigation buttons and the audio queue of
/// the panel shown (audioQueues follows the order of the canvas' cutsceneNames).
/// </summary>
public class ComicManager : MonoBehaviour {
	public ComicCanvas canvas;
	public ComicNavigation nav;
	public ComicAudioQueue[] audioQueues;
	public ComicAudioQueue activeAudioQueue;

	public void ChangePanel(int i)
	{
		canvas.ChangePanel(i);
		if (activeAudioQueue != null) activeAudioQueue.StopAudio();
		activeAudioQueue = audioQueues[i];
	}

	public void StartComic()
	{
		activeAudioQueue.StartAudio();
	}
}
