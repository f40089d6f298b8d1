/*
 * Runs a top-down minimap camera that tracks the current character and draws icons on the Minimap
 * layer. Start builds mission and clue icons under one container, then creates player and opponent
 * pointers. Each frame Update moves the camera and the pointers. It hides mission and clue icons
 * during a mission and shows them outside one. It then snaps icons inside the snap band onto the
 * camera's view edge. The icons array shares its index with missions, so UpdateColors can pair
 * each icon with its mission.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Minimap2ElectricBoogaloo : MonoBehaviour
{
    /// <summary>
    /// Found with FindObjectOfType when unset and cached; Awake also assigns it if empty.
    /// </summary>
    public static Minimap2ElectricBoogaloo instance
    {
        get
        {
            if (_mm == null)
            {
                _mm = FindObjectOfType<Minimap2ElectricBoogaloo>();
            }

            return _mm;
        }
        set
        {
            _mm = value;
        }
    }

    private static Minimap2ElectricBoogaloo _mm;

    private Camera _cam;
    public Camera camera
    {
        get
        {
            if (_cam == null)
            {
                _cam = this.GetComponent<Camera>();
            }

            return _cam;
        }
    }

    /// <summary>
    /// World Y at which the minimap camera is placed above the character.
    /// </summary>
    public float CameraHeight;

    public MinimapIconDefinition playerIcon;
    public MinimapIconDefinition opponentIcon;
    public MinimapIconDefinition missionIcon;
    public MinimapIconDefinition raceIcon;
    public MinimapIconDefinition chaseIcon;
    public MinimapIconDefinition clueIcon;

    /// <summary>
    /// Per-kind icon settings: the prefab, a base height and the snap band used by Attract.
    /// </summary>
    [System.Serializable]
    public class MinimapIconDefinition
    {
        public GameObject IconPrefab;

        public float height;

        public float minSnapDistance;
        public float maxSnapDistance;
    }

    /// <summary>
    /// One instantiated minimap icon plus the home position it returns to when not snapped.
    /// </summary>
    [System.Serializable]
    public class MinimapIcon
    {
        public GameObject icon;

        public Vector3 origin;

        public float height { get; set; }
        /// <summary>
        /// Added to height so icons drawn at the same spot sit at different heights; GenerateIcons
        /// passes the array index.
        /// </summary>
        public float offset { get; set; }

        private MinimapDot _d;

        public MinimapDot dot
        {
            get
            {
                if (_d == null)
                {
                    _d = icon.GetComponent<MinimapDot>();
                }

                return _d;
            }
        }

        private float min, max;

        public MinimapIcon(MinimapIconDefinition def, Vector3 origin, float offset) :
            this(def.IconPrefab, origin, def.height, def.minSnapDistance, def.maxSnapDistance, offset)
        { }

        public MinimapIcon(MinimapIconDefinition def, Vector3 origin) :
            this(def.IconPrefab, origin, def.height, def.minSnapDistance, def.maxSnapDistance, 0)
        { }

        /// <summary>
        /// The icon spawns at the origin's XZ at height+offset. It is tilted 90 degrees about X so
        /// it lies flat for the overhead camera.
        /// </summary>
        public MinimapIcon(GameObject prefab, Vector3 origin, float height, float min, float max, float offset)
        {
            this.height = height;
            this.offset = offset;
            this.min = min;
            this.max = max;

            this.origin = new Vector3(origin.x, this.height + this.offset, origin.z);

            icon = Instantiate(prefab, this.origin, Quaternion.AngleAxis(90, Vector3.right));

            icon.layer = LayerMask.NameToLayer("Minimap");

        }

        public void SetActive(bool active)
        {
            icon.SetActive(active);
        }

        public void SetPosition(Vector3 position)
        {
            icon.transform.position = position;
        }

        /// <summary>
        /// Works on the XZ plane only. Icons whose distance from the camera falls in [min-width,
        /// max+width) are clamped onto a circle near the view edge; all others return to their
        /// origin.
        /// </summary>
        public void Attract(Camera camera)
        {
            Vector3 me = origin;
            Vector3 it = camera.transform.position;

            me.y = it.y = 0;

            Vector3 disp = me - it;
            float dist = disp.magnitude;
            float width = icon.transform.localScale.x;

            if (min - width <= dist && dist < max + width)
            {
                // Example: orthographicSize 100, min 150 and width 6 give scale 0.667, so the
                // clamp radius is 100 - 4 = 96.
                float scale = camera.orthographicSize / min;

                Vector3 res = camera.transform.position + Vector3.ClampMagnitude(disp, camera.orthographicSize - width * scale);

                res.y = height + offset;

                SetPosition(res);

                return;
            }


            SetPosition(origin);
        }

        /// <summary>
        /// Only main missions change look, once they are completed, and SetFinished is not repeated
        /// once the dot reports finished.
        /// </summary>
        public void UpdateColors(MissionBase mission)
        {
            if (mission.MissionType == MissionType.MAINMISSION && mission.MissionCompleted && !dot.finished)
            {
                dot.SetFinished();
            }
        }
    }

    private MinimapIcon playerPointer;

    private MinimapIcon opponentPointer;

    private MissionBase[] missions;
    private MinimapIcon[] icons;

    private GameObject[] clues;

    private GameObject container;

    /// <summary>
    /// Starts false, so the first frame with no current mission runs SetIconsActive(true).
    /// </summary>
    private bool iconsActive;
    #region Start

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Initialize must run first so the icon arrays exist before Update uses them. Both pointers
    /// are created with offset 0 at the world origin.
    /// </summary>
    private void Start()
    {
        Initialize();

        playerPointer = new MinimapIcon(playerIcon, Vector3.zero);
        opponentPointer = new MinimapIcon(opponentIcon, Vector3.zero);

        opponentPointer.SetActive(true);
    }

    private void Update()
    {
        // Nothing updates, the camera included, until the container holds at least one mission or
        // clue icon.
        if (container && container.transform.childCount > 0)
        {
            SetCameraPosition();

            if (GMRewrite.currentMission != null)
            {
                if (GMRewrite.currentMission.Opponent != null)
                {

                    if(!opponentPointer.icon.activeSelf)
                    {
                        opponentPointer.SetActive(true);
                    }

                    UpdateMarker(opponentPointer, GMRewrite.currentMission.Opponent.transform);
                }

                // During a mission the mission and clue icons are hidden once; the iconsActive
                // flag keeps this from repeating each frame.
                if(iconsActive)
                {
                    SetIconsActive(false);
                }
            }
            else
            {
                if(opponentPointer != null)
                {
                    if(opponentPointer.icon && opponentPointer.icon.activeSelf)
                    {
                        opponentPointer.SetActive(false);
                    }
                }

                if(!iconsActive)
                {
                    SetIconsActive(true);
                }
            }

            // A missing current character is logged rather than stopping the rest of the frame.
            try
            {
                UpdateMarker(playerPointer, GMRewrite.currentCharacter.transform);
            }
            catch (System.NullReferenceException e)
            {
                Debug.LogError(e.Message);
            }

            AttractIcons();
        }
    }

    /// <summary>
    /// Copies the followed object's XZ and yaw. It keeps the icon's own height and lays it flat
    /// with a 90-degree X rotation.
    /// </summary>
    public void UpdateMarker(MinimapIcon icon, Transform toFollow)
    {
        Vector3 pos = toFollow.transform.position;
        Quaternion rot = toFollow.transform.rotation;

        pos.y = icon.height + icon.offset;

        icon.SetPosition(pos);

        icon.icon.transform.rotation = Quaternion.Euler(90, rot.eulerAngles.y, 0);
    }

    /// <summary>
    /// Centres the camera above the character at CameraHeight and turns it to the character's yaw,
    /// keeping its own X and Z angles.
    /// </summary>
    public void SetCameraPosition()
    {
        if (GMRewrite.currentCharacter != null)
        {
            Vector3 pos = GMRewrite.currentCharacter.transform.position;
            pos.y = CameraHeight;
            transform.position = pos;

            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, GMRewrite.currentCharacter.transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
        }
    }

    /// <summary>
    /// Creates a fresh container, then fills it.
    /// </summary>
    private void Initialize()
    {
        container = new GameObject("Icon Container");
        container.layer = LayerMask.NameToLayer("Minimap");
        GenerateIcons();
    }

    /// <summary>
    /// Rebuilds all mission and clue icons. If the container is missing, Initialize creates it and
    /// calls back here, so the early return avoids building twice.
    /// </summary>
    public void GenerateIcons()
    {
        if (container == null)
        {
            Initialize();
            return;
        }

        // Children are collected before DetachChildren, which empties the container so they can no
        // longer be read by index.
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

        icons = null;

        missions = FindObjectsOfType<MissionBase>();

        clues = GameObject.FindGameObjectsWithTag("Clue");

        if (missions != null)
        {
            // Layout: missions first, then clues at missions.Length + i.
            icons = new MinimapIcon[missions.Length + clues.Length];

            for (int i = 0; i < missions.Length; i++)
            {
                MissionBase mission = missions[i];

                Vector3 position = mission.GetPosition();

                switch (mission.MissionType)
                {
                    case MissionType.MAINMISSION:
                        // The index as offset stacks icons: the third mission sits 2 units above
                        // its base height. Clue i reuses the same offsets from 0.
                        icons[i] = new MinimapIcon(missionIcon, position, i);
                        break;
                    case MissionType.RACE:
                        icons[i] = new MinimapIcon(raceIcon, position, i);
                        break;
                    case MissionType.PURSESNATCH:
                        icons[i] = new MinimapIcon(chaseIcon, position, i);
                        break;
                    default:
                        break;
                }

                icons[i].icon.transform.SetParent(container.transform);
            }

            for (int i = 0; i < clues.Length; i++)
            {
                Vector3 pos = clues[i].transform.position;

                MinimapIcon icon = new MinimapIcon(clueIcon, pos, i);
                icon.icon.transform.SetParent(container.transform);

                icons[missions.Length + i] = icon;
            }
        }

        UpdateColors();
    }

    private void SetIconsActive(bool active)
    {
        UpdateColors();

        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].icon.SetActive(active);
        }

        iconsActive = active;
    }

    /// <summary>
    /// Only the first missions.Length entries have a mission; clue entries are skipped.
    /// </summary>
    private void UpdateColors()
    {
        for (int i = 0; i < icons.Length; i++)
        {
            if (i < missions.Length)
            {
                icons[i].UpdateColors(missions[i]);
            }
        }
    }

    /// <summary>
    /// Snaps every mission and clue icon against the minimap camera.
    /// </summary>
    private void AttractIcons()
    {
        for(int i = 0; i < icons.Length; i++)
        {
            icons[i].Attract(camera);
        }
    }
    #endregion
}
