/*
 * Rebinds skinned meshes onto another skeleton: for each SkinnedMeshRenderer under obj, a new
 * GameObject under root gets a renderer with the same mesh and materials, with its bones swapped
 * for root's transforms of the same names. The source object is deactivated unless hideFromObj is
 * false.
 */
using UnityEngine;

using System.Collections.Generic;
public static class SkinnedMeshTools
{
	public static List<GameObject> AddSkinnedMeshTo(GameObject obj, Transform root){
		return AddSkinnedMeshTo(obj, root, true);
	}

	public static List<GameObject> AddSkinnedMeshTo(GameObject obj, Transform root, bool hideFromObj){
		List<GameObject> newObjects = new List<GameObject>();
		SkinnedMeshRenderer[] meshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer smr in meshRenderers) {
			newObjects.Add(ProcessBonedObject(smr, root));
		}

		if(hideFromObj)
			obj.SetActive(false);
		return newObjects;
	}
	
	static GameObject ProcessBonedObject(SkinnedMeshRenderer ThisRenderer, Transform root){
		GameObject newObj = new GameObject(ThisRenderer.gameObject.name);
		
		newObj.transform.parent = root;
		
		SkinnedMeshRenderer newRenderer = newObj.AddComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
		
		Transform[] childBones = new Transform[ThisRenderer.bones.Length];
		
		for(int i = 0; i < ThisRenderer.bones.Length; i++){
			// A bone name absent under root leaves a null in that slot.
			childBones[i] = FindChildByName(ThisRenderer.bones[i].name, root);
		}
		
		
		newRenderer.bones = childBones;
		newRenderer.sharedMesh = ThisRenderer.sharedMesh;
		

		
		newRenderer.materials = ThisRenderer.materials;
		
		return newObj;
	}
	
	//this function searches the skeletons transforms for the childbones
	static Transform FindChildByName(string ThisName, Transform ThisGObj){
		// Depth-first and checks the node itself first, so with duplicate names the earliest match
		// in that order wins.
		if(ThisGObj.name == ThisName){
			return ThisGObj.transform;
		}
		
		Transform ReturnObj = null;
		
		foreach(Transform child in ThisGObj) {
			ReturnObj = FindChildByName(ThisName, child);

			if(ReturnObj != null){
				return ReturnObj;
			}
		}
		
		return null;
	}
}
