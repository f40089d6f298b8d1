/*
 * Shows one upgradeable Stat as a row of on/off checkbox icons with its name and price, and sells
 * one level per press for Bones. Initialize fills the labels and calls FillContainer.
 * OnPointerDown plays a sound and, while the stat is below its maximum, opens a buy or
 * insufficient-funds dialog. Buy raises the level, may add to the stat's current value, and asks
 * the shop to refresh and save.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// deprecated - used by the old Shop Panel
/// </summary>
public class UI_ShopStatsButton : MonoBehaviour, IPointerDownHandler {

    RectTransform _rt;

    public RectTransform rectTransform {
        get {
            if (_rt == null) {
                _rt = GetComponent<RectTransform>();
            }

            return _rt;
        }
        set {
            _rt = value;
        }
    }

    public Image StatIcon;

    public Text Name;

    public Text Price;

    public GameObject StatContainer;

    [Header("Icon Prefab")]
    public GameObject CBOffPrefab;
    [Header("Icon Prefab")]
    public GameObject CBOnPrefab;

    private AccessoryShop context;
    Stat stat;
    bool restores;

    List<GameObject> radioButtons = new List<GameObject>();

    /// <summary>
    /// The single-argument overload leaves context unset, and OnPointerDown ignores presses while
    /// context is null, so this overload must run at least once.
    /// </summary>
    public void Initialize(AccessoryShop context, Stat stat) {
        this.context = context;
        Initialize(stat);
    }

    public void Initialize(Stat stat) {
        this.stat = stat;


        Name.text = stat.name;
        // Shows MAX once the level equals maxStat; otherwise shows the price with group
        // separators.
        Price.text = stat.stat == stat.maxStat ? "MAX" : stat.price.ToString("N0");

        FillContainer(stat.stat, stat.maxStat);
    }

    /// <summary>
    /// Destroys the previous icons, then builds max new ones with the first value of them switched
    /// on. Icons sit 37 units apart starting at x 8 (32 wide plus 5 spacing), so the third icon, i
    /// = 2, lands at x 82.
    /// </summary>
    public void FillContainer(int value, int max) {
        // clear checkboxes first
        foreach (GameObject go in radioButtons) {
            DestroyImmediate(go.gameObject);
        }

        radioButtons.Clear();

        int startPos = 8, spacing = 5, width = 32;

        // and populate with new ones
        for (int i = 0; i < max; ++i) {

            GameObject newRadioButton = null;
            
            if (i < value) {
                newRadioButton = Instantiate(CBOnPrefab, Vector3.zero, Quaternion.identity);
            } else {
                newRadioButton = Instantiate(CBOffPrefab, Vector3.zero, Quaternion.identity);
            }

            newRadioButton.transform.SetParent(StatContainer.transform, false);
            RectTransform containerRect = StatContainer.GetComponent<RectTransform>();
            RectTransform rt = newRadioButton.GetComponent<RectTransform>();

            Vector2 newPos = new Vector3(startPos + (width*i) + spacing*i, 0);
            rt.anchoredPosition = newPos;

            radioButtons.Add(newRadioButton);
        }
    }

    public void OnPointerDown(PointerEventData data) {
        // Presses before Initialize, or with no shop context, are ignored.
        if (stat == null) {
            return;
        }

        if (context == null) {
            return;
        }

        context.source.PlayOneShot(AudMgr.instance.buttonOn);

        // A maxed stat plays the sound but opens no dialog.
        if (stat.stat < stat.maxStat) {
            // # of game points
            if (GMRewrite.GetScore() < stat.price) {
                StartCoroutine(PremiumRefund());
            } else {
                StartCoroutine(TryToBuy());
            }
        }

        data.Use();
    }

    IEnumerator PremiumRefund() {
        context.canChangeCharacter = false;
        YesNoDialog.instance.Initialize("INSUFFICIENT FUNDS\nBUY MORE?", new string[] { "BONES\nSHOP", "CANCEL" }, new _callbacks[] { InAppPurchase, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator TryToBuy() {
        context.canChangeCharacter = false;

        YesNoDialog.instance.Initialize("PURCHASE THIS ITEM?", new string[] { "YES", "NO" }, new _callbacks[] { Buy, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    void InAppPurchase() {
        YesNoDialog.instance.DestroyWindow = true;

        context.ClosePanel(context.panel);

        context.ShowBonesPanel(context.panel);

        context.canChangeCharacter = true;
    }

    void Buy() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;

        GMRewrite.SetScore(GMRewrite.GetScore() - stat.price);

        // Raises the level by one; if the stat restores, currentValue also gains one statValue.
        stat.stat = (stat.stat + 1);

        if (stat.restores) {
            stat.currentValue = (stat.currentValue + stat.statValue);
        }

        context.UpdateReferences();
        context.UpdateScore();

        GMRewrite.SaveGame();
    }

    /// <summary>
    /// Cancel path for both dialogs: it re-allows character changes and closes the window.
    /// </summary>
    void Decline() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;
    }

    public int GetPrice() {
        return stat.price;
    }
}
