using UnityEngine;
using UnityEngine.UI;

public class starter_pointTrigger:MonoBehaviour
{
	[SerializeField, HideInInspector]
	private static bool triggered = false;
	public static bool Triggered{
		get{
			return triggered;
		}
		set{
			triggered = value;
		}
	}

	public ComicLine[] dialogue;
	
	
	void Start(){
		// Hides the spot at load once it has been found.
		if(triggered && gameObject.activeSelf){
			gameObject.SetActive(false);
		}
	}
	
	private Collider _col;
	private Collider col{
		get{
			if(_col == null)
				_col = GetComponent<Collider>();
			return _col;
		}
		set{
			_col = value;
		}
	}
	
	// instead of doing Intersect on the menu button as well as the dog (two simulations)
	// save whether it was previously intersected or not, and have the menu button
	// re-enable only when NOT intersecting
	bool enter, stay, exit, wasIntersected;
	void Update(){
		
		// Does nothing while a mission runs.
		if(GMRewrite.currentMission)
			return;
		
		//set booleans
		bool nowIntersects = col.bounds.Intersects(GMRewrite.currentCharacter.ccont.bounds);
		
		//set boolean values
		if (nowIntersects && !wasIntersected)
		{
			enter = true; stay = false; exit = false;
		}
		else if (nowIntersects && wasIntersected)
		{
			enter = false; stay = true; exit = false;
		}
		else if (!nowIntersects && wasIntersected)
		{
			enter = false; stay = false; exit = true;
		}
		else
		{ enter = stay = exit = false;}
		
		if(enter){
			if(!InputController.instance.DigButton.IsActive())
				InputController.instance.ChangeMainButton(InputController.MainButtonType.DIG);
		}else if(stay){
			if(((PlayerController)GMRewrite.currentCharacter).digTick)
			{
				// Deactivating stops Update, so one dig fires only once. triggered becomes true
				// only inside the dialogue callback.
				gameObject.SetActive(false);
				DialogueComic.instance.DisplayDialogue(dialogue, 0, ()=>{
					// Awards 12500 points and grants no achievement.
					GMRewrite.SetScore(GMRewrite.GetScore() + 12500);
					triggered = true;
				});		
				
				InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
			}
		}else if(exit){
			if(!InputController.instance.JumpButton.IsActive())
				InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
		}
		
		// Must stay last, so the next frame compares against this frame's result.
		wasIntersected = nowIntersects;
		
	}
}
