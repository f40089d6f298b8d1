/*
 * Shows a dog that is sold for real money through the store rather than for Bones. OnEnable makes
 * the button interactible exactly when GMRewrite marks the dog unlocked. A click on a locked dog
 * opens a confirmation whose YES calls BuyUnity, which asks Purchaser for the store product and
 * passes BuyUnityCompleted as the result callback. That callback re-reads the GMRewrite lists,
 * switches to the dog if it is now unlocked, and saves. As with the Bones buttons,
 * canChangeCharacter is cleared while a dialog is up and set again when it closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Represents a dog in the Shop Panel for purchase/unlocking
/// BUYING DOG = spending GMRewrite.score 
/// </summary>
public class UI_ShopPremiumDogButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

    public GameObject LockIcon;
    bool _unlocked = true;
    private bool _interactible;
    public bool Interactible {
        get { return _interactible; }
        set {
            _interactible = value;
        }
    }

    public int DogPrice;

    /// <summary>
    /// the index of this dog/character in the GMRewrite AvailableCharacters list
    /// 
    /// same index is also used in the GMRewrite's PurchasedCharacters and UnlockedCharacter lists
    /// </summary>
    public int dogID;
    private Animator _anim;

    public UnityEvent OnClick;

    private AccessoryShop _context;

    public Animator anim {
        get {
            if (_anim == null) {
                _anim = GetComponent<Animator>();
            }

            return _anim;
        }
    }

    void SetAnimationState(bool unlocked, bool purchased) {
        if (!unlocked) {
            anim.SetTrigger("Locked");
            return;
        }

        if (unlocked && !purchased) {
            anim.SetTrigger("Disabled");
            return;
        }

        if (unlocked && purchased) {
            anim.SetTrigger("Normal");
        }
    }

    /// <summary>
    /// Unlike the Bones dog button, interactibility here follows the unlocked flag, not the
    /// purchased one, and neither the lock icon nor the animation state is touched.
    /// </summary>
    private void OnEnable() {

        _unlocked = GMRewrite.unlockedCharacters[dogID];
        Interactible = _unlocked;

    }

    /// <summary>
    /// Pressed plays only when the button is interactible; the event is marked used either way.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        // only change the state if theres an actual animation
        if (_interactible) {
            anim.SetTrigger("Pressed");
        }

        eventData.Use();

    }

    public void OnPointerUp(PointerEventData eventData) {
        // do nothing
    }

    /// <summary>
    /// Because OnEnable copies _unlocked into Interactible, an unlocked dog invokes OnClick only if
    /// it is also purchased, and a locked dog opens the store prompt. The inner else (unlocked but
    /// not interactible) invokes OnClick without checking the purchase flag.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if (_interactible) {
            if (GMRewrite.purchasedCharacters[dogID]) {
                OnClick.Invoke();
            }
        } else {
            // check if we have unlocked this dog yet
            if (!_unlocked) {
                StartCoroutine(TryToBuy());
            } else {
                OnClick.Invoke();
            }
        }

        eventData.Use();

    }

    /// <summary>
    /// Resolves AccessoryShop.instance on first use and caches it.
    /// </summary>
    public AccessoryShop context {
        get {
            if (_context == null) {
                _context = AccessoryShop.instance;
            }

            return _context;
        }
    }

    IEnumerator NotYetUnlocked() {
        YesNoDialog.instance.DestroyWindow = true;

        context.canChangeCharacter = false;

        YesNoDialog.instance.Initialize("NOT YET UNLOCKED", new string[] { "OKAY" }, new _callbacks[] { Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator PremiumRefund() {
        context.canChangeCharacter = false;

        string dogName = GMRewrite.availableCharacters[dogID].EntityName;

        string insuf = dogName + " costs " + DogPrice + "Bones" + "\nBUY MORE?";

        YesNoDialog.instance.Initialize(insuf.ToUpper(), new string[] { "BONES\nSHOP", "CANCEL" }, new _callbacks[] { InAppPurchase, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator TryToBuy() {
        context.ClosePanel(context.panel);

        context.canChangeCharacter = false;

        string dogName = GMRewrite.availableCharacters[dogID].EntityName;

        // The price in this prompt is its own text; DogPrice is not read here.
        YesNoDialog.instance.Initialize("PURCHASE " + dogName.ToUpper() + " FOR 25,000 BONES?", new string[] { "YES", "NO" }, new _callbacks[] { BuyUnity, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    void InAppPurchase() {
        YesNoDialog.instance.DestroyWindow = true;

        context.ClosePanel(context.panel);

        context.ShowBonesPanel(context.panel);

        context.canChangeCharacter = true;
    }

    void Buy() {
        YesNoDialog.instance.DestroyWindow = true;

        context.canChangeCharacter = true;

        GMRewrite.SetScore(GMRewrite.GetScore() - DogPrice);

        GMRewrite.purchasedCharacters[dogID] = true;

        Interactible = GMRewrite.purchasedCharacters[dogID];

        context.ChangeCharacter(dogID);

        context.UpdateReferences();
        context.UpdateScore();

        GMRewrite.SaveGame();
    }

    /// <summary>
    /// Closes the dialog and restores character changes before the store call. An exception thrown
    /// by BuyProductID is caught here, so it does not escape the dialog callback.
    /// </summary>
    void BuyUnity() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;

        try {
            Purchaser.instance.BuyProductID("Sgtfrank", BuyUnityCompleted);
        } catch {

        }
    }

    /// <summary>
    /// Decides from GMRewrite.unlockedCharacters rather than from the success argument. If the dog
    /// is unlocked, the button becomes interactible according to purchasedCharacters, the dog is
    /// selected and the shop is refreshed. SaveGame runs in both cases.
    /// </summary>
    void BuyUnityCompleted(bool success) {
        if (GMRewrite.unlockedCharacters[dogID]) {
            Interactible = GMRewrite.purchasedCharacters[dogID];

            context.ChangeCharacter(dogID);

            context.UpdateReferences();
            context.UpdateScore();
        }

        GMRewrite.SaveGame();
    }

    void Decline() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;
    }

    /// <summary>
    /// Hover animations run only while the button is interactible.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        if (_interactible) {
            anim.SetTrigger("Highlighted");
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (_interactible) {
            anim.SetTrigger("Normal");
        }
    }
}
