/*
 * Builds small scenes around the game's UI components and drives them with input calls, focus
 * changes and frame steps, then checks what each panel shows and what it changed: inventory,
 * store, status bar, weapon workbench, task list and attack poses. The helpers Panel, Player, Shop
 * and Bench assemble object trees by filling public fields, and Player sets the shared player
 * field that Bag reads through. Most checks move EventSystem selection with Focus, then advance a
 * frame so the panel can react before acting or asserting.
 */
using System.Linq;
using Cinemachine;
using Regret.Core.Controller;
using Regret.Core.Data;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Core.Store;
using Regret.Core.TaskSystem;
using Regret.Internal.Item;
using Regret.Internal.Props;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Regret.Tests;

public class UITests : Scene
{
    /// <summary>
    /// Set by Player; Bag dereferences it, so Bag is only usable after Player has run.
    /// </summary>
    PlayerController player;
    WeaponWorkbench bench;
    Weapon weapon;
    Inventory Bag => player.inventory;

    public UITests()
    {
        // The EventSystem must exist before any test, since Focus and Focused read
        // EventSystem.current.
        World();
        Make("EventSystem").AddComponent<EventSystem>();
    }

    /// <summary>
    /// Press() stands for a key press, and Press(0) for its release.
    /// </summary>
    static InputAction.CallbackContext Press(float value = 1) => new(value);
    static void Focus(Component c) => EventSystem.current.SetSelectedGameObject(c.gameObject);
    static GameObject Focused => EventSystem.current.currentSelectedGameObject;
    static Text Label(Transform parent) => Make("Text", parent).AddComponent<Text>();
    static bool Shown(Component c) => c.gameObject.activeSelf;
    /// <summary>
    /// A prefab toggle with a Background/Text label, used as the row template by inventory, store
    /// and workbench slots.
    /// </summary>
    static GameObject Template => Toggle<InventoryToggle>(null, true).gameObject;

    // An InventoryToggle's label is its Background/Text.
    static T Toggle<T>(Transform parent, bool prefab = false) where T : Toggle
    {
        var toggle = Make("Toggle", parent, prefab).AddComponent<T>();
        Label(Make("Background", toggle.transform).transform);
        return toggle;
    }

    static InventoryUI Panel(Transform parent = null)
    {
        var go = Make("Inventory", parent);
        // The panel starts inactive, so tests can check that the inventory key is what opens it.
        go.SetActive(false);
        var ui = go.AddComponent<InventoryUI>();
        (ui.template, ui.root) = (Template, go.transform);
        (ui.group = go.AddComponent<ToggleGroup>()).RegisterToggle(ui.handItem = Toggle<InventoryToggle>(go.transform));
        (ui.label, ui.description) = (Label(go.transform), Label(go.transform));
        return ui;
    }

    // Weapons 1 (two slots) and 2 in the manifest.
    InventoryUI Player(params uint[] items)
    {
        WeaponPrefab(1, 5, null, 2).description = "Sharp";
        WeaponPrefab(2, 5, null);
        player = Player(new Vector3(3, 0.5f, 0));
        var ui = Panel();
        player.inventoryUI = ui.gameObject;
        ui.inventory = player.GetComponent<Inventory>();
        // One frame runs before items are added to the bag.
        Frames(1);
        foreach (var id in items) Bag.GetItem(id);
        return ui;
    }

