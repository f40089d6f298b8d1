/*
 * Puts a randomly chosen entry of material onto the first Renderer found in the children, on Awake
 * and/or OnEnable as the flags select. With runOnce, the first application sets ran and later
 * calls do nothing.
 */
using UnityEngine;

/// <summary>
/// On Enable: Change Material
/// </summary>
public class ChangeMaterialOnEnable : MonoBehaviour {
	public Material[] material;
	Renderer _ren;
	public bool onAwake = false;
	public bool onEnable = true;

	public bool runOnce = false;
	bool ran = false;

	public Renderer ren{
		get{
			if(_ren == null){
				_ren = GetComponentInChildren<Renderer> ();
			}
			return _ren;
		}
	}

	void Awake(){
		if (runOnce && ran)
			return;
		if (onAwake) {
			SetMaterial ();
			ran = true;
		}
	}
	void OnEnable(){
		if (runOnce && ran)
			return;
		if (onEnable) {
			SetMaterial ();
			ran = true;
		}
	}

	// Set a Random Material
	void SetMaterial(){
		int i = Random.Range (0, material.Length);
		ren.sharedMaterial = material [i];
	}
}
