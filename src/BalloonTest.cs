/*
 * Draws a line through an ordered list of joint transforms and keeps joint 0 pinned to an optional
 * target. Awake frees the joints from their container, styles the line and draws it once. Each
 * FixedUpdate first moves the anchor onto the target, then copies every joint position into its
 * vertex, so vertex i follows joints[i]. Enabling or disabling the component does the same to each
 * joint's GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BalloonTest : MonoBehaviour {

    LineRenderer _lineRenderer;
    public Material lineMaterial;

    public GameObject container;
    //Joints
    // Starts from index 0, and continues in ascending order until it reaches lineRender.Length
    [SerializeField]
    List<Transform> joints = new List<Transform>();

    public Transform target;
    public Color lineColor = Color.black;
	public float lineWidth = 1f;

    /// <summary>
    /// Getter Setter
    /// </summary>
    LineRenderer lineRenderer
    {
        // Reuses the cached renderer, then one already on this object, and adds a new one only
        // when neither exists.
        get
        {
            if(_lineRenderer==null)
            {
                _lineRenderer = gameObject.GetComponent<LineRenderer>();
            }
            if(_lineRenderer==null)
            {
                _lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
            return _lineRenderer;
        }
        set
        {
            _lineRenderer = value;
        }
    }

    public Transform GetAnchor()
    {
        return joints[0];
    }
    // Use this for initialization
    void Awake()
    {
        
        // Children are detached before the container is destroyed so the joints under it survive
        // its removal.
        container.transform.DetachChildren();
        DestroyImmediate(container.gameObject);
		container = null;
        // The vertex count must equal the joint count, since updateJoints writes one position per
        // joint by index.
        lineRenderer.SetVertexCount(joints.Count);
		lineRenderer.sharedMaterial = lineMaterial;
        lineRenderer.SetColors(lineColor, lineColor);
        lineRenderer.SetWidth(lineWidth, lineWidth);
        joints.All((x) =>
        {
            // The first joint, the anchor, stays visible in the hierarchy while the rest are
            // hidden.
            if (x == joints[0])
            {
                return x != null;
            }
            x.hideFlags = HideFlags.HideInHierarchy;
            return x != null;
        });
        updateJoints(joints);
    }
    void updateJoints(List<Transform> points)
    {
        for (int i = 0; i < points.Count; i++)
        {
            lineRenderer.SetPosition(i, points[i].position);
        }
    }
    

    void MatchTarget(Transform t)
    {
        GetAnchor().position = t.position;
    }

    void FixedUpdate()
    {
        
        if (target)
        {
            MatchTarget(target);
        }
        updateJoints(joints);
    }

    void OnDisable()
    {
        foreach(var v in joints)
        {
            if(v)
            {
                v.gameObject.SetActive(false);
            }
        }
    }
    void OnEnable()
    {
        foreach (var v in joints)
        {
            if (v)
            {
                v.gameObject.SetActive(true);
            }
        }
    }
}