    [Fact]
    public void InventoryKeyOpensAPanelThatEquipsAndDropsTheCheckedItem()
    {
        var ui = Player(1, 2);
        player.OnInventory(Press());
        Frames(1);
        // Opening the panel focuses the hand toggle and shows the cursor.
        Assert.True(Focused == ui.handItem.gameObject && Cursor.visible);
        Assert.Equal(new[] { "Weapon 1", "Weapon 2" }, ui.items.Select(t => t.label.text));
        Focus(ui.items[0]);
        Frames(1);
        Assert.Equal((true, "Weapon 1", "Sharp"), (ui.items[0].isOn, ui.label.text, ui.description.text));
        // Equipping moves Weapon 1 into the hand, so the list shrinks to one row and row 1 is
        // hidden.
        ui.OnEquip(Press());
        Frames(2);
        Assert.Equal((1u, "Weapon 1", false), (Bag.HandItem.id, ui.handItem.label.text, Shown(ui.items[1])));
        Focus(ui.handItem);
        Frames(1);
        ui.OnDrop();
        Frames(1);
        Assert.Null(Bag.HandItem);
        // Releasing and then pressing the key again closes the panel and relocks the cursor.
        player.OnInventory(Press(0));
        player.OnInventory(Press());
        Frames(1);
        Assert.False(Shown(ui));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    (StoreUI, StoreAsset) Shop()
    {
        // No items are given, so the bag starts empty, as the failed-purchase test relies on.
        Player();
        var ui = player.storeUI = Make("Store").AddComponent<StoreUI>();
        (ui.controller, ui.template, ui.root) = (player, Template, ui.transform);
        ui.group = ui.gameObject.AddComponent<ToggleGroup>();
        (ui.label, ui.desription, ui.count, ui.price) = (Label(ui.root), Label(ui.root), Label(ui.root), Label(ui.root));
        var store = Asset<StoreAsset>("Store");
        var items = ItemManifest.instance.items;
        // The first sale has a count of 1 at price 300, and the second a count of 5 at price
        // 20000.
        store.sales.Add(new() { item = items[0], count = 1, price = 300 });
        store.sales.Add(new() { item = items[1], count = 5, price = 20000 });
        player.VisitStore(store);
        Frames(1);
        return (ui, store);
    }

    [Fact]
    public void StorePanelShowsAndSellsTheCheckedSaleUntilSoldOut()
    {
        var (ui, _) = Shop();
        Assert.Equal(new[] { "Weapon 1", "Weapon 2" }, ui.items.Select(t => t.label.text));
        Focus(ui.items[0]);
        ui.OnBuy();
        Frames(1);
        // The labels show the focused sale. Money goes from 10000 to 9700, and Weapon 1 is the
        // only item in the bag.
        Assert.Equal(("Weapon 1", "Sharp", "剩余可购买:1", "价格:300"), (ui.label.text, ui.desription.text, ui.count.text, ui.price.text));
        Assert.Equal((9700, 1u), (player.characterData.data.Money, Bag.items.Single().id));
        Frames(1);
        // Once its count runs out, the sale leaves the list: row 0 now reads Weapon 2 and row 1 is
        // hidden.
        Assert.Equal(("Weapon 2", false), (ui.items[0].label.text, Shown(ui.items[1])));
    }

    [Fact]
    public void BuyingWithoutACheckedSaleOrEnoughMoneyChangesNothing()
    {
        var (ui, store) = Shop();
        // A purchase with no focused row is refused.
        ui.OnBuy();
        Frames(1);
        // The second sale costs 20000, more than the 10000 the player holds, so it is refused as
        // well.
        Focus(ui.items[1]);
        ui.OnBuy();
        Frames(1);
        Assert.Equal(10000, player.characterData.data.Money);
        Assert.Equal(new[] { 1, 5 }, store.sales.Select(s => s.count));
        Assert.Empty(Bag.items);
    }

    [Fact]
    public void StatusBarFollowsHealthAndShowsTheDeathPanel()
    {
        Core.EffectManagement.EffectManifest.instance.effects.Add(Effect(2, "1000", ("Bioinvade", "30")));
        var data = Make("Orc").AddComponent<CharacterData>();
        (data.growth, data.level) = (growth, 1);
        var ui = Make("Status").AddComponent<StatusUI>();
        (ui.data, ui.healthBar, ui.deathInfo) = (data, Make("Bar").AddComponent<Slider>(), Make("Dead"));
        ui.deathInfo.SetActive(false);
        Frames(1);
        data.Experience = 100;
        data.AddEffect(2);
        Frames(1);
        // After one frame with the effect, the bar's maximum is 200 and its value 70, while the
        // death panel stays hidden. It appears within four more frames.
        Assert.Equal((200f, 70f, false), (ui.healthBar.maxValue, ui.healthBar.value, ui.deathInfo.activeSelf));
        Frames(4);
        Assert.True(ui.deathInfo.activeSelf);
    }

    void Bench()
    {
        // Charms get ids 3 and 4, after weapons 1 and 2, so Player(1, 3, 4) fills the bag with the
        // weapon at row 0 and the charms at rows 1 and 2.
        for (uint id = 3; id < 5; id++)
        {
            var charm = Make("Charm", null, true).AddComponent<Talisman>();
            charm.id = id;
            (charm.talisman = Asset<Core.EffectManagement.Talisman>("Charm")).label = "Charm " + id;
            ItemManifest.instance.items.Add(charm);
        }
        Player(1, 3, 4);
        bench = Make("Bench").AddComponent<WeaponWorkbench>();
        // The collider is offset from the player at (3, 0.5, 0), and with range 10 and a mask of
        // ~0 (every layer) OnPick finds the bench.
        bench.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 1, 2);
        (bench.label, bench.vcam, bench.root) = ("Bench", Make("Cam").AddComponent<CinemachineVirtualCamera>(), Make("Panel"));
        var panel = bench.root.transform;
        bench.root.SetActive(false);
        (bench.putGroup = bench.root.AddComponent<ToggleGroup>()).RegisterToggle(bench.weaponUI = Toggle<InventoryToggle>(panel));
        (bench.slotRoot, bench.slotTemplate) = (Make("Slots", panel).transform, Template);
        (bench.inventoryUI = Panel(panel)).gameObject.SetActive(true);
        (player.inspectionRange, player.inspectionMask) = (10, ~0);
        player.OnPick(Press());
        Frames(2);
        // Row 0 holds weapon id 1, the item that has two slots.
        weapon = (Weapon)Bag[0];
    }

    /// <summary>
    /// Checks the target toggle, focuses an inventory row and lets a frame pass before Inspect acts
    /// on that pair.
    /// </summary>
    void Inspect(int item, Toggle check)
    {
        check.isOn = true;
        Focus(bench.inventoryUI.items[item]);
        Frames(1);
        bench.Inspect();
        Frames(1);
    }

