/*
 * Trigger on a briefcase. While the current character is inside it, the dig button is enabled. If
 * that character stays inside while the briefcase mesh is visible and the bomb buttons are hidden,
 * the view switches. The switch hides the character's meshes and the mission control tray, shows
 * the bomb buttons, and points and zooms the camera at the briefcase.
 */
using UnityEngine;

public class briefcase : MonoBehaviour {
	private int currentMethod = -1;
	public bool viewSwitched = false;
    public bool processing = false;
	public bool disarmed = false;
	private GameObject previousCamTarget;
	public Mission05Extension mission;
    public MissionContext context;
	public GameObject bombButtonContainer;

	// Use this for initialization
	void Start () {
	}
	void Update () {
	}
	void Setup(){
	}
	void OnTriggerEnter(){
	}
	void OnTriggerStay(Collider col){
		if(col.gameObject == GMRewrite.currentCharacter.gameObject){
			InputController.instance.DigButton.interactable = true;
		}
		// Switch over onto bomb, for the current character only
		if (col.gameObject == GMRewrite.currentCharacter.gameObject && !bombButtonContainer.activeSelf &&  gameObject.GetComponent<MeshRenderer>().enabled) {	
			SkinnedMeshRenderer[] renderers = GMRewrite.currentCharacter.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach ( SkinnedMeshRenderer renderer in renderers ) {
				renderer.enabled = false;
			}

			mission.controlTray.SetActive(false);
			bombButtonContainer.SetActive(true);
			currentMethod = GMRewrite._controlMethod;
			CameraRewrite.instance.SetTarget(transform);
			CameraRewrite.instance.GetComponent<Camera>().orthographicSize = 0.25f;
			
			// Turning the collider off stops further trigger calls, so the view switch runs once.
			gameObject.GetComponent<Collider>().enabled = false;
		}
	}

	void OnTriggerExit(Collider col){
		if(col.gameObject == GMRewrite.currentCharacter.gameObject){
			InputController.instance.DigButton.interactable = false;
		}

	}
}
