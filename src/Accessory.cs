/*
 * Serializable shop item data for a hat or shirt, with price, purchase and equip state, and the
 * IDs it conflicts with; both setters return the same object, so calls chain after the
 * constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class Accessory{

	public enum AccessoryType{
		HAT = 0,
		SHIRT = 1,
	}

	public AccessoryType type;
	public int ID;
	public string name;
	public int price;
	public bool purchased;
	public bool equipped {get;set;}

	public int[] incompatibleIDs;

	public Accessory(int ID = 0, string name = "default", int price = 2500, bool purchased = false){
		this.ID = ID;
		this.name = name;
		this.price = price;
		this.purchased = purchased;
	}

	public Accessory SetAccessoryType(AccessoryType type){
		this.type = type;
		return this;
	}

	public Accessory SetIncompatibilities(int[] IDs){
		incompatibleIDs = IDs;
		return this;
	}


}