    /// <summary>
    /// After leaving the bench, the camera priority drops to 1, the panel is hidden and mouse
    /// control returns to 0.
    /// </summary>
    void Left() => Assert.Equal((1, false, 0), (bench.vcam.Priority, bench.root.activeSelf, player.mouseHigherControl));
    InventoryToggle[] Slots => bench.slotRoot.GetComponentsInChildren<InventoryToggle>();

    [Fact]
    public void WorkbenchBindsAWeaponAndFitsAndTakesTalismans()
    {
        Bench();
        Assert.Equal((100, "Bench", true), (bench.vcam.Priority, player.inspectionLabel.text, bench.root.activeSelf));
        Assert.True(Bag == bench.inventoryUI.inventory && Focused == bench.weaponUI.gameObject);
        // Row 2 is Charm 4.
        var charm = Bag[2];
        Inspect(0, bench.weaponUI);
        Assert.Same(weapon, bench.bindedWeapon);
        // The first inspect fits Charm 4 into slot 0 and removes it from the bag. Slot 1 stays
        // empty after the second, as the labels show.
        Inspect(2, Slots[0]);
        Inspect(2, Slots[1]);
        Assert.Same(charm, weapon.slots[0].talisman);
        Assert.DoesNotContain(charm, Bag.items);
        Assert.Equal(new[] { "Charm 4", null }, Slots.Select(s => s.label.text));
        Slots[0].isOn = true;
        bench.Take();
        Frames(1);
        Assert.Null(weapon.slots[0].talisman);
        Assert.Contains(charm, Bag.items);
        GUILayout.Click("Exit Workbench");
        Frames(2);
        Left();
    }

    [Fact]
    public void InspectAndTakeActOnlyOnTheRightItemAndTheCheckedSlot()
    {
        Bench();
        Inspect(0, bench.weaponUI);
        // Row 1 is a charm, so the bench keeps the weapon it has already bound.
        Inspect(1, bench.weaponUI);
        Assert.Same(weapon, bench.bindedWeapon);
        // Row 0 is the weapon itself, which is not fitted into a slot.
        Inspect(0, Slots[1]);
        Assert.Null(weapon.slots[1].talisman);
        // Charm 3 goes into slot 1. Row 1 then holds Charm 4, so the next inspect swaps it in and
        // returns Charm 3 to the bag.
        Inspect(1, Slots[1]);
        var old = weapon.slots[1].talisman;
        Inspect(1, Slots[1]);
        Assert.Equal((null, 4u), (weapon.slots[0].talisman, weapon.slots[1].talisman.id));
        Assert.Contains(old, Bag.items);
        // Take on the empty slot 0 changes nothing. Take with the weapon toggle checked unbinds
        // the weapon but leaves Charm 4 in slot 1.
        Slots[0].isOn = true;
        bench.Take();
        bench.weaponUI.isOn = true;
        bench.Take();
        Assert.Null(bench.bindedWeapon);
        Assert.Equal(4u, weapon.slots[1].talisman.id);
        bench.Exit();
        Frames(1);
        Left();
    }

    [Fact]
    public void TaskListShowsTitlesAndHidesEndedTasks()
    {
        var manager = Make("Tasks").AddComponent<TaskManager>();
        var ui = Make("Panel").AddComponent<TaskSystemUI>();
        (ui.manager, ui.template, ui.content) = (manager, Label(Make("Line", null, true).transform).gameObject, ui.transform);
        foreach (var title in new[] { "Find", "Fight" })
        {
            var task = Make(title, null, true).AddComponent<Task>();
            task.title = title;
            manager.GetTask(task);
        }
        Frames(1);
        Assert.Equal(new[] { "Find", "Fight" }, ui.items.Select(t => t.text));
        // A succeeded task drops out, so row 0 reads Fight and row 1 is hidden.
        manager.tasks[0].taskStatus = Task.TaskStatus.Succeeded;
        Frames(1);
        Assert.Equal(("Fight", false), (ui.items[0].text, Shown(ui.items[1])));
    }

    [Fact]
    public void AttackPosePanelNamesPosesAndChecksTheActiveOne()
    {
        var poses = Make("Fighter").AddComponent<AttackPoseManager>();
        foreach (var name in new[] { "Slash", "Thrust" }) poses.poses.Add(new AttackPoseManager.ActionPose { name = name });
        // Pose 1 (Thrust) is the active one, so its toggle is checked.
        poses.UsingPose = 1;
        var ui = Make("Poses").AddComponent<AttackPoseUI>();
        ui.attackPoseManager = poses;
        // There are three toggles for two poses, so the third keeps a null label.
        for (int i = 0; i < 3; i++) Toggle<AttackPoseToggle>(ui.transform);
        Frames(1);
        Assert.Equal(new[] { "Slash", "Thrust", null }, ui.poses.Select(t => t.label.text));
        Assert.True(ui.poses[1].isOn);
    }
}
