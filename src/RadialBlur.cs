/*
 * Camera radial blur whose strength follows sprinting. Each frame, rate eases 5% of the remaining
 * distance toward 1 while the current character sprints and toward 0 otherwise, and the applied
 * strength is SampleStrength scaled by that rate. For example, starting from rate 0, one sprinting
 * frame gives a rate of 0.05 and a strength of 0.11 with the default 2.2.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[AddComponentMenu("Image Effects/RadialBlurFilter")]
[RequireComponent(typeof(Camera))]
class RadialBlur : ImageEffectBase
{
	public float SampleDist = 1f;
	public float SampleStrength = 2.2f;
	private float rSampleStrength = 0f;
	private float rate = 0f;

	protected override void Start()
	{
		base.Start();
		
		shader = Shader.Find ("LANRILOR/RadialBlurFilter");
	}

	void Update()
	{
		// Without a current character the last strength is kept, so the blur stays at its current
		// level.
		if(GMRewrite.currentCharacter)
		{
			rate = Mathf.Lerp(rate, GMRewrite.currentCharacter.sprinting ? 1 : 0, 0.05f);

			rSampleStrength = Mathf.Lerp(0, SampleStrength, rate);
		}
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetTexture("_MainTex", source);
		material.SetFloat("_SampleDist", SampleDist);
		material.SetFloat("_SampleStrength", rSampleStrength);
		Graphics.Blit(source, destination, material);
	}
}
