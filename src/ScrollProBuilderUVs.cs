/*
 * While scroll is set, moves the main texture offset of each material on this renderer every
 * frame, at overallSpeed times that material's speed.
 */
using UnityEngine;
using System.Collections;

public class ScrollProBuilderUVs : MonoBehaviour {

	private Material[] materials;
	public bool scroll;
	public float overallSpeed = 1f;
	public Vector2[] scrollSpeeds;

	void Awake () {
		
		materials = GetComponent<Renderer>().materials;
		// Inspector speeds are replaced here: material 0 scrolls up at 5 units a second, the
		// others at 1.
		scrollSpeeds = new Vector2[materials.Length];

		for (int i=0; i<scrollSpeeds.Length; i++) {
			scrollSpeeds[i] = Vector2.up;
			if(i==0)
			{
				scrollSpeeds[i]=Vector2.up * 5f;
			}
		}

		StartScrolling();
	}

	public void StartScrolling() {
		scroll = true;
		StartCoroutine(beginScrolling());
	}

	private IEnumerator beginScrolling() {
		while(scroll) {
			for (int i=0; i<materials.Length; i++) {
				Vector2 texOff = materials[i].GetTextureOffset("_MainTex");
				texOff += overallSpeed * scrollSpeeds[i] * Time.deltaTime;
				// Keeps the offset within one tile; the C# remainder keeps the sign, so negative
				// offsets stay between -1 and 0.
				texOff = new Vector2(texOff.x % 1, texOff.y % 1);
				materials[i].SetTextureOffset("_MainTex", texOff);
			}
			yield return null;
		}
	}

	public void StopScrolling() {
		scroll = false;
		StopAllCoroutines();
	}
}
