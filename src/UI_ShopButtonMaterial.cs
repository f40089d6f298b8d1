/*
 * Gives this Image its own copy of initialMaterial at Start and writes MainColor, GlareColor and
 * FillColor into that copy every frame, so field changes show on the next frame. OnDestroy
 * destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ShopButtonMaterial : MonoBehaviour
{
	public Color MainColor = Color.white;
	public Color GlareColor = Color.black;
	public Color FillColor;

	public Material initialMaterial;
	Material myMaterial;

	Image renderer;

	// Use this for initialization
	void Start ()
	{
		renderer = GetComponent<Image>();

		// Editing a copy keeps other images that share initialMaterial unchanged.
		myMaterial = new Material(initialMaterial);

		renderer.material = myMaterial;
	}

	// Update is called once per frame
	void Update ()
	{
		myMaterial.SetColor("_MainColor", MainColor);
		myMaterial.SetColor("_GlareColor", GlareColor);
		myMaterial.SetColor("_FillColor", FillColor);
	}

	void OnDestroy ()
	{
		Destroy(myMaterial);
	}

}
