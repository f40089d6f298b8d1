/*
 * A shop entry for one accessory of the current character. It shows the accessory's image and
 * name, plus either its price or an EQUIP/UNEQUIP label. A click equips or unequips an owned item,
 * or starts a purchase. Purchases go through a yes/no dialog; the shop's canChangeCharacter is
 * false while it is open, and each callback restores it. Equipping writes the ID into the
 * character's hat or shirt slot, removes worn items listed in incompatibleIDs, applies the new
 * object and refreshes the shop. A slot value of -1 means nothing is worn there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_ShopAccessoryButton : MonoBehaviour, IPointerClickHandler 
{
	public Image Image;
	public Text Name;
	public Text Price;

	public Accessory accessory;

	AccessoryShop context;

	int price;

	public void Initialize(AccessoryShop context, Accessory accessory, int ID, bool equipped)
	{
		this.context = context;
		this.accessory = accessory;
		// The equipped state comes from the caller and is written onto the accessory object.
		this.accessory.equipped = equipped;
		this.name = accessory.name;

		price = accessory.price;

		Entity currentEntity = GMRewrite.currentCharacter;
		// The sprite comes from the accessory looked up by the character's ID and the ID argument.
		Image.sprite = GMRewrite.GetAccessoryByID(currentEntity.GetEntityID(), ID).image;

		Name.text = accessory.name;

		if (accessory.purchased)
		{
			if (accessory.equipped)
			{
				SetText("UNEQUIP");
			}
			else
			{
				SetText("EQUIP");
			}
		}
		else
		{
			SetText(price.ToString("N0"));
		}
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		context.source.PlayOneShot(AudMgr.instance.buttonOn);
		// Owned items toggle without checking canChangeCharacter; only buying checks it.
		if (accessory.purchased)
		{
			if (accessory.equipped)
			{
				Unequip();
			}
			else
			{
				Equip();
			}
		}
		else
		{
			if (context.canChangeCharacter) {
				if (GMRewrite.GetScore() < price)
					StartCoroutine(PremiumRefund());
				else
					StartCoroutine(TryToBuy());
			}
		}

		eventData.Use();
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

		YesNoDialog.instance.Initialize("PURCHASE\r\n" + accessory.name.ToUpper() + "?", new string[] { "YES", "NO" }, new _callbacks[] { Buy, Decline });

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

		GMRewrite.SetScore(GMRewrite.GetScore() - price);

		Entity currentEntity = GMRewrite.currentCharacter;

		// Fills the slot of the item's type, so the save below already holds it.
		if (accessory.type == Accessory.AccessoryType.SHIRT) currentEntity.equippedShirt = accessory.ID; else currentEntity.equippedAccessory = accessory.ID;

		// Marks the stored record for this character as purchased; Equip then applies the item.
		GMRewrite.GetAccessoryDataByID(currentEntity.GetEntityID(), accessory.ID).purchased = true;

		Equip();

		GMRewrite.SaveGame();

		context.UpdateScore();
	}

	void Decline()
	{
		context.canChangeCharacter = true;
		YesNoDialog.instance.DestroyWindow = true;
	}

	public void Equip()
	{
		Entity currentEntity = GMRewrite.currentCharacter;

		AccessoryMB amb = GMRewrite.GetAccessoryByID(currentEntity.GetEntityID(), accessory.ID);

		// Uses the type from the looked-up record. Types other than HAT and SHIRT leave both slots
		// unchanged.
		switch (amb.accessory.type)
		{
		case Accessory.AccessoryType.HAT:
			currentEntity.equippedAccessory = accessory.ID;
				break;
		case Accessory.AccessoryType.SHIRT:
			currentEntity.equippedShirt = accessory.ID;
			break;
		}

		CheckForIDConflicts(currentEntity);

		GMRewrite.ApplyAccessory(currentEntity, amb.gameObject, accessory.type);
		accessory.equipped = true;

		context.UpdateReferences();
	}

	/// <summary>
	/// For every worn accessory of this character whose ID appears in incompatibleIDs, that
	/// accessory is unequipped first.
	/// </summary>
	void CheckForIDConflicts(Entity e)
	{
		for (int i = 0; i < GMRewrite.accessories[e.GetEntityID()].Length; i++)
		{
			for (int j = 0; j < accessory.incompatibleIDs.Length; j++)
			{
				int incompatableIDItem = accessory.incompatibleIDs[j];

				// An ID counts only if it exists among this character's records and sits in one of
				// the two slots. Once the first match has cleared its slot to -1, the slot check
				// fails for it.
				if (GMRewrite.GetAccessoryData(e.GetEntityID(), i).ID == incompatableIDItem && (incompatableIDItem == e.equippedAccessory || incompatableIDItem == e.equippedShirt))
				{
					UnequipByID(e, incompatableIDItem);
				}
			}
		}
	}

	void UnequipByID(Entity e, int accessoryID)
	{
		AccessoryMB amb = GMRewrite.GetAccessoryByID(e.GetEntityID(), accessoryID);

		switch (amb.accessory.type)
		{
		case Accessory.AccessoryType.HAT:
			e.equippedAccessory = -1;
			break;
		case Accessory.AccessoryType.SHIRT:
			e.equippedShirt = -1;
			break;
		}

		// Removes the worn object of that type from the current character.
		GMRewrite.DestroyCurrentAccessory(GMRewrite.currentCharacter, amb.accessory.type);

		amb.accessory.equipped = false;

		context.UpdateReferences();
	}

	public void Unequip()
	{
		Entity currentEntity = GMRewrite.currentCharacter;

		switch (accessory.type)
		{
		case Accessory.AccessoryType.HAT:
			currentEntity.equippedAccessory = -1;
			break;
		case Accessory.AccessoryType.SHIRT:
			currentEntity.equippedShirt = -1;
			break;
		}

		// Uses this button's own accessory type to choose which worn object to remove.
		GMRewrite.DestroyCurrentAccessory(GMRewrite.currentCharacter, accessory.type);
		accessory.equipped = false;

		context.UpdateReferences();
	}

	public void SetText(string text)
	{
		Price.text = text;
	}
}
