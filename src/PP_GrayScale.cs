/*
 * Camera image effect that blits each frame through a grayscale material. _Strength is 1 while the
 * control method is LOOK and 0 otherwise; Update caches that test for OnRenderImage.
 */
using UnityEngine;

public class PP_GrayScale : MonoBehaviour {

    Material mat;
    bool render;
	
    void Start()
    {
        mat = new Material(Shader.Find("Hidden/LANRILOR/FPGrayscale"));
    }
	
	void Update () 
	{
        render = GMRewrite._controlMethod == (int)CMRewrite.LOOK;
	}

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    { 
        mat.SetFloat("_Strength", render ? 1 : 0);
        Graphics.Blit(source, destination, mat);
    }
}
