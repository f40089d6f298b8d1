/*
 * Drives the in-game shop screen: it fills one scrolling panel with bone-pack, stat or accessory
 * buttons, moves the current character onto a display pedestal and back, and swaps scene objects
 * when the shop opens or closes. Each Show*Panel call destroys every existing button list and
 * builds one fresh list through GenerateGenericList, and canShowPanel blocks another panel until
 * ClosePanel runs. AlignCharacter stores the active control method in movementMode, and
 * RestoreCharacter hands it back to GMRewrite when ExitShop leaves the shop. The static bones
 * array is shared by every shop, and GetBoneTimes and SetBoneTimes copy its per-pack timers in
 * array order.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class AccessoryShop : MonoBehaviour {
	/// <summary>
	/// Finds the scene's shop lazily when Awake hasn't set it yet; OnDestroy clears it so the next
	/// access searches again.
	/// </summary>
	public static AccessoryShop instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType<AccessoryShop>();
			}
			return _instance;
		}
	}
	private static AccessoryShop _instance;
	
	/// <summary>
	/// Set to false while a panel is shown, so further Show*Panel calls do nothing until ClosePanel
	/// or RestoreCharacter sets it back to true.
	/// </summary>
	public bool canShowPanel = true;
	public bool canChangeCharacter = true;
	
	private AudioSource _src;
	public AudioSource source {
		get {
			if(_src == null)
				_src = GetComponent<AudioSource>();
			return _src;
		}
		set {
			_src = value;
		}
	}
	
	/// <summary>
	/// Entry 0 is the ad-based booster, and GenerateBonesList drops the first entry once
	/// GMRewrite.freeBonesCount reaches 20, so its place at the front matters.
	/// </summary>
	public static PremiumBonesUnity[] bones = new PremiumBonesUnity[] {
		new PremiumBonesUnity("Free Bone Booster", 600, 0).AdBased(true).IsTimed(0f).SetPack(ref Purchaser.bones200),
		new PremiumBonesUnity("Bronze Bone Pack", 10000, 0.99d).SetPack(ref Purchaser.bones2500),
		new PremiumBonesUnity("Silver Bone Pack", 25000, 1.99d).SetPack(ref Purchaser.bones5250),
		new PremiumBonesUnity("Gold Bone Pack", 40000, 2.99d).SetPack(ref Purchaser.bones8250),
		new PremiumBonesUnity("Platinum Bone Pack", 500000, 4.99d).SetPack(ref Purchaser.bones11500)
	};
	
	public bool isEnabled { get; private set; }
	
	/// <summary>
	/// Control method saved by AlignCharacter and handed back by RestoreCharacter; -1 means none is
	/// saved.
	/// </summary>
	int movementMode = -1;
	
	int ItemHorizontalOffset = -5;
	int ItemMargin = 16;
	int ItemHeight = 128;
	
	public UI_ShopPanel panel;
	public GameObject DogPedestal;
	public GameObject Exit;
	[SerializeField] GameObject accessoryItemPrefab;
	[SerializeField] GameObject statItemPrefab;
	[SerializeField] GameObject bonesItemPrefab;
	public GameObject[] EnableThese;
	public GameObject[] DisableThese;
	public Text ScoreDisplay;
	public AudioClip buttonSound;
	UI_NewShopStatsButton[] StatsList;
	UI_ShopAccessoryButton[] AccessoriesList;
	UI_ShopBonesButton[] BonesList;
	
	
	void Awake () {
		if(_instance == null)
			_instance = this;
	}
	
	void OnDestroy() {
		_instance = null;
	}
	
	void Start() {
		UpdateScore();
	}
	
	/// <summary>
	/// The refill only happens when the ad plays to the end; a skipped or failed ad, or one that
	/// isn't ready, changes nothing.
	/// </summary>
	public void ShowHealthAd() {
		if(AdsWrapper.IsReady()) {
			AdsWrapper.Show((ShowResult result) => {
				if(result == ShowResult.Finished) {
					GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
					Debug.Log("Health Regen");
				}
			});
		}
	}
	
	public void ShowStaminaAd() {
		if(AdsWrapper.IsReady()) {
			AdsWrapper.Show((ShowResult result) => {
				if(result == ShowResult.Finished) {
					GMRewrite.currentCharacter.Stamina.currentValue = GMRewrite.currentCharacter.Stamina.maxValue;
					Debug.Log("Stamina Regen");
				}
			});
		}
	}
	
	/// <summary>
	/// The panel argument only supplies the title and animation; the buttons go into the serialized
	/// panel's container through GenerateGenericList.
	/// </summary>
	public void ShowBonesPanel(UI_ShopPanel panel) {
		if(canShowPanel) {
			panel.title.text = "BONES";
			panel.anim.SetTrigger("SlideIn");
			
			DestroyGenericList<UI_ShopAccessoryButton>(ref AccessoriesList);
			DestroyGenericList<UI_ShopBonesButton>(ref BonesList);
			DestroyGenericList<UI_NewShopStatsButton>(ref StatsList);
			GenerateBonesList(this, GMRewrite.currentCharacter);
			
			canShowPanel = false;
		}
	}
	
	public void ShowStatsPanel(UI_ShopPanel panel) {
		if(canShowPanel) {
			panel.title.text = GMRewrite.currentCharacter.EntityName.ToUpper();
			panel.anim.SetTrigger("SlideIn");
			
			DestroyGenericList<UI_ShopAccessoryButton>(ref AccessoriesList);
			DestroyGenericList<UI_ShopBonesButton>(ref BonesList);
			DestroyGenericList<UI_NewShopStatsButton>(ref StatsList);
			GenerateStatsList(this, GMRewrite.currentCharacter);
			
			canShowPanel = false;
		}
	}
	
	public void ShowAccessoriesPanel(UI_ShopPanel panel) {
		if(canShowPanel) {
			panel.title.text = "ACCESSORIES";
			panel.anim.SetTrigger("SlideIn");
			
			DestroyGenericList<UI_ShopAccessoryButton>(ref AccessoriesList);
			DestroyGenericList<UI_ShopBonesButton>(ref BonesList);
			DestroyGenericList<UI_NewShopStatsButton>(ref StatsList);
			GenerateAccessoriesList(this, GMRewrite.currentCharacter);
			
			canShowPanel = false;
		}
	}
	
	public void ClosePanel(UI_ShopPanel panel) {
		source.PlayOneShot(buttonSound);
		panel.anim.SetTrigger("SlideOut");
		canShowPanel = true;
	}
	
	public void ChangeCharacter(int id) {
		StartCoroutine(change(id));
	}
	
	/// <summary>
	/// Nothing happens while canChangeCharacter is false. Each step waits for the end of a frame,
	/// so moving the old character to Exit, switching characters, aligning the new one and clearing
	/// the lists happen on successive frames.
	/// </summary>
	IEnumerator change(int id) {
		if(canChangeCharacter) {
			Entity e = GMRewrite.currentCharacter;
			e.transform.SetParent(null);
			
			yield return new WaitForEndOfFrame();
			
			e.transform.position = Exit.transform.position;
			e.transform.rotation = Exit.transform.rotation;
			e.Speed.currentValue = 0;
			
			yield return new WaitForEndOfFrame();
			
			// From here e is the newly selected character, which is the one placed on the
			// pedestal.
			e = GMRewrite.ChangeCharacter(id);
			
			yield return new WaitForEndOfFrame();
			
			AlignCharacter(e);
			
			yield return new WaitForEndOfFrame();

			 DestroyGenericList<UI_ShopAccessoryButton>(ref AccessoriesList);
			 DestroyGenericList<UI_ShopBonesButton>(ref BonesList);
			 DestroyGenericList<UI_NewShopStatsButton>(ref StatsList);
			ClosePanel(panel);
		}
	}
	
	/// <summary>
	/// Only the character and its direct children take the pedestal's layer; deeper descendants
	/// keep their own layer.
	/// </summary>
	public void AlignCharacter(Entity e) {
		movementMode = GMRewrite._controlMethod;
		
		e.SetMovement(MovementBase.CreateIdle(false));
		e.gameObject.layer = DogPedestal.layer;
		foreach(Transform t in e.transform)
			t.gameObject.layer = DogPedestal.layer;
		
		Quaternion pedestalRotation = DogPedestal.transform.rotation;
		Quaternion rotate = Quaternion.AngleAxis(180, Vector3.up);
		
		// The pedestal is turned to a fixed 180° about up while the character is parented and
		// placed, and its own rotation is put back at the end, so the character is left turned
		// 180° in the pedestal's local space.
		DogPedestal.transform.rotation = rotate;
		e.transform.SetParent(DogPedestal.transform, false);
		e.transform.localPosition = Vector3.zero;
		e.transform.localRotation = rotate;
		// Setting params
		e.Speed.currentValue = 0;
		e.anim.SetTrigger("ResetAnimations");
		
		DogPedestal.transform.rotation = pedestalRotation;
	}
	
	/// <summary>
	/// Every available character, not just e, goes back to the Player layer (direct children too)
	/// and to the Exit pose with zero speed.
	/// </summary>
	public void RestoreCharacter(Entity e) {
		canShowPanel = true;
		canChangeCharacter = true;
		for(int i = 0; i < GMRewrite.availableCharacters.Length; i++) {
			Entity ent = GMRewrite.availableCharacters[i];
			
			ent.gameObject.layer = LayerMask.NameToLayer("Player");
			foreach(Transform t in ent.transform)
				t.gameObject.layer = LayerMask.NameToLayer("Player");
			
			ent.transform.SetParent(null);
			
			ent.transform.position = Exit.transform.position;
			ent.transform.rotation = Exit.transform.rotation;
			ent.Speed.currentValue = 0;
		}

		// This passes -1 if AlignCharacter hasn't run since the previous restore.
		GMRewrite.ChangeControlMethod(movementMode);
		movementMode = -1;
		e.canMove = true;
	}
	
	/// <summary>
	/// EnableThese follow b and DisableThese take the opposite, so true shows one set and hides the
	/// other.
	/// </summary>
	public void ToggleEnabled(bool b) {
		foreach(GameObject go in EnableThese)
			go.SetActive(b);
		foreach(GameObject go in DisableThese)
			go.SetActive(!b);
		
		UpdateScore();
		isEnabled = b;
	}
	
	public void ExitShop() {
		YesNoDialog.instance.DestroyWindow = true;
		RestoreCharacter(GMRewrite.currentCharacter);
		AudMgr.PlayBGM(AudMgr.instance.FreeroamMusic);
		ToggleEnabled(false);
	}
	
	/// <summary>
	/// Accessory buttons are updated in place, while stats and bones lists, if shown, are destroyed
	/// and rebuilt from current data.
	/// </summary>
	public void UpdateReferences() {
		
		if(AccessoriesList != null) {
			foreach(UI_ShopAccessoryButton accessory in AccessoriesList) {
				if(accessory.accessory.purchased) {
					int accID = 0;
					// Only HAT and SHIRT have an equipped slot here; any other type compares
					// against 0.
					switch(accessory.accessory.type) {
						case Accessory.AccessoryType.HAT:
							accID = GMRewrite.currentCharacter.equippedAccessory;
							break;
						case Accessory.AccessoryType.SHIRT:
							accID = GMRewrite.currentCharacter.equippedShirt;
							break;
					}
					if(accessory.accessory.ID == accID) {
						accessory.accessory.equipped = true;
						accessory.SetText("UNEQUIP");
					}
					else {
						accessory.SetText("EQUIP");
						accessory.accessory.equipped = false;
					}
				}
				else
					accessory.accessory.equipped = false;
			}
		}
		
		if(StatsList != null) {
			DestroyGenericList<UI_NewShopStatsButton>(ref StatsList);
			GenerateStatsList();
		}
		
		if(BonesList != null) {
			DestroyGenericList<UI_ShopBonesButton>(ref BonesList);
			GenerateBonesList();
		}
		
		UpdateScore();
	}
	
	public void UpdateScore() {
		// "N0" adds group separators and drops decimals, so 1234567 shows as 1,234,567 under an
		// English culture.
		ScoreDisplay.text = GMRewrite.GetScore().ToString("N0");
	}
	
	T[] GenerateGenericList<T>(GameObject prefab, int length, AccessoryShop shop, Entity character) where T:Component {
		
		T[] result = new T[length];
		Vector2 panelSize = shop.panel.container.sizeDelta;
		// For length 5 the container height becomes 16 + 128*6 + 16 + 6 + 16 = 822, which is room
		// for one item more than are placed.
		panelSize.y = (ItemMargin + (ItemHeight) * (length + 1) + ItemMargin) + (length + 1) + ItemMargin;
		shop.panel.container.sizeDelta = panelSize;
		for(int i = 0; i < length; i++) {
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
			go.transform.SetParent(shop.panel.container, false);
			// Items stack downward from the top: with ItemMargin 16 and ItemHeight 128, item i
			// sits at y = -8 - 144*i, so item 2 is at -296, and each item is shifted 5 units left.
			Vector3 pos = new Vector3(ItemHorizontalOffset, -(ItemMargin / 2) - ItemHeight * i - ItemMargin * i, 0);
			((RectTransform)go.transform).anchoredPosition = pos;
			result[i] = go.GetComponent<T>();
		}
		
		return result;
	}

	public static float[] GetBoneTimes() {
		float[] times = new float[bones.Length];
		for(int i = 0; i < bones.Length; i++) {
			times[i] = bones[i].currentTime;
		}
		return times;
	}

	/// <summary>
	/// times needs at least bones.Length entries, in the order GetBoneTimes produces.
	/// </summary>
	public static void SetBoneTimes(float[] times) {
		for(int i = 0; i < bones.Length; i++) {
			bones[i].currentTime = times[i];
		}
	}
	
	public void GenerateBonesList(AccessoryShop shop, Entity character) {
		// With 20 or more free bones, Skip(1) leaves the four paid packs; below that, all five
		// entries are listed.
		int skipAmount = GMRewrite.freeBonesCount >= 20 ? 1 : 0;
		
		PremiumBonesUnity[] target = bones.Skip(skipAmount).ToArray();
		
		BonesList = GenerateGenericList<UI_ShopBonesButton>(bonesItemPrefab, target.Length, this, GMRewrite.currentCharacter);
		
		for(int i = 0; i < target.Length; i++) {
			BonesList[i].Initialize(this, target[i]);
		}
	}
	
	public void GenerateStatsList(AccessoryShop shop, Entity character) {
		
		// Seven stats in a fixed order; the buttons are created top to bottom in this order.
		Stat[] stats = new Stat[] {
			character.Health, character.Stamina, character.Speed, character.Sprint, character.Endurance, character.Agility, character.Jump
		};
		
		StatsList = GenerateGenericList<UI_NewShopStatsButton>(statItemPrefab, stats.Length, this, GMRewrite.currentCharacter);
		
		for(int i = 0; i < stats.Length; i++) {

			StatsList[i].Initialize(this, stats[i]);
		}
	}
	
	/// <summary>
	/// Any IndexOutOfRangeException, such as an entity ID with no row in GMRewrite.accessories,
	/// ends the build without a message, and buttons made before it stay in AccessoriesList.
	/// </summary>
	void GenerateAccessoriesList(AccessoryShop shop, Entity character) {
		int entID = character.GetEntityID();
		try {
			int length = GMRewrite.accessories[entID].Length;
			AccessoriesList = new UI_ShopAccessoryButton[length];
		
			AccessoriesList = GenerateGenericList<UI_ShopAccessoryButton>(accessoryItemPrefab, length, this, GMRewrite.currentCharacter);
			
			for(int i = 0; i < length; i++) {
				Accessory acc = GMRewrite.GetAccessoryData(character.GetEntityID(), i);
				int accID = acc.ID;
				
				// The last argument marks the button as equipped when its ID matches the shirt
				// slot for shirts and the accessory slot for every other type.
				AccessoriesList[i].Initialize(this, acc, accID, (accID == (acc.type == Accessory.AccessoryType.SHIRT ? character.equippedShirt : character.equippedAccessory)));
			}
		} catch(System.IndexOutOfRangeException) {
		}
	}

	/// <summary>
	/// These overloads always use GMRewrite.currentCharacter; UpdateReferences rebuilds lists
	/// through them.
	/// </summary>
	public void GenerateBonesList() {
		GenerateBonesList(this, GMRewrite.currentCharacter);
	}

	public void GenerateStatsList() {
		GenerateStatsList(this, GMRewrite.currentCharacter);
	}

	public void GenerateAccessoriesList() {
		GenerateAccessoriesList(this, GMRewrite.currentCharacter);
	}

	/// <summary>
	/// Taking the array by ref lets this null the caller's field, which is how UpdateReferences
	/// tells that no list is shown; Unity's Destroy removes the objects at the end of the frame.
	/// </summary>
	void DestroyGenericList<T>(ref T[] list) where T:Component {
		if(list != null) {
			foreach(T go in list) Destroy(go.gameObject);
			
			list = null;
		}
	}
}
