using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LLA : MonoBehaviour {
    public Slider progress;

	// Update is called once per frame
	void Update () {
        // checks if trigger player needs to load in async lvl
        if (Input.GetKeyDown(KeyCode.Space))
        {
            LoadLevel();
        }
    }

    void LoadLevel()
    {
        StartCoroutine(loadasync());
    }

    /// <summary>
    /// Loads the next level additively and shows its progress.
    /// </summary>
    IEnumerator loadasync()
    {
        // Loads build index 1 additively, so the current scene stays; each Space press starts
        // another load.
        AsyncOperation async = Application.LoadLevelAdditiveAsync(1);

        while (!async.isDone)
        {
            progress.value = async.progress;
            yield return null;
        }

        // After isDone one last write shows the final progress value.
        progress.value = async.progress;
    }
}
