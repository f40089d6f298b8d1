/*
 * Runs a character-select screen in which a rotating preview picks the character and a stats panel
 * shows that character's stats. Each frame, Update turns the preview's Y rotation into a sector
 * index. When the index changes, it refreshes the stat buttons that InitStatsPanel created once in
 * Start. Hovering a stat button shows that stat's description. StartGame grants an achievement for
 * the chosen index, writes fresh save data that records the chosen character, and loads the next
 * scene asynchronously behind a loading screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CharacterSelectController : MonoBehaviour
{
    #region Variables

    public PreviewRotator CharacterRotator;
    public Entity[] Characters;

    public Text CharacterName;

    private int selectedCharacter;
    private int currentSector;
    private bool prevSnap;

    //Entity links
    public RectTransform StatContainer;
    public UI_NewShopStatsButton StatButtonPrefab;
    private List<UI_NewShopStatsButton> statButtons;

    /// <summary>
    /// Indexed by the same z as the Stat arrays built in the panel methods, so the order here must
    /// match Health, Speed, Sprint, Stamina, Endurance, Agility, Jump.
    /// </summary>
    private static string[] statDescriptions = {
        "HEALTH DETERMINES HOW MUCH DAMAGE YOU CAN TAKE BEFORE FAINTING",
        "SPEED DICTATES HOW FAST YOU MOVE WHILE RUNNING",
        "TURBO IS THE BOOST IN SPEED YOU GET WHILE RUNNING",
        "STAMINA IS THE QUANTITY OF TURBO CHARGES YOU HAVE",
        "ENDURANCE DETERMINES THE DURATION OF EACH TURBO BOOST",
        "AGILITY TIGHTENS YOUR TURNING RADIUS",
        "JUMP INCREASES YOUR JUMP HEIGHT"
    };

    /// <summary>
    /// Used both as the top margin of the stat list and as the gap between rows.
    /// </summary>
    public float StatVerticalOffset = -16.0f;
    #endregion

    #region Unity Functions
    void Start()
    {
        // selectedCharacter starts at 0, so the panel first shows character 0; Update refreshes it
        // if the preview's angle points elsewhere.
        statButtons = InitStatsPanel(selectedCharacter);
    }

    // Update is called once per frame
    void Update()
    {
        float y = CharacterRotator.thingToRotate.rotation.eulerAngles.y;
        // Subtracting snapOffset aligns sector 0 with the snapped start angle, e.g. snapDegree
        // 120, snapOffset 0, y 250 gives diff 250 and sector 2.
        float diff = eMath.mod(y - CharacterRotator.snapOffset, 360);
        float diffSnapped = eMath.mod(y + CharacterRotator.snapOffset, 360) + 120;
        Debug.DrawRay(CharacterRotator.thingToRotate.position, eMath.DirectionFromAngle(diffSnapped / 180 * Mathf.PI) * 5, Color.red);


        // The blue rays mark the middle of each sector and only appear in the editor's debug view.
        int characters = (int)(360 / CharacterRotator.snapDegree);
        for (int i = 0; i < characters; i++) {
            float ang = (eMath.mod(CharacterRotator.snapDegree * i, 360) + CharacterRotator.snapDegree / 2);
            Debug.DrawRay(CharacterRotator.thingToRotate.position, eMath.DirectionFromAngle(ang / 180 * Mathf.PI) * 5, Color.blue);
        }

        currentSector = Mathf.FloorToInt(diff / CharacterRotator.snapDegree);
        // The panel is rebuilt only when the sector changes, not on every frame.
        if (selectedCharacter != currentSector) {
            selectedCharacter = currentSector;
            RefreshStatsPanel(selectedCharacter);
        }

        if (CharacterRotator.snap != prevSnap) {
            prevSnap = CharacterRotator.snap;

        }
    }
    #endregion

    #region UI Functions


    public void RotateButtons(bool dir) {
        Vector3 rot = CharacterRotator.thingToRotate.rotation.eulerAngles;
        // dir true turns the preview forward by one sector and false turns it back by one.
        rot = new Vector3(rot.x, rot.y + (CharacterRotator.snapDegree * ((dir) ? 1 : -1)), rot.z);
        CharacterRotator.thingToRotate.rotation = Quaternion.Euler(rot);
        CharacterRotator.SetAngle0();
    }


    private void RefreshStatsPanel(int i) {
        // A sector index with no matching character leaves the panel unchanged.
        if (i < 0 || i >= Characters.Length) {
            Debug.Log("Some weird thing with numbers\t" + i);
            return;
        }
        Entity character = Characters[i];
        CharacterName.text = character.EntityName.ToUpper();
        Stat[] stats = { character.Health, character.Speed, character.Sprint, character.Stamina, character.Endurance, character.Agility, character.Jump };
        float totalHeight = 0;
        for (int z = 0; z < stats.Length; z++) {
                // Reuses the buttons made by InitStatsPanel, so statButtons must hold one entry
                // per stat.
                UI_NewShopStatsButton stb = statButtons[z];
            stb.Price.gameObject.SetActive(false);
            stb.GetComponent<Image>().enabled = false;
            stb.Initialize(stats[z]);

            stb.rectTransform.SetParent(StatContainer, false);
            // The float casts make the fill a fraction, e.g. stat 3 of maxStat 5 fills 0.6.
            stb.StatContainer.fillAmount = (float)stats[z].stat / (float)stats[z].maxStat;
            float step = StatVerticalOffset - stb.rectTransform.rect.height;
            // column is z / 4 taken as an integer before conversion, so stats 0 to 3 go in the
            // first column and stats 4 to 6 go in a column 256 units to the right.
            float slot = z % 4;
            float column = z / 4;

            // With offset -16 and button height 40, step is -56, so slot 2 sits at -16 + 2 × -56 =
            // -128.
            Vector2 position = new Vector2(256 * column - stb.rectTransform.rect.width / 2, StatVerticalOffset + (step * slot));

            totalHeight += step;


            stb.rectTransform.anchoredPosition = position;
        }
        totalHeight += StatVerticalOffset;
        // totalHeight adds up the steps for all seven stats, e.g. 7 × -56 - 16 = -408, and its
        // negation becomes the container height.
        StatContainer.sizeDelta = new Vector2(StatContainer.sizeDelta.x, -totalHeight);

    }

    private List<UI_NewShopStatsButton> InitStatsPanel(int i) {
        Entity character = Characters[i];
        CharacterName.text = character.EntityName.ToUpper();
        Stat[] stats = { character.Health, character.Speed, character.Sprint, character.Stamina, character.Endurance, character.Agility, character.Jump };
        List<UI_NewShopStatsButton> builder = new List<UI_NewShopStatsButton>();
        float totalHeight = 0;
        for (int z = 0; z < stats.Length; z++) {
            // Buttons are created only here; RefreshStatsPanel repositions and refills these
            // instances.
            UI_NewShopStatsButton stb = Instantiate(StatButtonPrefab.gameObject).GetComponent<UI_NewShopStatsButton>();
            stb.Price.gameObject.SetActive(false);
            stb.GetComponent<Image>().enabled = false;
            stb.Initialize(stats[z]);

            stb.rectTransform.SetParent(StatContainer, false);
            stb.StatContainer.fillAmount = (float)stats[z].stat / (float)stats[z].maxStat;
            float step = StatVerticalOffset - stb.rectTransform.rect.height;
            float slot = z % 4;
            float column = z / 4;

            Vector2 position = new Vector2(256 * column - stb.rectTransform.rect.width / 2, StatVerticalOffset + (step * slot));

            totalHeight += step;


            stb.rectTransform.anchoredPosition = position;
            builder.Add(stb);

            UI_OnEnter ue = stb.gameObject.AddComponent<UI_OnEnter>();
            // desc is declared inside the loop, so each hover handler keeps its own stat's text.
            string desc = statDescriptions[z];
            desc = desc.ToUpper();
            ue.OnEnter += () => ChangeInfoText(desc);
            ue.OnExit += () => { };
        }
        totalHeight += StatVerticalOffset;
        StatContainer.sizeDelta = new Vector2(StatContainer.sizeDelta.x, -totalHeight);
        return builder;
    }

    public Text slideText;
    private void ChangeInfoText(string s) {
        slideText.text = s;
    }
    #endregion

    #region Level Info
    public GameObject loadScreen;
    public Text loadText;
    public Image loadIcon;
    /// <summary>
    /// Build index passed to SceneManager.LoadSceneAsync.
    /// </summary>
    public int levelToLoad;
    /// <summary>
    /// Frame counter that drives the dot animation on the loading text.
    /// </summary>
    int dot = 0;
    #endregion
    #region Entity Select
    public void StartGame() {
        if (selectedCharacter == 0) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_1");
        }
        else if (selectedCharacter == 1) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_2");
        }
        else if (selectedCharacter == 2) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_3");
        }

        Entity player = null;

        // selectedCharacter must index Characters, because player is used below. The chosen
        // character plays its Barking trigger and every other character is hidden.
        for (int i = 0; i < Characters.Length; i++) {
            if (i == selectedCharacter) {
                player = Characters[i];
                player.anim.SetTrigger("Barking");
                continue;
            }
            Characters[i].gameObject.SetActive(false);
        }


        GMRewrite.NewSaveData();
        // A new save unlocks characters 0, 1, 2 and 6 out of eight.
        GMRewrite.unlockedCharacters = new bool[8];
        for (int i = 0; i < 3; i++) {
            GMRewrite.unlockedCharacters[i] = true;
        }
        GMRewrite.unlockedCharacters[6] = true;
        GMRewrite.purchasedCharacters = new bool[8];
        // Entries before the player's ID are set false; the player's own entry is set true and the
        // loop stops there.
        for (int i = 0; i < GMRewrite.unlockedCharacters.Length; i++) {
            if (i == player.GetEntityID()) {
                GMRewrite.purchasedCharacters[i] = true;
                break;
            }
            GMRewrite.purchasedCharacters[i] = false;
        }

        GMRewrite.SetCurrentCharacterID(player.GetEntityID());

        try {
        }
        catch (Exception) {

        }
        // The save is written before the scene load starts.
        GMRewrite.SaveGame();
        LoadLevel(levelToLoad);
    }

    private void LoadLevel(int level) {
        StartCoroutine(loadLevel(level));
    }
    #endregion
    private IEnumerator loadLevel(int level) {
        loadScreen.SetActive(true);
        AsyncOperation aop = SceneManager.LoadSceneAsync(level);
        aop.allowSceneActivation = true;
        // Each frame the loop redraws the text and the fill; it ends once progress reaches 1.
        while (aop.progress < 1) {
            dot = (dot + 1) % 60;
            // dot cycles from 0 to 59, so each dot count from 1 to 4 lasts 15 frames; for example,
            // dot 31 gives mul 3 and "LOADING...".
            int mul = 1 + dot / 15;
            string dots = string.Empty;
            for (int i = 0; i < mul; i++) {
                dots += ".";
            }
            loadText.text = "LOADING" + dots;
            loadIcon.fillAmount = aop.progress;
            yield return null;
        }
    }
}
