/*
 * Editor path tool whose nodes are this object's children in sibling order. Gizmos join
 * consecutive nodes with lines, closing the loop when looping, and may mark nodes with wire
 * spheres. Public methods add, delete, orient and smooth the nodes.
 */
using UnityEngine;
using System.Linq;

public class scr_DrawLines:MonoBehaviour {

	public bool looping;
	public Color color = new Color(1,1,1);
	public bool drawLines = true;

	[Range(0.25f, 10)]
	public float radius = 1;
	public bool drawSpheres = false;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnDrawGizmos(){


		Gizmos.color = color;
		if(transform.childCount > 1){

			// Spheres go on p2, so node 0 gets its sphere after the loop.
			for(int t = 0; t < transform.childCount-1; t++){

				var p1 = transform.GetChild(t).position;
				var p2 = transform.GetChild(t+1).position;
				if(drawLines)
					Gizmos.DrawLine(p1,p2);
				if(drawSpheres)
					Gizmos.DrawWireSphere(p2, radius);
			}

			if(looping && drawLines){
				var p1 = transform.GetChild(transform.childCount-1).position;
				var p2 = transform.GetChild(0).position;
				Gizmos.DrawLine(p1,p2);
			}

			if(drawSpheres)
				Gizmos.DrawWireSphere(transform.GetChild(0).position, radius);
		}else if(transform.childCount == 1){
			if(drawSpheres)
				Gizmos.DrawWireSphere(transform.GetChild(0).position, radius);
		}
	}

	public void addChild(){
		
		GameObject nc = new GameObject("node" + transform.childCount);
		
		// A new node sits 5 units along the last node's forward with that node's rotation, or
		// along this object's forward when there are no children.
		Transform nt = transform.childCount > 0 ? transform.GetChild(transform.childCount-1).transform : transform;
		
		nc.transform.SetParent(transform);
		nc.transform.position = nt.position + (nt.forward*5);
		nc.transform.rotation = nt.rotation;
		
	}
	

	public void deleteNewestChild(){
		if(transform.childCount <= 0)
			return;
		
		GameObject nc = transform.GetChild(transform.childCount-1).gameObject;
		
		// DestroyImmediate, because Destroy isn't allowed outside play mode.
		DestroyImmediate(nc);
	}

	public void DeleteAllChildren(){
		
		if(transform.childCount <= 0)
			return;
		
		// Index 0 is this transform itself and the rest are all descendants, so the loop starts at
		// 1.
		Transform[] tChildren = GetComponentsInChildren<Transform>();
		
		transform.DetachChildren();
		
		for(int i = 1; i < tChildren.Length; i++){
			GameObject nc = tChildren[i].gameObject; 
			tChildren[i] = null;
			DestroyImmediate(nc);
		}
		tChildren = null;
	}


	/// <summary>
	/// Points each node at the next and the last node back at the first; expects at least one
	/// child.
	/// </summary>
	public void AlignPathNodes(){

		Transform left, right;
		Vector3 pos;
		for(int t = 0; t < transform.childCount - 1; t++){
			
			left = transform.GetChild(t);
			right = transform.GetChild(t+1);

			pos = right.position - left.position;

			left.forward = pos;
		}


		left = transform.GetChild(transform.childCount-1);
		right = transform.GetChild(0);

		pos = right.position - left.position;
		
		left.forward = pos;

		return;

	}

	
	public void AlignByNeighbors(){

		for (int current = 0; current < transform.childCount; current++) {
			// Wraps via eMath.mod: with four nodes, node 0 faces from node 3 toward node 1.
			var prev = transform.GetChild (eMath.mod(current - 1, transform.childCount));
			var centr = transform.GetChild (current);
			var next = transform.GetChild (eMath.mod(current + 1, transform.childCount));

			var posn = next.position - prev.position;

				centr.forward = posn.normalized;

		}
	}

	public void RemoveAndRoundCorners(){
		
		for (int current = 0; current < transform.childCount; current++) {
			var prev = transform.GetChild (eMath.mod(current - 1, transform.childCount));
			var centr = transform.GetChild (current);
			var next = transform.GetChild (eMath.mod(current + 1, transform.childCount));

			// Each node moves to the mean of itself and its neighbours in place, so later nodes
			// average with already-moved ones, and the last node uses the moved node 0.
			centr.position = Center(new System.Collections.Generic.List<Vector3>() {prev.position, centr.position, next.position});
			
		}
	}
	


	private Vector3 Center(System.Collections.Generic.List<Vector3> path){
		
		var center = path.Aggregate(Vector3.zero, (current, point) => current + point);
		
		center /= path.Count;

		return center;
	}
}
