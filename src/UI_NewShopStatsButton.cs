/*
 * A shop entry for one upgradable stat. It shows the stat's name, its price (or "MAX" at the cap)
 * and a fill bar. A click opens a yes/no dialog to buy one level, or, if the score is too low, a
 * dialog leading to the bones panel. Opening either dialog sets the shop's canChangeCharacter to
 * false, and every dialog callback sets it back to true. Buy deducts the price, raises the level,
 * refreshes the shop and saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_NewShopStatsButton : MonoBehaviour, IPointerClickHandler {
	private RectTransform _rt;
	public RectTransform rectTransform { get { if (_rt == null) _rt = GetComponent<RectTransform>(); return _rt; } set { _rt = value; } }
	public Image StatIcon;
	public Text Name;
	public Text Price;
	public Image StatContainer;

	AccessoryShop context;

	/// <summary>
	/// Clicks need this overload, because OnPointerClick returns early when no context has been
	/// set.
	/// </summary>
	public void Initialize (AccessoryShop context, Stat stat)
	{
		this.context = context;
		this.Initialize(stat);
	}

	Stat stat;
	bool restores;

	public void Initialize (Stat stat)
	{
		this.stat = stat;
		Name.text = stat.name;

		// "MAX" appears only when stat equals maxStat exactly.
		Price.text = (stat.stat == stat.maxStat) ? "MAX" : stat.price.ToString("N0");

		FillContainer(stat.stat, stat.maxStat);
	}

	public void FillContainer(int value, int max)
	{
		// Level 3 of a maximum 5 gives a fill of 0.6.
		StatContainer.fillAmount = (float)value / (float)max;
	}

	public void OnPointerClick (PointerEventData data)
	{
		if (stat == null) return;
		if (context == null) return;

		context.source.PlayOneShot(AudMgr.instance.buttonOn);

		// Clicks do nothing while another dialog has canChangeCharacter cleared, or once the stat
		// is at its maximum.
		if (context.canChangeCharacter && stat.stat < stat.maxStat)
		{
			if (GMRewrite.GetScore() < stat.price)
				StartCoroutine(PremiumRefund());
			else
				StartCoroutine(TryToBuy());
		}

		data.Use();
	}

	IEnumerator PremiumRefund()
	{
		context.canChangeCharacter = false;

		YesNoDialog.instance.Initialize("INSUFFICIENT FUNDS\nBUY MORE?", new string[] { "BONES\nSHOP", "CANCEL" }, new _callbacks[] { InAppPurchase, Decline });

		yield return YesNoDialog.instance.ShowDialog();
	}

	IEnumerator TryToBuy()
	{
		context.canChangeCharacter = false;

		YesNoDialog.instance.Initialize("UPGRADE " + stat.name.ToUpper() + "?", new string[] { "YES", "NO" }, new _callbacks[] { Buy, Decline });

		yield return YesNoDialog.instance.ShowDialog();
	}

	void InAppPurchase()
	{
		YesNoDialog.instance.DestroyWindow = true;

		context.ClosePanel(context.panel);
		context.ShowBonesPanel(context.panel);

		context.canChangeCharacter = true;
	}

	void Buy()
	{
		context.canChangeCharacter = true;
		YesNoDialog.instance.DestroyWindow = true;

		GMRewrite.SetScore(GMRewrite.GetScore() - stat.price);

		stat.stat++;

		// For stats marked restores, the current value also rises by one level's statValue.
		if (stat.restores) {
			stat.currentValue += stat.statValue;
		}

		context.UpdateReferences();
		context.UpdateScore();
		GMRewrite.SaveGame();
	}

	void Decline()
	{
		context.canChangeCharacter = true;
		YesNoDialog.instance.DestroyWindow = true;
	}

    public int GetPrice()
    {
        return stat.price;
    }
}
