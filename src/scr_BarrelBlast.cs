/*
 * Exploding barrel: the current character touching its trigger starts Detonate once. After delay
 * seconds it emits particles, plays audio, hides the barrel and its solid collider, and may show a
 * scorch mark. OnEnable restores the intact state and re-arms it.
 */
using UnityEngine;
using System.Collections;

public class scr_BarrelBlast:MonoBehaviour {

	public bool damage;
	public float delay;
	public Collider PhysicalCollider;
	public Collider TriggerCollider;

	public Renderer BarrelMesh;
	public Renderer ScorchMesh;
	public bool scorch = true;
	public ParticleSystem explosion;
	public AudioSource source;
	bool canDetect = true;

	void OnTriggerEnter(Collider col){
		if(canDetect && col.gameObject == GMRewrite.currentCharacter.gameObject){
			canDetect = false;
			StartCoroutine(Detonate());
		}
	}

	void OnEnable(){
		BarrelMesh.enabled = true;
		PhysicalCollider.enabled = true;
		ScorchMesh.gameObject.SetActive(false);
		canDetect = true;
	}

	IEnumerator Detonate(){
		yield return new WaitForSeconds(delay);
		explosion.Emit(30);
		source.Play();
		BarrelMesh.enabled = false;
		PhysicalCollider.enabled = false;
		if(scorch)
			ScorchMesh.gameObject.SetActive(true);

		if(damage){
			// Overlap is checked at detonation time, so leaving during the delay avoids the
			// damage.
			if(TriggerCollider.bounds.Intersects(GMRewrite.currentCharacter.ccont.bounds)){
				GMRewrite.currentCharacter.Health.currentValue --;
			}
		}

	}
}
