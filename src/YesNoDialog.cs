/*
 * Dialog that builds its UI at runtime: a container with a vertical layout holding a prompt Text
 * above a horizontal row of YNDButton replies. Initialize stores the prompt, replies, sprites and
 * callbacks. ShowDialog then rebuilds the buttons and starts a coroutine that polls them every
 * frame and runs the callback of a pressed reply. Update mirrors the showing flag onto the
 * container's active state, and OnDisable tears the buttons down.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(AudioSource))]
public class YesNoDialog : MonoBehaviour {

    private static YesNoDialog _instance;

    public Material UIOverlayMaterial;
    public AudioClip buttonSound;
    private AudioSource _src;

    private GameObject buttonContainer;

    private GameObject _container;
    private GameObject _text;

    public string prompt;
    public string[] replies;
    public Sprite[] sprites;
    public _callbacks[] callbacks;

    public int FontSize = 24;
    public TextAnchor FontAlignment = TextAnchor.MiddleCenter;
    public Color FontColor = Color.black;
    public Font fallbackFont;

    [SerializeField]
    private Sprite fallbackSprite;

    private float MinimumWidth = 196;

    private List<YNDButton> DialogButtons = new List<YNDButton>();
    private bool showing;

    public bool DestroyWindow = true;

    public Vector2 buttonSize = new Vector2(128,64);

    public static YesNoDialog instance { get {
            if (_instance == null) {
                _instance = UnityEngine.Object.FindObjectOfType<YesNoDialog>();
            }

            return _instance;
        } }

    public AudioSource source { get {
            if(_src == null){
                _src = GetComponent<AudioSource>(); 
            }

            return _src;
        } set { _src = value; } }

    /// <summary>
    /// The first instance becomes the static instance. The container and button row are created
    /// here, so container, image and text only work after Awake.
    /// </summary>
    void Awake() {
        if (_instance == null) {
            _instance = this;
        }

        _container = new GameObject("Container");
        _container.AddComponent<Image>();
        _container.transform.SetParent(transform, false);
        VerticalLayoutGroup VLG = _container.AddComponent<VerticalLayoutGroup>();
        VLG.padding = new RectOffset(16, 16, 16, 16);

        buttonContainer = new GameObject("Button Container");
        buttonContainer.transform.SetParent(container, false);
        HorizontalLayoutGroup HLG = buttonContainer.AddComponent<HorizontalLayoutGroup>();

        // image is the container's Image, so the fallback sprite becomes the sliced dialog
        // background.
        image.sprite = fallbackSprite;
        image.type = Image.Type.Sliced;
        image.material = UIOverlayMaterial;
    }

    public RectTransform container { get { return _container.GetComponent<RectTransform>(); } }
    Image image { get { return _container.GetComponent<Image>(); } }
    /// <summary>
    /// The prompt Text is created lazily as the container's first child, which places it above the
    /// button row in the vertical layout.
    /// </summary>
    public Text text { get { if(_text == null) {
                _text = new GameObject("Text", typeof(Text));
                _text.transform.SetParent(_container.transform, false);
                _text.transform.SetAsFirstSibling();
                LayoutElement LE = _text.AddComponent<LayoutElement>();
                LE.preferredHeight = 128;
            } return _text.GetComponent<Text>(); } }
    RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

    void Start() {
        text.font = fallbackFont;
        // Best fit is on, so the rendered size stays between 10 and FontSize even though fontSize
        // is set to double.
        text.fontSize = FontSize * 2;
        text.alignment = FontAlignment;
        text.color = FontColor;
        text.material = UIOverlayMaterial;

        text.resizeTextForBestFit = true;
        text.resizeTextMaxSize = FontSize;
        text.resizeTextMinSize = 10;
    }

    void Update() {
        container.gameObject.SetActive(showing);
    }

    /// <summary>
    /// Setting DestroyWindow means a dialog shown again without a new Initialize closes after its
    /// first polled frame.
    /// </summary>
    void OnDisable() {
        DestroyWindow = true;
        DestroyButtons(DialogButtons);
        showing = false;
    }

    /// <summary>
    /// Configure this particular dialogical encounter.
    /// </summary>
    /// <param name="prompt">The single question being asked.</param>
    /// <param name="replies">An array of text choices.</param>
    /// <param name="callbacks">An array of callbacks to evaluate.</param>
    public void Initialize(string prompt, string[] replies, _callbacks[] callbacks) {
        // Keeps the sprites already stored on the component.
        Initialize(prompt, replies, sprites, callbacks);
    }

    /// <summary>
    /// Configure this particular dialogical encounter.
    /// </summary>
    /// <param name="prompt">The single question being asked.</param>
    /// <param name="replies">An array of text choices.</param>
    /// <param name="callbacks">An array of callbacks to evaluate.</param>
    public void Initialize(string prompt, string[] replies, Sprite[] sprites, _callbacks[] callbacks) {
        this.prompt = prompt;
        this.replies = replies;
        this.sprites = sprites;
        this.callbacks = callbacks;
        DestroyWindow = false;
    }

    /// <summary>
    /// Begins the dialogical evaluation loop.
    /// </summary>
    /// <returns>This dialogical encounter as a Coroutine.</returns>
    public object ShowDialog() {
        showing = true;
        DestroyButtons(DialogButtons);

        int replyLength = replies.Length;
        // Width allows buttonSize.x plus 24 per reply, with MinimumWidth as the floor. For
        // example, three replies at 128 wide give 3*128+24*3=456.
        float baseWidth = (replyLength) * buttonSize.x + 24 * replyLength;

        baseWidth = Mathf.Max(MinimumWidth, baseWidth);
        float dialogHeight = 196;

        text.text = prompt;

        for (int index = 0; index < replies.Length; index++) {
            string reply = string.Empty;
            Sprite sprite = fallbackSprite;
            // Centers the indices around zero. With three replies and a width of 128, index 0 has
            // offset -1.5 and gets x = 64+8-1.5*144 = -144 and y = -49.
            float centerOffset = (index) - (replyLength) / 2.0f;
            // If sprites is null or shorter than replies, the exception is swallowed and the
            // fallback sprite is kept. The reply text is read first, so it survives a sprite
            // failure.
            try {
                reply = replies[index];
                sprite = sprites[index];
            }
            catch (Exception e) {


            }

            YNDButton button = CreateReply(reply, sprite);
            button.transform.SetParent(buttonContainer.transform, false);
            button.rectTransform.anchoredPosition = new Vector2(buttonSize.x / 2.0f + 8 + centerOffset * buttonSize.x + 16 * centerOffset, -dialogHeight / 4.0f);

            LayoutElement BLE = button.gameObject.AddComponent<LayoutElement>();

            BLE.minHeight = buttonSize.y;
            BLE.preferredHeight = buttonSize.y;
            DialogButtons.Add(button);
        }

        text.GetComponent<RectTransform>().sizeDelta = new Vector2(baseWidth - 32, dialogHeight / 2);
        text.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, dialogHeight / 4 - 16);
        container.sizeDelta = new Vector3(baseWidth, dialogHeight);

        return StartCoroutine(_ShowDialog(DialogButtons));
    }

    /// <summary>
    /// Returns whether or not this dialog window has been activated.
    /// </summary>
    /// <returns>True if the window has not yet been destroyed.</returns>
    public bool IsShowing() {
        return showing;
    }

    /// <summary>
    /// A Down on button i runs callbacks[i] and plays the click only when that callback is
    /// non-null, but any press ends the loop. callbacks needs at least as many entries as there are
    /// buttons.
    /// </summary>
    private IEnumerator _ShowDialog(List<YNDButton> buttons) {
        bool finished = false;
        do {
            for (int i = 0; i < buttons.Count; i ++) {
                YNDButton button = buttons[i];
                if (button.Down()) {
                    if (callbacks[i] != null) {
                        callbacks[i]();
                        source.PlayOneShot(buttonSound);
                    }
                    finished = true;
                }
            }
            yield return null;
        } while (!finished && !DestroyWindow);
        // After a reply, with DestroyWindow still false from Initialize, the buttons and window
        // stay visible. They are removed here only when DestroyWindow has been set.
        if (DestroyWindow) {
            DestroyButtons(buttons);
            showing = false;
        }

        yield return null;
    }

    private void DestroyButtons(List<YNDButton> buttons) {
        for (int i = 0; i < buttons.Count; i++) {
            YNDButton button = buttons[i];
            if (button != null) {
                // DestroyImmediate removes buttons at once, so a rebuild in ShowDialog starts from
                // an empty row.
                DestroyImmediate(button.gameObject);
            }
        }

        buttons.Clear();
    }

    /// <summary>
    /// Each reply becomes a GameObject named after its text, styled with the dialog's sprite, font
    /// and size fields.
    /// </summary>
    private YNDButton CreateReply(string reply, Sprite image) {
        GameObject go = new GameObject(reply);
        YNDButton button = go.AddComponent<YNDButton>();

        button.image.sprite = image;
        button.image.type = Image.Type.Sliced;
        button.image.material = UIOverlayMaterial;

        button.text.font = fallbackFont;
        button.text.fontSize = FontSize;
        button.text.alignment = FontAlignment;
        button.text.color = FontColor;
        button.text.material = UIOverlayMaterial;
        button.text.text = reply;
        button.text.resizeTextForBestFit = true;
        button.text.resizeTextMaxSize = FontSize;
        button.text.resizeTextMinSize = 10;
        button.text.GetComponent<RectTransform>().sizeDelta = buttonSize;

        button.rectTransform.sizeDelta = buttonSize;

        return button;
    }
}
