/*
 * Builds the free-roam shop scene that every shop and purchase test starts from, and tests the
 * shop in it: entering and leaving, the stats, accessories, dogs and bones panels, and the dialog
 * and store flows they lead to. ShopWorld's constructor first resets GMRewrite's static state, the
 * bones timers and Purchaser's private store controller, because statics outlive each test object.
 * It then creates the camera, audio, input HUD, one dog per character slot, two accessories, the
 * dialog, refill tracker, panel and shop, sets the score to 0 and runs one frame. Tests open a
 * panel, click a row with Click, answer the dialog with Reply, and read back the score, stats,
 * equipment and save file.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The free-roam scene around the shop: eight dogs, camera, HUD, audio, accessories, dialog and the shop.</summary>
public abstract class ShopWorld : World
{
    /// <summary>
    /// One dog per character slot; a dog's index is also its character ID, which is set below.
    /// </summary>
    protected PlayerController[] dogs = new PlayerController[GMRewrite.NUMBER_OF_CHARACTERS];
    protected AccessoryShop shop;
    protected UI_ShopPanel panel;
    protected AudMgr aud;
    protected GameObject pedestal, exit, shopUI, hud;
    protected AccessoryMB hat, shirt;

    protected ShopWorld()
    {
        // GMRewrite's fields are static and outlive each test object, so every one the tests read
        // is reset here before the scene is built.
        GMRewrite.availableCharacters = null;
        GMRewrite.currentCharacter = null;
        GMRewrite.SetCurrentCharacterID(0);
        GMRewrite._controlMethod = GMRewrite._previousMethod = 0;
        GMRewrite.canChangeControl = true;
        GMRewrite.currentMission = null;
        GMRewrite.tutorialStaminaLost = true;
        GMRewrite.freeBonesCount = 0;
        // Dogs 0 to 2 are unlocked and only dog 0 is bought; the dog-button tests rely on dog 3
        // being locked and dog 2 being unbought.
        GMRewrite.unlockedCharacters = new[] { true, true, true, false, false, false, false, false };
        GMRewrite.purchasedCharacters = new[] { true, false, false, false, false, false, false, false };
        // Every bones pack's cooldown is cleared and the first pack's maxTime is set to 0; the
        // free-pack test sets its own 30.
        foreach (var b in AccessoryShop.bones) b.currentTime = 0;
        AccessoryShop.bones[0].maxTime = 0;
        // Purchaser's private static store controller is cleared through reflection, so no store
        // from an earlier test remains.
        typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        Make<CameraRewrite>("Camera", c => c.gameObject.AddComponent<Camera>());
        aud = Make<AudMgr>("Audio", a =>
        {
            a.BGMSource = a.gameObject.AddComponent<AudioSource>();
            a.SFXSource = a.gameObject.AddComponent<AudioSource>();
            a.UISource = a.gameObject.AddComponent<AudioSource>();
            // The mixer and both music clips exist so that the shop's music switch can be asserted
            // by clip.
            a.mixer = new AudioMixer();
            a.FreeroamMusic = new AudioClip { name = "Freeroam" };
            a.LegendsShopMusic = new AudioClip { name = "Shop" };
        });
        hud = new GameObject("HUD");
        Make<InputController>("Input", i =>
        {
            i.crosshair = Ui<Image>("Crosshair"); i.HealthBar = Ui<Image>("HB"); i.HealthLostBar = Ui<Image>("HLB");
            i.StaminaBar = Ui<Image>("SB"); i.SoundImage = Ui<Image>("SI"); i.MusicImage = Ui<Image>("MI");
            // Four empty sprites each for the sound and music icons.
            i.SoundSprites = new Sprite[4]; i.MusicSprites = new Sprite[4];
            i.Score = Ui<Text>("Score"); i.PadTiltText = Ui<Text>("PadTilt");
            i.JoystickContainer = new GameObject("JoyC"); i.RunButton = new GameObject("Run");
            i.Joystick = Make<Joystick>("Joystick", j => j.gameObject.AddComponent<RectTransform>());
        });
        for (int n = 0; n < dogs.Length; n++)
        {
            // n is copied because the for loop shares one variable across iterations; the lambda
            // captures this iteration's id instead.
            int id = n;
            dogs[n] = Make<PlayerController>("Dog" + n, p =>
            {
                // characterID is private on Entity, so it is looked up on that type rather than on
                // PlayerController.
                typeof(Entity).GetField("characterID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(p, id);
                p.EntityName = "Dog" + id;
                p.gameObject.AddComponent<Animator>();
                p.gameObject.AddComponent<AudioSource>();
                p.digParticles = new GameObject("Dig").AddComponent<ParticleSystem>();
                p.sniff = new GameObject("Sniff");
                // -1 marks an empty hat or shirt slot, as the unequip asserts expect.
                p.equippedAccessory = p.equippedShirt = -1;
                // Dogs stand 20 units apart along z.
                p.transform.position = new Vector3(0, 0, 20 * id);
            });
        }
        // The hat has ID 200 and costs 1000; the shirt has ID 300 and costs 1500. The equip
        // asserts read these IDs back from equippedAccessory and equippedShirt.
        hat = Accessory("Cap", 200, 1000, global::Accessory.AccessoryType.HAT);
        shirt = Accessory("Vest", 300, 1500, global::Accessory.AccessoryType.SHIRT);
        Make<AccessoryInstanceContainer>("AIC", a => a.PAPrefabs = new[] { hat, shirt });
        Make<YesNoDialog>("Dialog");
        Make<RefillTracker>("Refill");

        panel = Make<UI_ShopPanel>("Panel", p =>
        {
            p.gameObject.AddComponent<Animator>();
            p.title = Ui<Text>("Title");
            p.container = Ui<RectTransform>("Rows");
        });
        // The pedestal sits at x 100 on its own layer and the exit at x 50; entering and leaving
        // the shop are checked against these.
        pedestal = new GameObject("Pedestal") { layer = LayerMask.NameToLayer("Pedestal") };
        pedestal.transform.position = new Vector3(100, 0, 0);
        exit = new GameObject("Exit");
        exit.transform.position = new Vector3(50, 0, 0);
        shopUI = new GameObject("ShopUI");
        // shopUI starts hidden and hud shown; the shop is handed them to enable and disable.
        shopUI.SetActive(false);
        shop = Make<AccessoryShop>("Shop", s =>
        {
            s.gameObject.AddComponent<AudioSource>();
            s.panel = panel; s.DogPedestal = pedestal;
            s.EnableThese = new[] { shopUI }; s.DisableThese = new[] { hud };
            s.ScoreDisplay = Ui<Text>("Bones");
            // The three row prefabs go into the shop's private fields through SetField, each built
            // with its text and image children.
            SetField(s, "statItemPrefab", Row<UI_NewShopStatsButton>(r => { r.Name = Ui<Text>("N", r); r.Price = Ui<Text>("P", r); r.StatContainer = Ui<Image>("F", r); }).gameObject);
            SetField(s, "accessoryItemPrefab", Row<UI_ShopAccessoryButton>(r => { r.Image = Ui<Image>("I", r); r.Name = Ui<Text>("N", r); r.Price = Ui<Text>("P", r); }).gameObject);
            SetField(s, "bonesItemPrefab", Row<UI_ShopBonesButton>(r =>
            {
                r.image = Ui<Image>("I", r); r.Name = Ui<Text>("N", r); r.Value = Ui<Text>("V", r); r.Price = Ui<Text>("P", r);
                SetField(r, "TimerPrefab", Timer().gameObject);
            }).gameObject);
        });
        // The score starts at 0, and one frame lets every object start before a test runs.
        GMRewrite.SetScore(0);
        Engine.Frame();
    }

    /// <summary>
    /// Finds a private instance field on the object's own runtime type; private fields declared in
    /// a base class are not found this way, hence the Entity lookup above.
    /// </summary>
    protected static void SetField(object o, string field, object value) =>
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

    /// <summary>
    /// Makes a named object, parented without keeping its world position when a parent is given,
    /// and returns the T already on it or a newly added one.
    /// </summary>
    protected static T Ui<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>
    /// Rows get a RectTransform before their own setup runs.
    /// </summary>
    static T Row<T>(System.Action<T> setup) where T : Component => Make<T>(typeof(T).Name, r => { r.gameObject.AddComponent<RectTransform>(); setup(r); });

    protected static ShopTimerMaterial Timer() => Make<ShopTimerMaterial>("Timer", t =>
    {
        t.gameObject.AddComponent<RectTransform>();
        t.ringImage = Ui<Image>("Ring", t); t.textTime = Ui<Text>("Time", t);
    });

    static AccessoryMB Accessory(string name, int id, int price, Accessory.AccessoryType type) => Make<AccessoryMB>(name, m =>
    {
        m.accessory = new Accessory(id, name, price).SetAccessoryType(type).SetIncompatibilities(new int[0]);
        Ui<SkinnedMeshRenderer>(name + "Mesh", m);
    });

    /// <summary>
    /// Clicks, then runs one frame before the caller checks the result.
    /// </summary>
    protected static void Click(IPointerClickHandler h) { h.OnPointerClick(new PointerEventData(null)); Engine.Frame(); }

    /// <summary>
    /// Empty when no dialog buttons exist, which tests use to check that no dialog opened or that
    /// it closed.
    /// </summary>
    protected static string[] Replies() => Object.FindObjectsOfType<YNDButton>().Select(b => b.text.text).ToArray();

    /// <summary>Presses the dialog's reply as a finger would, and lets the dialog see it.</summary>
    protected static void Reply(string reply)
    {
        // Single fails the test unless exactly one button shows this text.
        YNDButton b = Object.FindObjectsOfType<YNDButton>().Single(x => x.text.text == reply);
        b.OnPointerDown(new PointerEventData(null));
        // Two frames run after the press before the caller checks the result.
        Engine.Frame();
        Engine.Frame();
    }

    /// <summary>
    /// Reads only the direct children of the panel's container, skipping those without T.
    /// </summary>
    protected T[] Rows<T>() where T : Component =>
        panel.container.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).Where(c => c).ToArray();

    /// <summary>
    /// Sets the score, then runs one frame.
    /// </summary>
    protected static void Bones(int n) { GMRewrite.SetScore(n); Engine.Frame(); }

    /// <summary>
    /// Loads the save file from disk, so asserts on it check what was saved rather than in-memory
    /// values.
    /// </summary>
    protected static SaveData Saved() => Serializer.Load<SaveData>("SaveData.sav");

    /// <summary>
    /// Places a trigger collider on the current dog, then runs 0.1 s for it to fire; CurrentShopID
    /// 3 is expected back as GMRewrite.spawnPoint.
    /// </summary>
    protected void EnterShop()
    {
        var trigger = Make<AccessoryShopTrigger>("ShopDoor", t =>
        {
            t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            t.shop = shop; t.ExitPos = exit.transform; t.CurrentShopID = 3;
        });
        trigger.transform.position = GMRewrite.currentCharacter.transform.position;
        Engine.Run(0.1f);
    }
}

public class ShopTests : ShopWorld
{
    [Fact]
    public void J25_ShopTrigger_PedestalPanelsChangeCharacterAndExit()
    {
        EnterShop();
        // Entering parents the dog to the pedestal on the pedestal's layer, stops it moving, shows
        // the shop UI, hides the HUD and plays the shop music.
        Assert.Same(pedestal.transform, dogs[0].transform.parent);
        Assert.Equal(pedestal.layer, dogs[0].gameObject.layer);
        Assert.False(dogs[0].canMove);
        Assert.True(shopUI.activeSelf);
        Assert.False(hud.activeSelf);
        Assert.Same(aud.LegendsShopMusic, aud.BGMSource.clip);
        Assert.Equal(3, GMRewrite.spawnPoint);

        shop.ShowStatsPanel(panel);
        Assert.Equal("DOG0", panel.title.text);
        // The stats panel is titled with the dog's name in capitals and lists seven stat rows.
        Assert.Equal(7, Rows<UI_NewShopStatsButton>().Length);
        shop.ShowBonesPanel(panel);                       // refused while a panel is open
        Assert.Equal("DOG0", panel.title.text);
        shop.ClosePanel(panel);
        // After ClosePanel a new panel can open; the accessories panel shows one row per
        // accessory, two here.
        shop.ShowAccessoriesPanel(panel);
        Engine.Frame();
        Assert.Equal("ACCESSORIES", panel.title.text);
        Assert.Equal(2, Rows<UI_ShopAccessoryButton>().Length);

        shop.ChangeCharacter(1);
        // 0.2 s lets the switch finish: dog 1 is current and on the pedestal, dog 0 is hidden, and
        // the panel's rows are cleared.
        Engine.Run(0.2f);
        Assert.Same(dogs[1], GMRewrite.currentCharacter);
        Assert.False(dogs[0].gameObject.activeSelf);
        Assert.Same(pedestal.transform, dogs[1].transform.parent);
        Assert.Empty(Rows<UI_ShopAccessoryButton>());
        Assert.True(shop.canShowPanel);

        shop.ExitShop();
        int player = LayerMask.NameToLayer("Player");
        // Both dogs used in the shop leave the pedestal for the exit position and return to the
        // Player layer.
        foreach (var d in dogs.Take(2))
        {
            Assert.Null(d.transform.parent);
            Assert.Equal(exit.transform.position, d.transform.position);
            Assert.Equal(player, d.gameObject.layer);
        }
        // The new dog can move again using JoystickMovement, and the free-roam music and HUD are
        // back.
        Assert.True(dogs[1].canMove);
        Assert.IsType<JoystickMovement>(dogs[1].movement);
        Assert.Same(aud.FreeroamMusic, aud.BGMSource.clip);
        Assert.False(shopUI.activeSelf);
        Assert.True(hud.activeSelf);
    }

    [Fact]
    public void J25_ShopClosedDuringMission()
    {
        // With a mission set, the trigger must not take the dog into the shop; the static is
        // cleared at the end.
        GMRewrite.currentMission = Make<MissionContext>("Mission");
        EnterShop();
        Assert.Null(dogs[0].transform.parent);
        Assert.False(shopUI.activeSelf);
        GMRewrite.currentMission = null;
    }

    [Fact]
    public void J26_BuyStatLevel_PaysRaisesAndSaves()
    {
        Bones(5000);
        shop.ShowStatsPanel(panel);
        UI_NewShopStatsButton health = Rows<UI_NewShopStatsButton>()[0];
        // Prices are formatted with N0, so the expected text follows the current culture.
        Assert.Equal(1000.ToString("N0"), health.Price.text);
        Click(health);
        Reply("YES");
        // Health level 1 costs 1000: 5000 becomes 4000, both in memory and in the save file.
        Assert.Equal(4000, GMRewrite.GetScore());
        Assert.Equal(1, dogs[0].Health.stat);
        Assert.Equal(4000, Saved().Score);
        Assert.Equal(1, Saved().Stats[0][0].stat);
        Assert.Empty(Replies());
        // After the purchase, the rebuilt row prices level 2 at 2500.
        Assert.Equal(2500.ToString("N0"), Rows<UI_NewShopStatsButton>()[0].Price.text);
    }

    [Fact]
    public void J26_TopLevelShowsMaxAndTakesNothing()
    {
        // Speed starts at level 3; buying the next level costs 5500, so 10000 becomes 4500.
        dogs[0].Speed.stat = 3;
        Bones(10000);
        shop.ShowStatsPanel(panel);
        Click(Rows<UI_NewShopStatsButton>()[2]);
        Reply("YES");
        Assert.Equal(10000 - 5500, GMRewrite.GetScore());
        UI_NewShopStatsButton speed = Rows<UI_NewShopStatsButton>()[2];
        // Level 4 shows MAX, and clicking it opens no dialog and changes nothing.
        Assert.Equal("MAX", speed.Price.text);
        Click(speed);
        Assert.Empty(Replies());
        Assert.Equal(4, dogs[0].Speed.stat);
        Assert.Equal(4500, GMRewrite.GetScore());
    }

    [Fact]
    public void J26_NotEnoughBones_OffersBonesPanel()
    {
        // 999 is one short of the 1000 price, so the dialog offers the bones shop instead.
        Bones(999);
        shop.ShowStatsPanel(panel);
        Click(Rows<UI_NewShopStatsButton>()[0]);
        Reply("BONES\nSHOP");
        Engine.Frame();
        Assert.Equal("BONES", panel.title.text);
        // The bones panel replaces the stats panel with five packs; no level and no bones were
        // taken.
        Assert.Equal(5, Rows<UI_ShopBonesButton>().Length);
        Assert.Equal(0, dogs[0].Health.stat);
        Assert.Equal(999, GMRewrite.GetScore());
    }

    [Fact]
    public void J27_BuyEquipUnequipAccessory_EachInItsSlot()
    {
        // Dog 0's first accessory, the hat, is marked owned, so clicking it equips without a
        // dialog.
        GMRewrite.accessories[0][0].purchased = true;
        Bones(2000);
        shop.ShowAccessoriesPanel(panel);
        UI_ShopAccessoryButton[] rows = Rows<UI_ShopAccessoryButton>();
        Click(rows[0]);                                   // owned hat: equip
        Assert.Equal(200, dogs[0].equippedAccessory);
        // The equipped hat is made a child of the dog, and its row now offers to unequip.
        Assert.Same(dogs[0].transform, dogs[0].accessoryReference.transform.parent);
        Assert.Equal("UNEQUIP", rows[0].Price.text);

        Assert.Equal(1500.ToString("N0"), rows[1].Price.text);
        Click(rows[1]);                                   // shirt: buy
        Reply("YES");
        // The shirt costs 1500 of 2000, leaving 500; it is equipped at once while the hat stays
        // on.
        Assert.Equal(500, GMRewrite.GetScore());
        Assert.True(GMRewrite.accessories[0][1].purchased);
        Assert.Equal(300, dogs[0].equippedShirt);
        Assert.Equal(200, dogs[0].equippedAccessory);
        Assert.NotNull(dogs[0].shirtReference);
        Assert.NotNull(dogs[0].accessoryReference);
        // The save file must hold the score, the ownership and both equipped IDs.
        SaveData save = Saved();
        Assert.Equal(500, save.Score);
        Assert.True(save.Accessories[0][1].purchased);
        Assert.Equal(300, save.EquippedShirt[0]);
        Assert.Equal(200, save.EquippedAccessory[0]);

        Click(rows[1]);                                   // unequip the shirt
        // Clicking an equipped item clears only its own slot; the hat is untouched.
        Assert.Equal(-1, dogs[0].equippedShirt);
        Assert.Null(dogs[0].shirtReference);
        Assert.Equal("EQUIP", rows[1].Price.text);
        Assert.Equal(200, dogs[0].equippedAccessory);
    }

    [Fact]
    public void J27_BuyingAnItemIncompatibleWithTheShirt_SavesTheShirtOff()
    {
        GMRewrite.accessories[0][1].purchased = true;
        // The hat is made incompatible with shirt ID 300, then bought while the vest is worn.
        GMRewrite.accessories[0][0].SetIncompatibilities(new[] { 300 });
        Bones(1000);
        shop.ShowAccessoriesPanel(panel);
        UI_ShopAccessoryButton[] rows = Rows<UI_ShopAccessoryButton>();
        Click(rows[1]);                                   // owned vest: equip
        Click(rows[0]);                                   // cap, incompatible with the vest: buy
        Reply("YES");
        // Buying the hat takes the vest off, and the saved shirt slot is -1 as well.
        Assert.Equal(-1, dogs[0].equippedShirt);
        Assert.Equal(-1, Saved().EquippedShirt[0]);
    }

    [Fact]
    public void J27_PanelMarksTheWornItemsByTheirIDs()
    {
        GMRewrite.accessories[0][0].purchased = GMRewrite.accessories[0][1].purchased = true;
        dogs[0].equippedShirt = 300;                      // as a load leaves it
        shop.ShowAccessoriesPanel(panel);
        UI_ShopAccessoryButton[] rows = Rows<UI_ShopAccessoryButton>();
        // Rows are matched to the worn item by ID: only the shirt, ID 300, reads UNEQUIP.
        Assert.Equal(new[] { "EQUIP", "UNEQUIP" }, rows.Select(r => r.Price.text));
        Click(rows[1]);
        Assert.Equal(-1, dogs[0].equippedShirt);
    }

    [Fact]
    public void J27_EquipKeepsItsSlotWhenTheHatItClashesWithIsNotWorn()
    {
        // Both accessories are now hats; the cap clashes with the beret's ID, but the beret is not
        // worn, so the cap equips in its slot.
        var beret = GMRewrite.accessories[0][1].SetAccessoryType(global::Accessory.AccessoryType.HAT);
        GMRewrite.accessories[0][0].SetIncompatibilities(new[] { beret.ID }).purchased = true;
        shop.ShowAccessoriesPanel(panel);
        Click(Rows<UI_ShopAccessoryButton>()[0]);         // cap: equip
        Assert.Equal(200, dogs[0].equippedAccessory);
        Assert.NotNull(dogs[0].accessoryReference);
    }

    [Fact]
    public void J27_NotEnoughBones_NothingBought()
    {
        Bones(100);
        shop.ShowAccessoriesPanel(panel);
        Click(Rows<UI_ShopAccessoryButton>()[0]);
        Reply("CANCEL");
        Assert.False(GMRewrite.accessories[0][0].purchased);
        // Cancelling leaves the hat unbought and unequipped, the 100 bones kept and the shop free
        // to change character.
        Assert.Equal(-1, dogs[0].equippedAccessory);
        Assert.Equal(100, GMRewrite.GetScore());
        Assert.True(shop.canChangeCharacter);
    }

    [Fact]
    public void J26_OldStatsButton_BoxesAndBuy()
    {
        Bones(3000);
        // Box makes the on and off box prefabs, each with a RectTransform.
        GameObject Box(string n) { var g = new GameObject(n); g.AddComponent<RectTransform>(); return g; }
        var b = Make<UI_ShopStatsButton>("OldStat", r =>
        {
            r.Name = Ui<Text>("N", r); r.Price = Ui<Text>("P", r); r.StatContainer = Ui<RectTransform>("Boxes", r).gameObject;
            r.CBOnPrefab = Box("On"); r.CBOffPrefab = Box("Off");
        });
        // Initialised with the shop and the dog's Jump stat, the button opens the buy dialog on a
        // press; jump level 1 costs 1000 of 3000.
        b.Initialize(shop, dogs[0].Jump);
        b.OnPointerDown(new PointerEventData(null));
        Engine.Frame();
        Reply("YES");
        Assert.Equal(2000, GMRewrite.GetScore());
        Assert.Equal(1, dogs[0].Jump.stat);
        // Re-initialising with only the stat redraws the boxes: one On for level 1 and three Off,
        // so four levels in all.
        b.Initialize(dogs[0].Jump);
        Assert.Equal(new[] { "On(Clone)", "Off(Clone)", "Off(Clone)", "Off(Clone)" },
            b.StatContainer.transform.Cast<Transform>().Select(t => t.gameObject.name));
        Assert.Equal(2000, Saved().Score);
    }

    UI_ShopDogButton DogButton(int id, int price) => Make<UI_ShopDogButton>("DogButton" + id, b =>
    {
        b.gameObject.AddComponent<Animator>();
        b.LockIcon = new GameObject("Lock");
        b.dogID = id; b.DogPrice = price;
        b.OnClick.AddListener(() => shop.ChangeCharacter(id));
    });

    [Fact]
    public void J28_BuyUnlockedDog_OwnsAndSelectsIt()
    {
        EnterShop();
        Bones(3000);
        // Dog 1 is unlocked but not owned; at 2000 it leaves 1000 of 3000.
        UI_ShopDogButton b = DogButton(1, 2000);
        Click(b);
        Reply("YES");
        // 0.2 s lets the shop switch to the newly bought dog.
        Engine.Run(0.2f);
        Assert.Equal(1000, GMRewrite.GetScore());
        Assert.True(GMRewrite.purchasedCharacters[1]);
        Assert.Same(dogs[1], GMRewrite.currentCharacter);
        Assert.True(Saved().PurchasedDogs[1]);
        Assert.Equal(1000, Saved().Score);
    }

    [Theory]
    [InlineData(4, true)]
    [InlineData(5, false)]
    public void J28_HiddenDogButtonShownOnceUnlocked(int id, bool unlocked)
    {
        // Dog 4 or 5 is set unlocked or not; the button starts inactive, and
        // UI_DogButtonActiveIfUnlocked must show it only when the dog is unlocked.
        GMRewrite.unlockedCharacters[id] = unlocked;
        EnterShop();
        Bones(3000);
        var b = Make<UI_ShopDogButton>("DogButton", d =>
        {
            d.gameObject.AddComponent<Animator>(); d.LockIcon = new GameObject("Lock"); d.dogID = id; d.DogPrice = 1000;
        });
        b.gameObject.SetActive(false);
        Make<UI_DogButtonActiveIfUnlocked>("Slot", s => s.button = b);
        Assert.Equal(unlocked, b.gameObject.activeSelf);
        if (!unlocked) return;
        Click(b);
        Reply("YES");
        Assert.True(GMRewrite.purchasedCharacters[id]);
        // The shown button buys at 1000, leaving 2000 of 3000.
        Assert.Equal(2000, GMRewrite.GetScore());
    }

    [Theory]
    [InlineData(0, 0, true)]      // owned: selected
    [InlineData(3, 0, false)]     // locked: refused
    [InlineData(2, 5000, false)]  // too dear: bones offer
    public void J28_OwnedSelectedLockedOrDearRefused(int id, int price, bool selected)
    {
        // Dog 1 is made current first, so staying on dog 1 shows a refusal and moving to dog 0
        // shows a selection.
        GMRewrite.ChangeCharacter(1);
        EnterShop();
        Bones(1000);
        Click(DogButton(id, price));
        Engine.Run(0.2f);
        Assert.Equal(selected ? dogs[id] : dogs[1], GMRewrite.currentCharacter);
        // Every refused case leaves a dialog open; the selected case opens none.
        Assert.Equal(!selected, Replies().Length > 0);
        // No dog is bought: only dog 0 stays owned, and the bones stay at 1000.
        Assert.Equal(id == 0, GMRewrite.purchasedCharacters[id]);
        Assert.Equal(1000, GMRewrite.GetScore());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J28_PremiumDogGoesThroughStore(bool paid)
    {
        Make<Purchaser>("Purchaser");
        EnterShop();
        Bones(100000);
        // Dog 6 is sold through the store rather than for bones.
        var b = Make<UI_ShopPremiumDogButton>("Premium", p => { p.dogID = 6; p.gameObject.AddComponent<Animator>(); });
        Click(b);
        // Payment is set up after the click but before YES, which sends the store request.
        if (paid) UnityEngine.Purchasing.UnityPurchasing.PayNextPurchase();
        Reply("YES");
        Engine.Run(0.2f);
        // Exactly one store request, for the premium dog, is made whether it is paid or not.
        Assert.Equal(new[] { Purchaser.FRANK_PRODUCT_ID }, UnityEngine.Purchasing.UnityPurchasing.purchases);
        Assert.Equal(paid, GMRewrite.unlockedCharacters[6]);
        Assert.Equal(paid, GMRewrite.purchasedCharacters[6]);
        // Only a paid purchase unlocks, buys and selects dog 6; the 100000 bones are never spent.
        Assert.Equal(paid ? dogs[6] : dogs[0], GMRewrite.currentCharacter);
        Assert.Equal(100000, GMRewrite.GetScore());
        Assert.Equal(paid, Saved().PurchasedDogs[6]);
    }

    [Fact]
    public void J29_FreePackAfterFinishedAd_ThenCooldown()
    {
        Advertisement.Initialize("game", false);
        // The free first pack gets a 30 s cooldown, and ads are initialised for its OKAY reply.
        AccessoryShop.bones[0].maxTime = 30;
        Bones(0);
        shop.ShowBonesPanel(panel);
        Click(Rows<UI_ShopBonesButton>()[0]);
        Reply("OKAY");
        // A finished ad gives 600 bones, counts one free pack and starts the 30 s cooldown.
        Assert.Equal(600, GMRewrite.GetScore());
        Assert.Equal(1, GMRewrite.freeBonesCount);
        Assert.Equal(30, AccessoryShop.bones[0].currentTime);
        // Rows are read after one frame and the timer text after another.
        Engine.Frame();
        UI_ShopBonesButton free = Rows<UI_ShopBonesButton>()[0];
        Engine.Frame();
        // The timer shows minutes and seconds, here 0m 30s.
        Assert.Equal("0m 30s", free.GetComponentInChildren<ShopTimerMaterial>().textTime.text);
        Click(free);                                      // still cooling down
        Assert.Empty(Replies());
        // The test calls the pack's Update itself while running frames, until the cooldown reaches
        // 0 within 31 s; the next click then offers OKAY and NO.
        Assert.True(Engine.RunUntil(() => { AccessoryShop.bones[0].Update(); return AccessoryShop.bones[0].currentTime <= 0; }, 31));
        Click(free);
        Assert.Equal(new[] { "OKAY", "NO" }, Replies());
    }

    [Theory]
    [InlineData(ShowResult.Skipped, 20, 5)]
    [InlineData(ShowResult.Finished, 20, 4)]  // the twentieth free pack of the day drops the row
    public void J29_FreePackRules(ShowResult result, int countBefore, int rowsAfter)
    {
        Advertisement.Initialize("game", false);
        Advertisement.result = result;
        // The count is set to 19, so this free pack is the twentieth.
        GMRewrite.freeBonesCount = countBefore - 1;
        Bones(0);
        shop.ShowBonesPanel(panel);
        Click(Rows<UI_ShopBonesButton>()[0]);
        Reply("OKAY");
        Engine.Frame();
        // A skipped ad gives no bones; a finished one gives 600 and removes the free row, leaving
        // four.
        Assert.Equal(result == ShowResult.Finished ? 600 : 0, GMRewrite.GetScore());
        Assert.Equal(rowsAfter, Rows<UI_ShopBonesButton>().Length);
        // Either way, the shop can change character again.
        Assert.True(shop.canChangeCharacter);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J29_PaidPackGoesThroughStore(bool paid)
    {
        Make<Purchaser>("Purchaser");
        Bones(50);
        shop.ShowBonesPanel(panel);
        // Row 1 is a paid pack; YES sends its product to the store.
        Click(Rows<UI_ShopBonesButton>()[1]);
        if (paid) UnityEngine.Purchasing.UnityPurchasing.PayNextPurchase();
        Reply("YES");
        Assert.Equal(new[] { Purchaser.BONES_2500_ID }, UnityEngine.Purchasing.UnityPurchasing.purchases);
        // A paid purchase adds 10000 to the 50 held, in memory and in the save file; a declined
        // one changes nothing.
        Assert.Equal(paid ? 10050 : 50, GMRewrite.GetScore());
        Assert.Equal(paid ? 10050 : 50, Saved().Score);
    }
}
