/*
 * Builds a flat grid mesh for a water surface and feeds a custom water shader. Start creates the
 * mesh and a new material, then copies the inspector colours, textures and both wave settings into
 * material properties. Update sends the current time each frame so the shader can animate.
 * SetMaterialProperties reads the material GenerateMesh makes, so GenerateMesh must run first.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WaterObject : MonoBehaviour
{
	/// <summary>
	/// Shared by all water objects; the getter looks the shader up by name once and caches it.
	/// </summary>
	static Shader _waterShader;
	
	MeshCollider _mc;
	MeshFilter _filter;
	Renderer _ren;
	
	public int GridSize = 10;
	public Vector2 TileSize = Vector2.one;
	
	Vector2 UVSize = Vector2.one;

	public int NumberOfWaves = 2;
	public float WaterTransparency = 0.865f;
	public float ShoreCutoff = 0.5f;
	
	public Vector2 MTScale = Vector2.one;
	public Vector2 STScale = Vector2.one;
	
	[SerializeField]
	public WaveProperties WaveOne = WaveProperties.Default;
	[SerializeField]
	public WaveProperties WaveTwo = WaveProperties.Default;
	
	public bool Wave1Foldout;
	public bool Wave2Foldout;
	public bool TextureOptions;

	public Color DeepColor;
	public Color MidColor;
	public Color PeakColor;
	public Color ShoreColor;
	
	public Texture WaveTexOne;
	public Texture WaveTexTwo;

	public static Shader waterShader
	{
		get
		{
			if (!_waterShader)
			{
				_waterShader = Shader.Find("Custom/LanrilorWater");
			}
			return _waterShader;
		}
		set
		{
			_waterShader = value;
		}
	}

	void Start()
	{
		waterShader = Shader.Find("Custom/LanrilorWater");
		
		GenerateMesh();
		SetMaterialProperties();
	}

	void Update()
	{
		SetCollider();
		ren.sharedMaterial.SetFloat("_CurrentTime", Time.time);
	}

	public MeshCollider mc
	{
		get
		{
			if (!_mc)
			{
				_mc = GetComponent<MeshCollider>();
				if(!_mc)
				{
					_mc = gameObject.AddComponent<MeshCollider>();
				}
			}
			
			return _mc;
		}
	}

	public MeshFilter filter
	{
		get
		{
			if (!_filter)
			{
				_filter = GetComponent<MeshFilter>();
			}
			
			return _filter;
		}
	}

	public Renderer ren
	{
		get
		{
			if (!_ren)
			{
				_ren = GetComponent<Renderer>();
			}
			
			return _ren;
		}
	}

	void SetCollider()
	{
	}

	public void GenerateMesh()
	{
		// A zero or negative grid size or tile size leaves the existing mesh and material
		// untouched.
		if (GridSize <= 0)
		{
			return;
		}

		if (TileSize.x <= 0 || TileSize.y <= 0)
		{
			return;
		}

		// GridSize counts vertices per side, not tiles: 10 gives 100 vertices and 9 by 9 quads.
		int vertexCount = GridSize * GridSize;

		Mesh mesh = new Mesh();
		List<Vector3> vertList = new List<Vector3>();
		List<Vector3> normalList = new List<Vector3>();
		List<Vector2> uvList = new List<Vector2>();
		List<int> triList = new List<int>();
		
		// Generate Verts
		for (int i = 0; i < vertexCount; i++)
		{
			int xPos = i % GridSize;
			int zPos = i / GridSize;

			// Subtracting GridSize / 2, an integer division, places the grid around the origin.
			// For 10 the columns run from -5 to 4 tiles, and for 11 from -5 to 5.
			Vector3 pos = new Vector3((xPos - GridSize / 2) * TileSize.x, 0, (zPos - GridSize / 2) * TileSize.y);

			vertList.Add(pos);
			normalList.Add(Vector3.up);
			// Each UV axis scales by the tile size along it, as the positions do.
			uvList.Add(new Vector2(xPos * TileSize.x * UVSize.x, zPos * TileSize.y * UVSize.y));
		}

		int index = 0;
		for(int j = 0; j < ((GridSize - 1)); j++)
		{
			for (int k = 0; k < (GridSize - 1); k++)
			{
				// Vertices are stored row by row, so a quad's corners are its pivot, the pivot
				// plus GridSize, plus GridSize + 1, and plus 1. The quad is split into two
				// triangles along that diagonal. With GridSize 3, the first quad gives triangles
				// 0, 3, 4 and 0, 4, 1.
				int triPivot = index + k;
				int triPivotPlus = triPivot + GridSize;
				int triPivotPlusPlus = triPivot + GridSize + 1;
				int triPivotPlus1 = triPivot + 1;

				triList.Add(triPivot);
				triList.Add(triPivotPlus);
				triList.Add(triPivotPlusPlus);
				triList.Add(triPivot);
				triList.Add(triPivotPlusPlus);
				triList.Add(triPivotPlus1);
			}
			index += GridSize;
		}

		mesh.vertices = vertList.ToArray();
		mesh.triangles = triList.ToArray();
		mesh.normals = normalList.ToArray();
		mesh.uv = uvList.ToArray();

		// Any mesh already assigned is emptied before it is replaced.
		if (filter.sharedMesh)
		{
			filter.sharedMesh.Clear();
		}

		filter.sharedMesh = mesh;
		// A new material is made on every call and replaces the renderer's shared one.
		ren.sharedMaterial = new Material(waterShader);
	}

	public void SetMaterialProperties()
	{
		// Only the alpha of the material's existing _Color changes, set from WaterTransparency.
		Color color = ren.sharedMaterial.GetColor("_Color");
		color.a = WaterTransparency;
		ren.sharedMaterial.SetColor("_Color", color);

		ren.sharedMaterial.SetTexture("_MainTex", WaveTexOne);
		ren.sharedMaterial.SetTexture("_SecondaryTex", WaveTexTwo);

		ren.sharedMaterial.SetInt("_NumWaves", NumberOfWaves);

		// Both waves are packed into Vector4s. Scalars put wave one in x and wave two in y, and
		// directions fill xy with wave one and zw with wave two.
		Vector4 waveLength = new Vector4(WaveOne.waveLength, WaveTwo.waveLength, 0, 0);
		Vector4 waveSpeed = new Vector4(WaveOne.waveSpeed, WaveTwo.waveSpeed, 0, 0);
		Vector4 waveAmp = new Vector4(WaveOne.waveAmplitude, WaveTwo.waveAmplitude, 0, 0);
		Vector4 waveDir = new Vector4(WaveOne.waveDirection.x, WaveOne.waveDirection.y, WaveTwo.waveDirection.x, WaveTwo.waveDirection.y);

		ren.sharedMaterial.SetVector("_Wavelength", waveLength);
		ren.sharedMaterial.SetVector("_Speed", waveSpeed);
		ren.sharedMaterial.SetVector("_Amplitude", waveAmp);
		ren.sharedMaterial.SetVector("_Direction", waveDir);

		Vector4 uvDir = new Vector4(WaveOne.waveUVDirection.x, WaveOne.waveUVDirection.y, WaveTwo.waveUVDirection.x, WaveTwo.waveUVDirection.y);
		Vector4 uvSpeed = new Vector4(WaveOne.waveUVSpeed, WaveTwo.waveUVSpeed, 0, 0);

		ren.sharedMaterial.SetVector("_UVDir", uvDir);
		ren.sharedMaterial.SetVector("_UVSpeed", uvSpeed);

		ren.sharedMaterial.SetFloat("_Cutoff", ShoreCutoff);

		ren.sharedMaterial.SetColor("_DeepColor", DeepColor);
		ren.sharedMaterial.SetColor("_MidColor", MidColor);
		ren.sharedMaterial.SetColor("_PeakColor", PeakColor);
		ren.sharedMaterial.SetColor("_ShoreColor", ShoreColor);
		
		// Texture scales are the reciprocals of the inspector values, so an MTScale of (2, 2) sets
		// a tiling of 0.5.
		Vector2 MTInv = new Vector2(1/MTScale.x, 1/MTScale.y);
		Vector2 STInv = new Vector2(1/STScale.x, 1/STScale.y);
		ren.sharedMaterial.SetTextureScale("_MainTex", MTInv);
		ren.sharedMaterial.SetTextureScale("_SecondaryTex", STInv);
	}
}
