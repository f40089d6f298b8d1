/*
 * Gives static access to the game's UI: one scene instance holds the lanes, sliders, counters,
 * strike markers and margin markers, and static setters update them. Awake stores the instance and
 * tints the hollow notes. The static methods read _instance directly, so they work only after that
 * Awake has run. The instance property falls back to a scene search when nothing is stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class GHUI_Manager : MonoBehaviour
{
    public static GHUI_Manager _instance;
    public static GHUI_Manager instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<GHUI_Manager>();
            }
            return _instance;
        }
        set {
            _instance = value;
        }
    }

    public RectTransform GameRect;
    public RectTransform ScrollRect;
    public RectTransform[] NoteSpawnLanes;

    [Space(16)]
    public Slider SongProgressSlider;
    public Slider NoteProgressSlider;

    [Space(16)]
    public Text notesHit;
    public Text notesTotal;
    
    [Space(16)]
    public GameObject[] Strikes;
    public RectTransform strumBar;
    public RectTransform positiveMargin;
    public RectTransform negativeMargin;
    public GHUI_Note[] HollowNotes;


    [Space(20)]
    public GameObject NotePrefab;
    public GameObject HammeronPrefab;
    public GameObject TickPrefab;
    public GameObject[] notesByLane;
    public Sprite[] spritesByLane;
    public Sprite hitSprite;

    public GHUI_Button[] LaneButtons;
    public UI_ShopButtonMaterial[] LaneGlows;

    /// <summary>
    /// Lane colours in lane order. Awake hands them to SetHollowNoteColors, which indexes them by
    /// hollow-note position, so the array needs at least as many entries as HollowNotes.
    /// </summary>
    public Color[] noteColorsByLane = {Color.green,Color.red,Color.yellow,Color.blue,new Color(0.99f,0.66f,0)};
    

    void Awake() {
        _instance = this;
        SetHollowNoteColors(noteColorsByLane);
    }

    public static void SetHollowNoteColors (Color[] c) {
        for (int i = 0; i < _instance.HollowNotes.Length; i++)
        {
            _instance.HollowNotes[i].SetImageColor(c[i]);
        }
    }

    /// <summary>
    /// Turns a time window into a distance: the error's share of the duration, times the scroll
    /// rect's height. Error 0.125 with duration 15 on a 3000-unit rect puts the markers 25 units
    /// above and below their parent's origin.
    /// </summary>
    public static void SetMargins(float error, float duration)
    {
        float f = (error / duration) * _instance.ScrollRect.rect.height;
        Vector2 v = new Vector2(0, f);
        _instance.positiveMargin.localPosition = v;
        _instance.negativeMargin.localPosition = -v;
    }

    public static void SetScrollRectLength(float f) {
        Vector2 v = _instance.ScrollRect.sizeDelta;
        v.y = f;
        Debug.Log(v);
        _instance.ScrollRect.sizeDelta = v;
    }

    public static void SetScrollRectPosition (float f)
    {
        Rect r1 = _instance.GameRect.rect;
        Rect r2 = _instance.ScrollRect.rect;
        // At f = 0 the scroll rect sits one game-rect height below the origin. Each unit of f
        // lowers it by its own full height.
        _instance.ScrollRect.localPosition = new Vector2(0, -r1.height - (r2.height*f));
    }

    public static void SetNotesHit(int i) {
        _instance.notesHit.text = i.ToString();
    }
    public static void SetNoteTotal(int i) {
        _instance.notesTotal.text = i.ToString();
    }

    public static void SetSongProgress01(float f)
    {
        _instance.SongProgressSlider.value = f;
    }

    public static void SetNoteProgress01(float f)
    {
        _instance.NoteProgressSlider.value = f;
    }   
    
    /// <summary>
    /// Reveals only the first hidden strike marker; once all are active, further calls do nothing.
    /// </summary>
    public static void AddStrike()
    {
        foreach (GameObject g in _instance.Strikes)
        {
            if (!g.activeSelf)
            {
                g.SetActive(true);
                break;
            }
        }
    }

    public static void ResetStrikes()
    {
        foreach (GameObject g in _instance.Strikes)
        {
            g.SetActive(false);
        }
    }
}
