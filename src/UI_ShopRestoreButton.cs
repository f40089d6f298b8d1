/*
 * Lets the player refill the current character's Health or Turbo (Stamina), chosen by
 * statToRestore, either for 2000 Bones or by watching an ad. Awake binds the button to
 * AccessoryShop.instance and builds a timer child from TimerPrefab. Update then rewrites that
 * timer each frame from the stat's shortfall and RefillTracker's refill periods. A click checks
 * whether the stat is already full and checks the Bones balance, then opens one of three
 * YesNoDialog prompts whose callbacks apply the refill, deduct Bones and save.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using System;

/// <summary>
/// Represents a restore button on the Shop Panel for either Health or Turbo
/// </summary>
public class UI_ShopRestoreButton : MonoBehaviour, IPointerClickHandler {
    /// <summary>
    /// Selects which stat is refilled, where the timer sits and which RefillTracker periods it
    /// uses.
    /// </summary>
    public enum Restore { HEALTH, TURBO }

    AccessoryShop context;

    /// <summary>
    /// the statistic to restore
    /// </summary>
    public UI_ShopRestoreButton.Restore statToRestore;

    private GameObject timerObj;
    private ShopTimerMaterial timer {
        get {
            if (!timerObj) { return null; }
            return timerObj.GetComponent<ShopTimerMaterial>();
        }
    }

    [SerializeField]
    GameObject TimerPrefab;

    /// <summary>
    /// Price in Bones of one refill, shown in the dialog text and deducted in Buy.
    /// </summary>
    private int value = 2000;

    /// <summary>
    /// Replaces any previous timer with a new one, parented without keeping its world position. It
    /// is placed at x 80 for Health or -80 for Turbo, 125 units down, at 2.5 times scale. If the
    /// prefab has no ShopTimerMaterial, the instance is destroyed at once and timerObj is left as
    /// it was. The timer starts at one full refill period, with MaxText set to FULL.
    /// </summary>
    public void CreateTimer() {
        Destroy(timerObj);
        GameObject newTimer = Instantiate(TimerPrefab);
        newTimer.transform.SetParent(transform, false);
        float posx = statToRestore == Restore.HEALTH ? 80 : -80;
        (newTimer.transform as RectTransform).anchoredPosition = new Vector3(posx, -125);
        (newTimer.transform as RectTransform).localScale = Vector3.one * 2.5f;

        ShopTimerMaterial shopTM = newTimer.GetComponent<ShopTimerMaterial>();
        if (!shopTM) {
            DestroyImmediate(newTimer);
            return;
        }
        shopTM.IsHackFakeTimer = true;
        shopTM.MaxText = "FULL";
        switch (statToRestore) {
            case UI_ShopRestoreButton.Restore.HEALTH:
                shopTM.RequiredTime = RefillTracker.instance.HealthRefillMaxTime;
                shopTM.CurrentTime = RefillTracker.instance.HealthRefillMaxTime;
                break;
            case UI_ShopRestoreButton.Restore.TURBO:
                shopTM.RequiredTime = RefillTracker.instance.StaminaRefillMaxTime;
                shopTM.CurrentTime = RefillTracker.instance.StaminaRefillMaxTime;
                break;
        }
        timerObj = newTimer;
    }

    /// <summary>
    /// Recomputes the remaining time every frame. For Health, each missing point beyond the first
    /// adds one HealthRefillMaxTime to GetEffectiveHealthTime(): max 5 and current 3 give hDiff 2,
    /// so one extra period is added. A zero or negative shortfall shows the timer as full at time
    /// 0.
    /// </summary>
    private void Update() {
        if (timer) {
            switch (statToRestore) {
                case UI_ShopRestoreButton.Restore.HEALTH:
                    float hDiff = GMRewrite.currentCharacter.Health.maxValue - GMRewrite.currentCharacter.Health.currentValue;
                    float hFinalTimeAdd = (hDiff - 1) * RefillTracker.instance.HealthRefillMaxTime;
                    if (hDiff <= 0f) {
                        timer.CurrentTime = 0f;
                        timer.IsFull = true;
                    } else {
                        timer.CurrentTime = RefillTracker.instance.GetEffectiveHealthTime() + hFinalTimeAdd;
                        timer.IsFull = false;
                    }
                    break;
                case UI_ShopRestoreButton.Restore.TURBO:
                    float tDiff = GMRewrite.currentCharacter.Stamina.maxValue - GMRewrite.currentCharacter.Stamina.currentValue;
                    // Turbo shortfall is counted in units of statValue: max 100, current 40 and
                    // statValue 20 give tDiff 3, so two StaminaRefillMaxTime periods are added to
                    // GetEffectiveStaminaTime().
                    tDiff /= GMRewrite.currentCharacter.Stamina.statValue;
                    // we still haven't used a turbo full - add a cycle
                    float tFinalTimeAdd = (tDiff - 1) * RefillTracker.instance.StaminaRefillMaxTime;
                    if (tDiff <= 0f) {
                        timer.CurrentTime = 0f;
                        timer.IsFull = true;
                    } else {
                        timer.CurrentTime = RefillTracker.instance.GetEffectiveStaminaTime() + tFinalTimeAdd;
                        timer.IsFull = false;
                    }
                    break;
            }

            timer.TimerUpdate();
        }
    }

    /// <summary>
    /// The dialogs and Buy dereference context, so AccessoryShop.instance must already be set when
    /// this Awake runs.
    /// </summary>
    void Awake() {
        Initialize(AccessoryShop.instance);
    }

    public void Initialize(AccessoryShop context) {
        this.context = context;
        CreateTimer();
    }

    public void OnPointerClick(PointerEventData eventData) {

        // Mathf.Approximately keeps a value that differs from the maximum only by float rounding
        // from counting as not full; a full stat only gets the at-max message.
        bool atMax = true;
        if (statToRestore == Restore.HEALTH) {
            atMax = Mathf.Approximately(GMRewrite.currentCharacter.Health.currentValue, GMRewrite.currentCharacter.Health.maxValue);
        } else if (statToRestore == Restore.TURBO) {
            atMax = Mathf.Approximately(GMRewrite.currentCharacter.Stamina.currentValue, GMRewrite.currentCharacter.Stamina.maxValue);
        }
        if (!atMax) {
            // A balance below value (2000) goes to the insufficient-funds prompt; exactly 2000 is
            // enough to buy.
            if (GMRewrite.GetScore() < value) {
                StartCoroutine(PremiumRefund());
            } else {
                StartCoroutine(TryToBuy());
            }
        } else {
            StartCoroutine(NotYetUnlocked());
        }

        eventData.Use();
    }

    IEnumerator NotYetUnlocked() {
        YesNoDialog.instance.DestroyWindow = true;

        context.canChangeCharacter = false;

        string statName = statToRestore.ToString().ToUpper();

        YesNoDialog.instance.Initialize(statName + " IS AT MAX VALUE", new string[] { "OKAY" }, new _callbacks[] { Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator TryToBuy() {
        context.canChangeCharacter = false;

        // The ad choice is offered only when AdsWrapper reports an ad ready. The label and
        // callback arrays are kept the same length and order, so each button keeps its action.
        if (AdsWrapper.IsReady()) {
            YesNoDialog.instance.Initialize("SPEND " + value + " BONES TO REFILL OR WATCH AN AD TO REFILL FOR FREE?", new string[] { "BONES", "WATCH AD", "CANCEL" }, new _callbacks[] { Buy, WatchAd, Decline });
        } else {
            YesNoDialog.instance.Initialize("SPEND " + value + " BONES TO REFILL?", new string[] { "BONES", "CANCEL" }, new _callbacks[] { Buy, Decline });
        }

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator PremiumRefund() {
        context.canChangeCharacter = false;
        if (AdsWrapper.IsReady()) {
            YesNoDialog.instance.Initialize("INSUFFICIENT FUNDS!\nBUY BONES OR WATCH AD TO REFILL?", new string[] { "BONES\nSHOP", "WATCH AD", "CANCEL" }, new _callbacks[] { InAppPurchase, WatchAd, Decline });
        } else {
            YesNoDialog.instance.Initialize("INSUFFICIENT FUNDS!\nBUY BONES TO REFILL.", new string[] { "BONES\nSHOP", "CANCEL" }, new _callbacks[] { InAppPurchase, Decline });
        }

        yield return YesNoDialog.instance.ShowDialog();
    }

    /// <summary>
    /// Readiness is checked again because time has passed since the prompt was built. Only a
    /// Finished result refills the stat and saves; Failed and Skipped leave the stat as it was at
    /// no cost.
    /// </summary>
    void WatchAd() {
        YesNoDialog.instance.DestroyWindow = true;

        context.canChangeCharacter = true;

        if (!AdsWrapper.IsReady()) {
            Debug.LogWarning("Advertisement is not ready in call to WatchAd().");
            return;
        }

        AdsWrapper.Show(delegate (ShowResult result) {
            switch (result) {
                case ShowResult.Finished:
                    if (statToRestore == UI_ShopRestoreButton.Restore.HEALTH) {
                        GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
                    } else if (statToRestore == UI_ShopRestoreButton.Restore.TURBO) {
                        GMRewrite.currentCharacter.Stamina.currentValue = GMRewrite.currentCharacter.Stamina.maxValue;
                    }

                    GMRewrite.SaveGame();
                    break;
                case ShowResult.Failed:
                    break;
                case ShowResult.Skipped:
                    break;
            }
        });
    }

    void InAppPurchase() {
        YesNoDialog.instance.DestroyWindow = true;

        context.ClosePanel(context.panel);

        context.ShowBonesPanel(context.panel);

        context.canChangeCharacter = true;
    }

    /// <summary>
    /// Refills the stat to its maximum and charges value Bones without re-checking the balance,
    /// which OnPointerClick checked before offering this prompt.
    /// </summary>
    void Buy() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;

        if (statToRestore == UI_ShopRestoreButton.Restore.HEALTH) {
            GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
        } else if (statToRestore == UI_ShopRestoreButton.Restore.TURBO) {
            GMRewrite.currentCharacter.Stamina.currentValue = GMRewrite.currentCharacter.Stamina.maxValue;
        }

        GMRewrite.SetScore(GMRewrite.GetScore() - value);

        context.UpdateScore();

        GMRewrite.SaveGame();
    }

    /// <summary>
    /// Cancel path for all three prompts.
    /// </summary>
    void Decline() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;
    }
}
