/*
 * Development keyboard shortcuts checked every frame: damage, heal, time of day, sprint, jump and
 * catch, a forward jump of 10 units, pause, falling over and game speed. Alt combinations in OnGUI
 * switch the character or the control method.
 */
using UnityEngine;

public class DEBUG_SwitchCharacters : MonoBehaviour {

	
	static KeyCode[] nums = {KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8};
	static KeyCode[] alphs = {KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R, KeyCode.T};
	
	void Update() {
		
		if(Input.GetKeyDown(KeyCode.F)) {
			GMRewrite.currentCharacter.Health.currentValue -= 1;
		}
		if(Input.GetKeyDown(KeyCode.LeftBracket))
			DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByID(0));
		if(Input.GetKeyDown(KeyCode.RightBracket))
			DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByID(1));
		if(Input.GetKeyDown(KeyCode.T))
			InputController.instance.Sprint();
		if(Input.GetKeyDown(KeyCode.B))
			GMRewrite.currentCharacter.transform.position += GMRewrite.currentCharacter.transform.forward * 10f;
		if(Input.GetKeyDown(KeyCode.Escape))
			InputController.instance.TogglePause();
		// Holding these keys changes the time scale by 0.1 per frame within 0 to 4; the 0 key puts
		// it back to normal speed.
		if(Input.GetKey(KeyCode.Equals))
			Time.timeScale = Mathf.Clamp(Time.timeScale + 0.1f, 0f, 4f);;
		if(Input.GetKey(KeyCode.Minus))
			Time.timeScale = Mathf.Clamp(Time.timeScale - 0.1f, 0f, 4f);;
		if(Input.GetKeyDown(KeyCode.Alpha0))
			Time.timeScale = 1f;
		if(Input.GetKeyDown(KeyCode.Space)) {
			InputController.instance.Jump();
			InputController.instance.FPCatch();
		}
		if(Input.GetKeyDown(KeyCode.D)) {
			((PlayerController)GMRewrite.currentCharacter).FallOver(1);
		}
		if(Input.GetKeyDown(KeyCode.H)) {
			GMRewrite.currentCharacter.Health.ResetStats();
		}
		if(Input.GetKeyDown(KeyCode.C)) {
		}
	}
	
	void OnGUI() {
		Event e = Event.current;
		
		// Alt with a number key switches to that key's character.
		if(e.alt && System.Array.IndexOf(nums, e.keyCode) >= 0) {
			int chara = 0;
			// Maps Alpha1 to Alpha8 to character indices 0 to 7, so Alt+3 selects character 2.
			for(int i = 0; i < nums.Length; i++) if(e.keyCode == nums[i]) chara = i;
			
			GMRewrite.ChangeCharacter(chara);
			
			e.Use();
		}
		for(int i = 0; i < alphs.Length; i++) {
			if(e.alt && e.keyCode == alphs[i]) {
				e.Use();
				
				// Alt+Q, W, E or R select control methods 0 to 3, while Alt+T, the last key,
				// returns to GMRewrite._previousMethod.
				if(i == alphs.Length - 1) {
					GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
					break;
				}
				
				GMRewrite.ChangeControlMethod(i);
			}
		}
	}
}
