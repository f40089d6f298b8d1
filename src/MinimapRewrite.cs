/*
 * A top-down minimap driven by plain GameObjects and a parallel origins array. Start creates the
 * container and mission and clue icons, then the player and opponent markers. Update keeps the
 * camera over the current character, shows the opponent marker and hides mission and clue icons
 * during a mission, moves the player marker, then snaps icons inside the snap band to the view
 * edge. icons, origins and missions share indices: missions come first, then clues.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinimapRewrite : MonoBehaviour
{
    /// <summary>
    /// Set in Start only when still empty, so the first minimap to start keeps it.
    /// </summary>
    public static MinimapRewrite instance;

    public GameObject playerIcon, opponentIcon, mainIcon;

    public GameObject raceIcon, chaseIcon, clueIcon;

    public float iconHeight = 350;

    public float playerIconAdditionalHeight;

    public float cameraHeight = 400;

    /// <summary>
    /// Icons whose XZ distance from the camera falls in [MinSnapDistance - icon width,
    /// MaxSnapDistance) are pulled to the view edge.
    /// </summary>
    public float MinSnapDistance = 150, MaxSnapDistance = 500;

    private GameObject playerMarker;
    private GameObject opponentMarker;

    private MissionContext[] missions;
    private GameObject[] clues;

    private List<GameObject> icons = new List<GameObject>();

    private Vector3[] origins;

    private GameObject container;

    private Camera _c;

    /// <summary>
    /// Starts true, so the first frame inside a mission hides the icons.
    /// </summary>
    private bool iconsActive = true;

    /// <summary>
    /// GenerateIcons runs before the markers are made, so the markers are not parented under the
    /// container.
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
        }

        GenerateIcons();

        playerMarker = Instantiate(playerIcon, Vector3.zero, Quaternion.identity);
        opponentMarker = Instantiate(opponentIcon, Vector3.zero, Quaternion.identity);

        playerMarker.layer = LayerMask.NameToLayer("Minimap");
        opponentMarker.layer = LayerMask.NameToLayer("Minimap");

        opponentMarker.SetActive(false);
    }

    private void Update()
    {
        SetPosition();
        if (GMRewrite.currentMission != null)
        {
            // Opponent is tested with Unity's object-to-bool check, so a destroyed opponent counts
            // as absent.
            if (GMRewrite.currentMission.Opponent)
            {
                opponentMarker.SetActive(true);
                UpdateMarker(opponentMarker.transform, GMRewrite.currentMission.Opponent.transform);
            }

            if (iconsActive)
            {
                setIconsActive(false);
            }
        }
        else
        {
            opponentMarker.SetActive(false);

            if (!iconsActive)
            {
                setIconsActive(true);
            }
        }

        // A missing current character is logged and the icons are still snapped.
        try
        {
            UpdateMarker(playerMarker.transform, GMRewrite.currentCharacter.transform);
        }
        catch (System.NullReferenceException e)
        {
            Debug.LogError(e.Message);
        }

        AttractIcons();
    }

    /// <summary>
    /// Does nothing while there is no current character. Markers are placed at cameraHeight, not
    /// iconHeight, facing down with the followed object's yaw.
    /// </summary>
    private void UpdateMarker(Transform icon, Transform toFollow)
    {

        if (GMRewrite.currentCharacter)
        {
            Vector3 pos = toFollow.transform.position;
            Quaternion rot = toFollow.transform.rotation;
            pos.y = cameraHeight;

            icon.position = pos;
            icon.rotation = Quaternion.Euler(90, rot.eulerAngles.y, 0);
        }
    }

    /// <summary>
    /// The camera sits playerIconAdditionalHeight above cameraHeight, keeping its X and Z angles
    /// and taking the character's yaw.
    /// </summary>
    private void SetPosition()
    {
        if (GMRewrite.currentCharacter != null)
        {
            var pos = GMRewrite.currentCharacter.transform.position;
            pos.y = cameraHeight + playerIconAdditionalHeight;
            transform.position = pos;

            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, GMRewrite.currentCharacter.transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
        }
    }

    private Camera cam
    {
        get
        {
            if (_c == null)
            {
                _c = GetComponent<Camera>();
            }

            return _c;
        }
        set
        {
            _c = value;
        }
    }

    /// <summary>
    /// Distances are taken on the XZ plane between each icon's origin and this camera. An icon
    /// outside the band goes back to its stored origin.
    /// </summary>
    private void AttractIcons()
    {
        for (int i = 0; i < icons.ToArray().Length; i++)
        {
            GameObject icon = icons[i];
            Vector3 orig = origins[i];
            Vector3 it = transform.position;

            orig.y = it.y = 0;

            Vector3 disp = orig - it;
            float dist = disp.magnitude;

            if (MinSnapDistance - icon.transform.localScale.x <= dist && dist < MaxSnapDistance)
            {
                // Converts icon width into view units: with orthographicSize 100 and
                // MinSnapDistance 150, a width of 6 shrinks the clamp radius to 96.
                float readjust = cam.orthographicSize / MinSnapDistance;

                Vector3 n = disp * dist;

                Vector3 res = transform.position + Vector3.ClampMagnitude(n, cam.orthographicSize - icon.transform.localScale.x * readjust);

                // A snapped icon is raised by its index above iconHeight.
                res.y = iconHeight + i;

                icon.transform.position = res;
            }
            else
            {
                icon.transform.position = origins[i];
            }
        }
    }

    /// <summary>
    /// Relies on icons[i] being the icon built for missions[i], so it must run after
    /// RegenerateIcons.
    /// </summary>
    public void UpdateColors()
    {
        for (int i = 0; i < missions.Length; i++)
        {
            MinimapDot d = icons[i].GetComponent<MinimapDot>();
            MissionContext m = missions[i];
            if (m.missionType == MissionType.MAINMISSION)
            {
                if (missions[i].missionCompleted)
                {
                    if (!d.finished)
                    {
                        d.SetFinished();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the mission entries, then the clue entries after them, and records the state.
    /// </summary>
    private void setIconsActive(bool b)
    {
        UpdateColors();

        for (int i = 0; i < missions.Length; i++)
        {
            icons[i].SetActive(b);
        }

        for(int i = 0; i < clues.Length; i++)
        {
            icons[missions.Length + i].SetActive(b);
        }

        iconsActive = b;
    }

    private void GenerateIcons()
    {
        container = new GameObject("Icon Container");
        container.layer = LayerMask.NameToLayer("Minimap");
        RegenerateIcons();
    }

    /// <summary>
    /// Needs the container made by GenerateIcons. It destroys the old icons, rereads missions and
    /// clues, and rebuilds icons and origins.
    /// </summary>
    public void RegenerateIcons()
    {
        List<Transform> tr = new List<Transform>();

        for (int i = 0; i < container.transform.childCount; i++)
        {
            tr.Add(container.transform.GetChild(i));
        }

        container.transform.DetachChildren();

        for (int i = 0; i < tr.Count; i++)
        {
            DestroyImmediate(tr[i].gameObject);
        }

        icons.Clear();

        missions = FindObjectsOfType<MissionContext>();

        clues = GameObject.FindGameObjectsWithTag("Clue");

        if (missions != null)
        {
            origins = new Vector3[missions.Length + clues.Length];

            for (int i = 0; i < missions.Length; i++)
            {
                MissionContext mission = missions[i];

                Vector3 position = mission.gameObject.transform.position;

                position.y = iconHeight;

                GameObject go = null;

                // The default branch covers MAINMISSION and any other type.
                switch (mission.missionType)
                {
                    case MissionType.RACE:
                        go = Instantiate(raceIcon, position, Quaternion.AngleAxis(90, Vector3.right));
                        break;
                    case MissionType.PURSESNATCH:
                        go = Instantiate(chaseIcon, position, Quaternion.AngleAxis(90, Vector3.right));
                        break;
                    default:
                        go = Instantiate(mainIcon, position, Quaternion.AngleAxis(90, Vector3.right));
                        break;
                }

                go.transform.SetParent(container.transform);
                go.layer = LayerMask.NameToLayer("Minimap");

                // The stored origin keeps iconHeight, where AttractIcons returns unsnapped icons.
                origins[i] = position;

                icons.Add(go);
            }

            for (int i = 0; i < clues.Length; i++)
            {
                Vector3 position = clues[i].gameObject.transform.position;

                position.y = iconHeight;

                GameObject go = Instantiate(clueIcon, position, Quaternion.AngleAxis(90, Vector3.right));

                go.transform.SetParent(container.transform);
                go.layer = LayerMask.NameToLayer("Minimap");

                origins[missions.Length + i] = position;

                icons.Add(go);
            }
        }

        UpdateColors();
    }
}
