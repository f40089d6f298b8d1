using System;
using System.Collections;
using UnityEngine;

public class Storyboard : MonoBehaviour
{
    public static Storyboard instance;

	/// clockwise starts left facing cam : "0"
    public Texture[] storyboardTextures;
    public Material storyboardMaterial;
	public Transform[] transformContainers;

    public Transform cam;

    private Action storedAction;
    
	void Awake ()
	{
        // The first instance wins; later ones stay but are never the static instance.
        if (instance == null)
		{
            instance = this;
		}
	}
	
	void Start ()
	{}
	
	void Update ()
	{}

    /// <summary>
    /// This method takes the container of cutscene positions you have
    /// and moves the camera through them in turn;
    /// </summary>
    /// <param name="i">int of the container you want</param>
    /// <param name="act">called when the cutscene has finished</param>
    public void DisplayCutscene( int i, Action act)
    {
        storedAction = act;

        CameraRewrite.instance.SetTarget(transformContainers[i]);

        GMRewrite.ChangeControlMethod((int)CMRewrite.LOCKED);
        cam.eulerAngles = new Vector3(0, 270, 0);
        StartCoroutine(MoveCamera(i, 0));
    }

    IEnumerator MoveCamera(int cont, int pos)
	{
        // Past the last child the stored callback runs once and the chain ends.
        if (pos >= transformContainers[cont].childCount || pos < 0)
        {
            try
            {
                // A null action throws here and is logged instead of stopping the game.
                storedAction();
            }
            catch (NullReferenceException e)
            {
                Debug.LogWarning("Action is Null: \n" + e.Message);
            }
        }
        else
		{
			// Set Camera Position to the current position you are at
            cam.position = transformContainers[cont].GetChild(pos).position;

			// Duration of the shpot 
			//(the amount of time spent at the specific position)
			yield return new WaitForSeconds(transformContainers[cont].GetChild(pos).localEulerAngles.y);
			// Each shot starts a new coroutine instead of looping, so StopAllCoroutines is the
			// only way to break the chain.
			StartCoroutine(MoveCamera(cont, pos + 1));
		}
	}
}
