/*
 * A shop entry for one pack of bones, the score currency. It shows the pack's name, amount and
 * price, and for timed packs keeps a countdown timer child in step with the pack's currentTime.
 * Clicks are accepted only while the shop's canChangeCharacter is set, and for timed packs only
 * once currentTime has run down. A click opens a dialog either to watch an ad or to buy through
 * Purchaser. A finished ad adds the bones and restarts the timer; the purchase callback restarts
 * the timer, refreshes the shop and saves. PremiumBonesUnity holds each pack's data and is
 * configured with chained calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;

public class UI_ShopBonesButton : MonoBehaviour, IPointerClickHandler 
{
	GameObject timerObj;
	/// <summary>
	/// Looks up the component on every access; the result is null while no timer object exists.
	/// </summary>
	private ShopTimerMaterial timer { get { return (timerObj) ? timerObj.GetComponent<ShopTimerMaterial>() : null; } }
	[SerializeField]
	private GameObject TimerPrefab;

	public Image image;
	public Text Name;
	public Text Value;
	public Text Price;

	int value;
	double price;

	PremiumBonesUnity boneUnity;

	AccessoryShop context;

	public void Initialize(AccessoryShop context, PremiumBonesUnity bones)
	{
		boneUnity = bones;

		this.context = context;

		this.value = bones.value;
		this.price = bones.price;

		Name.text = bones.name;
		Value.text = value.ToString("N0");
		// The "C2" format shows the price as currency with two decimals in the current culture.
		Price.text = price.ToString("C2");

		if (bones.timed) CreateTimer();
	}

	void Update()
	{
		if (timer)
		{
			if (boneUnity != null)
			{
				// Copies the pack's remaining time into the timer before it redraws.
				timer.CurrentTime = boneUnity.currentTime;
			}

			timer.TimerUpdate();
		}
	}

	public void CreateTimer()
	{
		// Removes any earlier timer so that repeated calls leave only one.
		Destroy(timerObj);

		GameObject timerObject = Instantiate(TimerPrefab);

		timerObject.transform.SetParent(transform, false);

		(timerObject.transform as RectTransform).anchoredPosition = new Vector3(0, -25, 0);
		(timerObject.transform as RectTransform).localScale = Vector3.one;

		ShopTimerMaterial shopTimer = timerObject.GetComponent<ShopTimerMaterial>();

		// A prefab without ShopTimerMaterial is removed at once, and timerObj is not pointed at
		// it.
		if (!shopTimer) {
			DestroyImmediate(timerObject); 
			return;
		}

		if (boneUnity != null)
		{
			shopTimer.CurrentTime = boneUnity.currentTime;
			shopTimer.RequiredTime = boneUnity.maxTime;
		}

		timerObj = timerObject;
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		context.source.PlayOneShot(AudMgr.instance.buttonOn);
		// A timed pack ignores clicks until its currentTime reaches zero or below.
		if (context.canChangeCharacter && boneUnity != null)
		{
			if(boneUnity.timed)
			{
				if(boneUnity.currentTime <= 0)
				{
					if (boneUnity.adBased)
					{
						StartCoroutine(WatchAnAd());
					}
					else
					{
						StartCoroutine(TryToBuy());
					}
				}
			}
			else if (boneUnity.adBased)
			{
				StartCoroutine(WatchAnAd());
			}
			else
			{
				StartCoroutine(TryToBuy());
			}
		}

		eventData.Use();
	}

	IEnumerator WatchAnAd()
	{
		context.canChangeCharacter = false;

		if (AdsWrapper.IsReady())
		{
			YesNoDialog.instance.Initialize("WATCH AN AD FOR FREE BONES?", new string[] { "OKAY", "NO" }, new _callbacks[] { Ad, Decline });
		}
		else
		{
			// With no ad ready, the dialog offers only OKAY, which runs Decline to release the
			// shop.
			YesNoDialog.instance.Initialize("ADS ARE CURRENTLY UNAVAILABLE.", new string[] { "OKAY" },
												new _callbacks[] { Decline });
		}
		yield return YesNoDialog.instance.ShowDialog();
	}

	void Ad ()
    {
		YesNoDialog.instance.DestroyWindow = true;

        if (AdsWrapper.IsReady())
        {
            AdsWrapper.Show(result =>
            {
                context.canChangeCharacter = true;
                // Only a finished view pays out. Other results still re-enable the shop and
                // refresh the score.
                if (result == ShowResult.Finished)
                {
                    GMRewrite.freeBonesCount++;
                    GMRewrite.SetScore(GMRewrite.GetScore() + value);
                    boneUnity.currentTime = boneUnity.maxTime;
                    context.UpdateReferences();
                }
                context.UpdateScore();
            });
        }
	}

	IEnumerator TryToBuy()
	{
		context.canChangeCharacter = false;

		YesNoDialog.instance.Initialize("PURCHASE\r\n" + boneUnity.name.ToUpper() + "?", new string[] { "YES", "NO" }, new _callbacks[] { BuyUnity, Decline });

		yield return YesNoDialog.instance.ShowDialog();
	}

	void BuyUnity()
	{
		context.canChangeCharacter = true;
		YesNoDialog.instance.DestroyWindow = true;

		// A NullReferenceException from the purchase call is logged and handled as a failed
		// purchase.
		try
		{
			System.Action<bool> callback = BuyUnityCompleted;

			Purchaser.instance.BuyConsumable(boneUnity.GetPack(), callback);
		}
		catch (System.NullReferenceException e)
		{
			Debug.LogWarning(e);
			BuyUnityCompleted(false);
		}
	}

	void BuyUnityCompleted(bool success)
	{
		Debug.Log ("Callback going through " + success);

        // Runs the same way on success and on failure: the timer restarts, the shop refreshes and
        // the game saves.
        boneUnity.currentTime = boneUnity.maxTime;
        context.UpdateScore();
		context.UpdateReferences();

		GMRewrite.SaveGame();
	}

	void Decline()
	{
		context.canChangeCharacter = true;
		YesNoDialog.instance.DestroyWindow = true;
	}
}

/// <summary>
/// Data for one bones pack. SetPack, IsTimed and AdBased return the same instance so they can be
/// chained.
/// </summary>
public class PremiumBonesUnity
{
	public string name;
	public int value;
	public double price;
	public float currentTime;
	public float maxTime;
	public bool timed;
	public bool adBased;

	Purchaser.LanrilorConsumable pack;

	public PremiumBonesUnity()
	{
		name = string.Empty;
		value = 0;
		price = 0.0;
		maxTime = 0f;
		timed = false;
	}

	public PremiumBonesUnity(string name, int value, double price) : this() {
		this.name = name;
		this.value = value;
		this.price = price;
	}

	public PremiumBonesUnity SetPack(ref Purchaser.LanrilorConsumable pack)
	{
		this.pack = pack;
		return this;
	}

	public Purchaser.LanrilorConsumable GetPack()
	{
		return pack;
	}

	/// <summary>
	/// Marks the pack as timed and starts it with the full time remaining.
	/// </summary>
	public PremiumBonesUnity IsTimed(float time)
	{
		timed = true;
		maxTime = time;
		currentTime = time;
		return this;
	}

	public PremiumBonesUnity AdBased (bool b)
	{
		adBased = b;
		return this;
	}

	/// <summary>
	/// Counts down by frame time while positive and may end slightly below zero; the click check
	/// treats any value of zero or less as ready.
	/// </summary>
	public void Update()
	{
		if (currentTime > 0)
		{
			currentTime -= Time.deltaTime;
		}
	}
}
