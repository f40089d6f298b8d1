/*
 * Keeps a camera following the current character each frame through an ArrowCamMode, which Start
 * creates and Update retargets whenever GMRewrite's current character changes. The first instance
 * to wake becomes the static instance that SetTarget writes to.
 */
using System;
using UnityEngine;

public class ArrowCamRewrite : MonoBehaviour
{
    public static ArrowCamRewrite instance;
    private ArrowCamMode _mode;
    public Transform target = null;
    public Vector3 targetOffset;
    public float distanceUp;
    public float distanceAway;

    public ArrowCamMode GetCameraMode { get { return _mode; } }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void Start()
    {
        ArrowCamMode mode = new ArrowCamMode();
        mode.orientTarget = GMRewrite.currentCharacter.transform;
        _mode = mode;
    }

    void Update()
    {
        // If the current character is missing, the NullReferenceException is caught and that
        // frame's follow is skipped.
        try
        {
            if (_mode.orientTarget != GMRewrite.currentCharacter.transform)
            {
                _mode.orientTarget = GMRewrite.currentCharacter.transform;
            }
            _mode.Follow(this);
        }
        catch (System.NullReferenceException)
        {
        }
    }

    public static void SetTarget(Transform target)
    {
        instance.target = target;
    }

}
