/*
 * Shows one dog in the shop that is bought with in-game Bones. OnEnable reads the dog's unlocked
 * and purchased flags from GMRewrite by dogID and picks the Animator state. A click then either
 * invokes OnClick for an owned dog or opens a YesNoDialog through one of the coroutines. Each
 * dialog sets AccessoryShop.canChangeCharacter to false, and every callback passed to it (Buy,
 * Decline, InAppPurchase) sets it back to true and flags the dialog window for destruction.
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
public class UI_ShopDogButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler  {

    public GameObject LockIcon;
    /// <summary>
    /// Cached copy of the dog's unlocked flag, refreshed in OnEnable; the LockIcon is shown
    /// whenever it is false.
    /// </summary>
    bool _unlocked = true;
    private bool _interactible;
    /// <summary>
    /// True only when the dog is purchased (set in OnEnable and Buy); it gates the hover and press
    /// animations and decides whether a click invokes OnClick or starts the buy flow.
    /// </summary>
    public bool Interactible {
        get { return _interactible; }
        set {
            _interactible = value;
        }
    }

    /// <summary>
    /// Cost in Bones, compared with GMRewrite.GetScore() on click and subtracted from it in Buy.
    /// </summary>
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

    /// <summary>
    /// Maps the two flags to one trigger: a locked dog gets Locked whatever its purchase flag, an
    /// unlocked but unbought dog gets Disabled, and an unlocked, bought dog gets Normal.
    /// </summary>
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
    /// Runs every time the button is enabled, so reopening the shop picks up changes made to the
    /// GMRewrite lists while the button was hidden.
    /// </summary>
    private void OnEnable() {
        // A negative dogID is never used as an index; that button is shown as a locked,
        // non-interactible entry instead.
        if (dogID >= 0) {
            _unlocked = GMRewrite.unlockedCharacters[dogID];
            LockIcon.SetActive(!_unlocked);

            Interactible = GMRewrite.purchasedCharacters[dogID];

            SetAnimationState(_unlocked, Interactible);
        } else {
            _unlocked = false;
            LockIcon.SetActive(!_unlocked);

            Interactible = false;

            SetAnimationState(_unlocked, Interactible);
        }
    }

    /// <summary>
    /// Plays Pressed only for owned dogs, but marks the event as used in both cases.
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

    public void OnPointerClick(PointerEventData eventData) {
        // Negative IDs cannot index the GMRewrite lists, so they only get the not-unlocked
        // message.
        if (dogID < 0) {
            StartCoroutine(NotYetUnlocked());
            eventData.Use();
            return;
        }
        // An owned dog only fires OnClick, and the purchased flag is read again from the current
        // list rather than trusted from OnEnable.
        if (_interactible) {
            if (GMRewrite.purchasedCharacters[dogID]) {
                OnClick.Invoke();
            }
        } else {
            // check if we have unlocked this dog yet
            if (!GMRewrite.unlockedCharacters[dogID]) {
                // tell user
                StartCoroutine(NotYetUnlocked());
            } else if (!GMRewrite.purchasedCharacters[dogID]) {
                // # of game points
                if (GMRewrite.GetScore() < DogPrice) {
                    // Not enough Bones, so the Bones shop is offered instead. For example, a score
                    // of 9,000 against a DogPrice of 10,000 lands here, while a score of exactly
                    // 10,000 goes to TryToBuy.
                    StartCoroutine(PremiumRefund());
                } else {
                    StartCoroutine(TryToBuy());
                }
            }
        }

        eventData.Use();
    }

    /// <summary>
    /// Resolves AccessoryShop.instance on first use and keeps it, so the shop singleton must exist
    /// before the first dialog opens.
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

        // N0 adds group separators and no decimals, so a DogPrice of 25000 prints as 25,000 under
        // an English culture; the whole message is upper-cased before display.
        string insuf = dogName + " costs " + DogPrice.ToString("N0") + " Bones" + "\nBUY MORE?";

        YesNoDialog.instance.Initialize(insuf.ToUpper(), new string[] { "BONES\nSHOP", "CANCEL" }, new _callbacks[] { InAppPurchase, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    IEnumerator TryToBuy() {
        context.ClosePanel(context.panel);

        context.canChangeCharacter = false;

        string dogName = GMRewrite.availableCharacters[dogID].EntityName;

        YesNoDialog.instance.Initialize("PURCHASE " + dogName.ToUpper() + "?\n" + DogPrice.ToString("N0") + " BONES", new string[] { "YES", "NO" }, new _callbacks[] { Buy, Decline });

        yield return YesNoDialog.instance.ShowDialog();
    }

    void InAppPurchase() {
        YesNoDialog.instance.DestroyWindow = true;

        context.ClosePanel(context.panel);

        context.ShowBonesPanel(context.panel);

        context.canChangeCharacter = true;
    }

    /// <summary>
    /// Runs from the YES button of TryToBuy; the balance was checked at click time, not here.
    /// </summary>
    void Buy() {
        YesNoDialog.instance.DestroyWindow = true;

        context.canChangeCharacter = true;

        // Deducts the price, marks the dog owned, makes it the current character, refreshes the
        // shop and saves, in that order.
        GMRewrite.SetScore(GMRewrite.GetScore() - DogPrice);

        GMRewrite.purchasedCharacters[dogID] = true;
        Interactible = GMRewrite.purchasedCharacters[dogID];
        context.ChangeCharacter(dogID);

        context.UpdateReferences();
        context.UpdateScore();

        GMRewrite.SaveGame();

        // Grants an achievement only for the listed dog IDs; any other ID grants none.
        if (dogID == 0) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_0");
        } else if (dogID == 1) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_1");
        } else if (dogID == 2) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_2");
        } else if (dogID == 3) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_3");
        } else if (dogID == 4) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_4");
        } else if (dogID == 6) {
            SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_6");
        }
    }

    /// <summary>
    /// Cancel path shared by every dialog here: it re-allows character changes and closes the
    /// window.
    /// </summary>
    void Decline() {
        context.canChangeCharacter = true;

        YesNoDialog.instance.DestroyWindow = true;
    }

    /// <summary>
    /// Hover animations run only for owned dogs, so locked and disabled entries keep their Locked
    /// or Disabled look.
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
