/*
 * Drives Fungus flowcharts through NPC interaction, tasks, trigger volumes, the runtime object
 * resolver and store NPCs, in worlds built by Scene. The Note command records its text in a shared
 * static log, runs an optional action and either continues or holds its block until Continue is
 * called, so tests can read which blocks ran and in what order. Charts are game objects carrying a
 * FlowchartPriority: its usage names the NPC, and its priority ranks it against that NPC's other
 * charts. The NPC runs the Start block of its best enabled chart when the player picks it or when
 * Interact is called directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fungus;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using Regret.Core.Plot;
using Regret.Core.Store;
using Regret.Core.TaskSystem;
using Regret.Core.TaskSystem.Details;
using Regret.Internal.Controller;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Status = Regret.Core.TaskSystem.Task.TaskStatus;

namespace Regret.Tests;

public class PlotTests : Scene
{
    // Logs, acts, and goes on unless it holds (as a Say waits for a click).
    public class Note : Command
    {
        /// <summary>
        /// Static, so it outlives each test instance; the constructor clears it before every test.
        /// </summary>
        public static readonly List<string> log = new();
        public string text; public bool hold; public Action act;
        public override void OnEnter() { log.Add(text); act?.Invoke(); if (!hold) Continue(); }
    }

    public PlotTests() => Note.log.Clear();

    static void Logged(params string[] texts) => Assert.Equal(texts, Note.log);

    /// <summary>
    /// A callback context holding the value 1, which OnPick receives as a press.
    /// </summary>
    static readonly InputAction.CallbackContext press = new(1f);

    /// <summary>
    /// Adds a component and sets it up before returning it, so the chart and command helpers stay
    /// single expressions.
    /// </summary>
    static T Add<T>(GameObject g, Action<T> set) where T : Component
    {
        var c = g.AddComponent<T>(); set(c); return c;
    }

    static Note N(GameObject g, string text, bool hold = false, Action act = null)
        => Add<Note>(g, n => (n.text, n.hold, n.act) = (text, hold, act));

    static Block AddBlock(GameObject g, string name, params Command[] commands)
        => Add<Block>(g, b => { b.blockName = name; b.commandList.AddRange(commands); });

    /// <summary>
    /// Makes a chart object whose FlowchartPriority has the given usage and priority; a parent
    /// places it under another object, as the task's talk chart below sits under its task prefab.
    /// </summary>
    static GameObject Chart(string usage, int priority, Transform parent = null)
        => Add<FlowchartPriority>(Make("Chart", parent), p => (p.usage, p.priority) = (usage, priority)).gameObject;

    /// <summary>
    /// Registers a prefab-flagged item under its id so that inventory calls can find it.
    /// </summary>
    static Item Item(uint id)
        => Add<Item>(Make("Item " + id, null, true), i => { i.id = id; ItemManifest.instance.items.Add(i); });

    // World() and a player off the camera's line of sight.
    PlayerController Player()
    {
        World();
        var p = Player(new Vector3(2, 0, -3));
        // The player's TaskManager is the one TaskManager.Singleton reaches in these tests, and an
        // inspection mask of ~0 lets inspection hit every layer within 10 units.
        p.gameObject.AddComponent<TaskManager>();
        (p.inspectionMask, p.inspectionRange) = (~0, 10);
        return p;
    }

    T Npc<T>(string name, Vector3 at = default) where T : TalkableNPCController
    {
        var npc = Character<T>(name, at);
        // Both names are set to the chart usage, so charts with that usage match and the
        // inspection label shows it.
        npc.controllerName = npc.displayName = name;
        return npc;
    }

    [Fact]
    public void PickedNpcInSightTalksUntilEndInteraction()
    {
        var me = Player();
        var npc = Npc<TalkableNPCController>("Guard");
        var chart = Chart("Guard", 0);
        var wait = N(chart, "hello", true);
        AddBlock(chart, "Start", wait, chart.AddComponent<EndInteraction>());
        // Two frames let inspection find the guard in range and show its name.
        Frames(2);
        Assert.True(me.inspectionPanel.activeSelf);
        Assert.Equal("Guard", me.inspectionLabel.text);
        me.OnPick(press);
        // The pick starts the interaction, and the held note keeps it open with the cursor shown
        // and the guard turned toward the player, who stands at negative z from it.
        Frames(10);
        Logged("hello");
        Assert.Same(me, npc.InteractingController);
        Assert.True(Cursor.visible);
        Assert.True(npc.transform.forward.z < -0.5f); // faces the player
        // Continuing lets EndInteraction run, and one frame later the interacting controller is
        // cleared and the cursor hidden.
        wait.Continue();
        Frames(1);
        Assert.Null(npc.InteractingController);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void NpcTalksByBestEnabledFlowchartNotWithATargetPlainOneLogs()
    {
        var me = Player();
        Character<BasicController>("Crate", default).controllerName = "Crate";
        var npc = Npc<TalkableNPCController>("Guard", new Vector3(0, 0, 3));
        // Four charts: Guard 1 and 3 enabled, Guard 5 disabled, and one for Crate; each Start
        // block logs usage plus priority, so the log names the one that ran.
        foreach (var (usage, priority, on) in new[] { ("Guard", 1, true), ("Guard", 3, true), ("Guard", 5, false), ("Crate", 9, true) })
        {
            var chart = Chart(usage, priority);
            chart.GetComponent<FlowchartPriority>().enabled = on;
            AddBlock(chart, "Start", N(chart, usage + priority));
        }
        Frames(1);
        // The pick lands on the crate, a plain BasicController, which only writes a console line;
        // stdout goes to a StringWriter for that frame so the line can be read, and no mouse
        // control is taken.
        me.OnPick(press);
        var (console, log) = (Console.Out, new StringWriter());
        Console.SetOut(log);
        Frames(1);
        Console.SetOut(console);
        Assert.Contains("Try interact with Crate", log.ToString());
        Assert.Equal(0, me.mouseHigherControl);
        // Guard 3 wins as the highest priority among the enabled charts, since Guard 5 is
        // disabled.
        npc.Interact(me);
        Logged("Guard3");
        // With enmity toward the player the guard refuses: there is no interacting controller and
        // nothing new in the log.
        npc.enmitySystem.ChangeEnmity(me, 1);
        Frames(1);
        npc.Interact(me);
        Assert.Null(npc.InteractingController);
        Logged("Guard3");
    }

    [Fact]
    public void GivenTaskIsCheckedDeliveredRewardedAndEnded()
    {
        var me = Player();
        Item(7); Item(8);
        var npc = Npc<TalkableNPCController>("Guard");
        // The task UI lists the tasks of the player's manager, one text row per task, cloned from
        // the prefab-flagged template.
        var ui = Add<TaskSystemUI>(Make("Tasks"), u => (u.manager, u.template, u.content) = (me.GetComponent<TaskManager>(), Make("Title", null, true).AddComponent<Text>().gameObject, u.transform));
        var g = Make("Fetch", null, true);
        var task = Add<Task>(g, t => t.title = "Fetch apples");
        // The task's Start block sets progress, collects two of item 7, marks the task Succeeded,
        // then gives one item 8.
        AddBlock(g, "Start", g.AddComponent<SetProgress>(), Add<GetItems>(g, c => (c.id, c.totalItems) = (7, 2)),
            Add<SetProgress>(g, c => c.taskStatus = Status.Succeeded), Add<GiveItem>(g, c => (c.id, c.totalItems) = (8, 1)));
        // The talk chart, at priority 1, is a child of the task prefab and only competes once the
        // task has been given, so the first Interact runs the giver chart at priority 0.
        var talk = Chart("Guard", 1, g.transform);
        var check = talk.AddComponent<CheckStatus>();
        check.inProgress.block = AddBlock(talk, "Busy", N(talk, "busy"));
        check.succeeded.block = AddBlock(talk, "Thanks", N(talk, "thanks"));
        AddBlock(talk, "Start", check);
        var giver = Chart("Guard", 0);
        AddBlock(giver, "Start", Add<GiveTask>(giver, c => c.task = task));
        Frames(1);
        npc.Interact(me);
        Frames(1);
        var given = Assert.Single(ui.manager.tasks);
        Assert.Equal("Fetch apples", ui.items[0].text);
        me.inventory.GetItem(7);
        npc.Interact(me); // one apple of two: taken, and the block stops
        Assert.Empty(me.inventory);
        // One more apple completes the two needed and the other stays, so the inventory ends with
        // one item 7 and the reward 8; the log shows busy from the earlier visit and thanks from
        // this one.
        me.inventory.GetItem(7, 2);
        npc.Interact(me);
        Logged("busy", "thanks");
        Assert.Equal(new uint[] { 7, 8 }, new List<Item>(me.inventory).ConvertAll(i => i.id));
        // A frame later the manager has ended the succeeded task, the given task's talk chart is
        // disabled and its UI row is hidden.
        Frames(1);
        Assert.Empty(ui.manager.tasks);
        Assert.False(given.GetComponentInChildren<FlowchartPriority>().enabled);
        Assert.False(ui.items[0].gameObject.activeSelf);
    }

    [Fact]
    public void CheckStatusRunsTheStatusBranchAndStopsItsBlock()
    {
        var g = Make("Task").AddComponent<Task>().gameObject;
        var set = g.AddComponent<SetProgress>();
        AddBlock(g, "Start", set);
        var check = g.AddComponent<CheckStatus>();
        var b = new Block[4];
        // Blocks b0 to b3 log the status names in enum order, which the final log shows to be
        // InProgress, Succeeded, Failed, Inactive.
        for (int i = 0; i < 4; i++) b[i] = AddBlock(g, "b" + i, N(g, "" + (Status)i));
        (check.inProgress.block, check.succeeded.block, check.failed.block, check.inactive.block) = (b[0], b[1], b[2], b[3]);
        AddBlock(g, "Check", check, N(g, "after"));
        var f = g.GetComponent<Flowchart>();
        Frames(1);
        // Each status runs only its own branch and the Check block stops there, so "after" is
        // never logged inside the loop.
        foreach (Status status in Enum.GetValues(typeof(Status)))
        {
            set.taskStatus = status;
            f.ExecuteBlock("Check");
        }
        // With no block for the current status, left at Inactive by the loop, CheckStatus lets the
        // Check block go on and "after" is logged.
        check.inactive.block = null;
        f.ExecuteBlock("Check");
        Logged("InProgress", "Succeeded", "Failed", "Inactive", "after");
    }

    [Fact]
    public void ManagerEndsOnlyFinishedTasksAndThereIsOnlyOne()
    {
        var manager = Make("Manager").AddComponent<TaskManager>();
        var second = Make("Second").AddComponent<TaskManager>();
        var prefab = Make("Task", null, true).AddComponent<Task>();
        Frames(1);
        // Only one TaskManager survives a frame; the second is destroyed and so compares false.
        Assert.False(second);
        // The singleton instantiates the prefab twice.
        for (int i = 0; i < 2; i++) TaskManager.Singleton.GetTask(prefab);
        var going = manager.tasks[1];
        // After a frame the failed task is gone and the in-progress one stays; EndTask then
        // removes it and destroys it.
        manager.tasks[0].taskStatus = Status.Failed;
        Frames(1);
        Assert.Equal(new[] { going }, manager.tasks);
        going.EndTask();
        Frames(1);
        Assert.Empty(manager.tasks);
        Assert.False(going);
    }

    [Fact]
    public void PlayerInAVolumeStartsBlocksListeningForItsMessage()
    {
        var me = Player();
        var volume = Make("Volume");
        volume.AddComponent<BoxCollider>().isTrigger = true;
        volume.AddComponent<VolumeTask>().message = "Arrived";
        var chart = Make("Plot").AddComponent<Flowchart>().gameObject;
        AddBlock(chart, "Arrival", N(chart, "arrived")).message = "Arrived";
        AddBlock(chart, "Leaving", N(chart, "left")).message = "Left";
        Frames(1); // only the ground touches it
        Logged();
        // At the origin the player is inside the volume, which sends Arrived and starts only the
        // block listening for it; the Left block never runs.
        me.transform.position = default;
        Frames(1);
        Logged("arrived");
    }

    [Fact]
    public void ResolverFindsCallsAssignsAndMovesItems()
    {
        var me = Player();
        Item(5);
        var npc = Npc<TalkableNPCController>("Guard");
        var resolver = Make("Plot").AddComponent<RuntimeObjectResolver>();
        var flowchart = resolver.gameObject.AddComponent<Flowchart>();
        Frames(1);
        // The guard is found by name and stored in the flowchart's ResolvedObject variable.
        resolver.ResolveObject("Guard");
        Assert.Same(npc.gameObject, flowchart.GetGameObjectVariable("ResolvedObject"));
        // A call on an unknown name must not throw; Attack called on the guard starts its attack.
        resolver.Call("Nobody", "Attack");
        resolver.Call("Guard", "Attack");
        Assert.True(npc.IsAttacking());
        // The task goes to TaskManager.Singleton, here the player's manager.
        resolver.AssignTask(Make("Task", null, true).AddComponent<Task>());
        Assert.Single(TaskManager.Singleton.tasks);
        // Give and take act on the player's inventory: one item 5 is given, so asking to take 3
        // returns 1.
        resolver.GiveItem(5);
        Assert.Equal(1, resolver.TakeItem(5, 3));
        Assert.Empty(me.inventory);
    }

    [Fact]
    public void StoreNpcOpensItsDrawnSalesToTheInteractingPlayer()
    {
        var me = Player();
        var ui = me.storeUI = Make("Store UI").AddComponent<StoreUI>();
        ui.gameObject.SetActive(ui.enabled = false); // the listing is the store panel's job
        var store = Asset<StoreAsset>("Store");
        store.goods.Add(new StoreAsset.Good { item = Item(3), count = 2, price = 10 });
        // A salesCount of 3 with one good still gives three sales, so entries are drawn per count.
        var npc = Npc<StoreNPCController>("Merchant");
        (npc.storeAsset, npc.salesCount) = (store, 3);
        var chart = Chart("Merchant", 0);
        var wait = N(chart, "welcome", true);
        AddBlock(chart, "Start", wait, N(chart, "open", act: npc.OpenStore));
        // After a frame the NPC holds a clone with its sales drawn, and the shared asset's sales
        // stay empty.
        Frames(1);
        Assert.NotSame(store, npc.storeAsset);
        Assert.Equal(3, npc.storeAsset.sales.Count);
        Assert.Empty(store.sales);
        me.OnPick(press);
        Frames(1);
        // Continuing runs the open note, whose action opens the store UI for the interacting
        // player with mouse control at 2; a frame later it is 1.
        wait.Continue();
        Assert.True(ui.gameObject.activeSelf);
        Assert.Same(npc.storeAsset, ui.store);
        Assert.Equal(2, me.mouseHigherControl);
        Frames(1);
        Assert.Equal(1, me.mouseHigherControl);
        // A second OpenStore while the store is open does not stack: one CloseStore hides the UI
        // and brings mouse control to 0.
        npc.OpenStore();
        me.CloseStore();
        Assert.False(ui.gameObject.activeSelf);
        Assert.Equal(0, me.mouseHigherControl);
    }
}
