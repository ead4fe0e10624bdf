// The start: does the engine's part of loading a scene. It builds in code what the scene file and its assets
// would hold, then runs the frame loop for a fixed span of game time. The game's own scripts do the rest.
using System;
using System.Linq;
using BehaviorDesigner.Runtime;
using Cinemachine;
using Regret.Core;
using Regret.Core.BehaviourTree;
using Regret.Core.Controller;
using Regret.Core.Controller.AI;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Core.TaskSystem;
using Regret.Internal.Item;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Every asset comes from ScriptableObject.CreateInstance and takes its name here;
    /// ItemManifest.instance asks for its manifest by the string "Item Manifest", the name given
    /// below.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// Because worldPositionStays is false, a new child keeps its zero local position and sits on
    /// its parent. On a child, isPrefab reads the flag of the root, so a flag set on a root covers
    /// the whole hierarchy.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool prefab = false)
    {
        var go = new GameObject(name) { isPrefab = prefab };
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// The asset is named "Effect " plus its id, so id 2 gives "Effect 2", and the duration is kept
    /// as text.
    /// </summary>
    static Effect Effect(uint id, string duration)
    {
        var effect = Asset<Effect>("Effect " + id);
        (effect.id, effect.duration) = (id, duration);
        return effect;
    }

    /// <summary>A character's body: animator, rigidbody, collider, agent, attack pose, hand slot and ragdoll.</summary>
    static T Character<T>(GameObject go, Growth growth, int level) where T : BasicController
    {
        go.AddComponent<Animator>();
        go.AddComponent<Rigidbody>();
        var body = go.AddComponent<BoxCollider>();
        (body.center, body.size) = (new Vector3(0, 1, 0), new Vector3(1, 2, 1));
        go.AddComponent<NavMeshAgent>();
        // The only attack pose is "Slash", with a 0.5 s clip.
        go.AddComponent<AttackPoseManager>().poses.Add(new AttackPoseManager.ActionPose { name = "Slash", clip = new AnimationClip { name = "Slash", length = 0.5f } });
        var data = go.AddComponent<CharacterData>();
        (data.growth, data.level) = (growth, level);
        // The test compares exact types. Only an NPCController body gets a BehaviorTree, added
        // before the controller, and an EnmitySystem, added after it; a PlayerController gets
        // neither.
        if (typeof(T) == typeof(NPCController)) go.AddComponent<BehaviorTree>();
        var controller = go.AddComponent<T>();
        if (typeof(T) == typeof(NPCController)) go.AddComponent<EnmitySystem>();
        // The ragdoll root is an empty child holding one "Hips" rigidbody. The hand slot is a
        // separate child placed at (0.5, 1, 0.5) relative to the body.
        controller.root = Make("Ragdoll", go.transform);
        Make("Hips", controller.root.transform).AddComponent<Rigidbody>();
        controller.handSlot = Make("Hand", go.transform).transform;
        controller.handSlot.localPosition = new Vector3(0.5f, 1, 0.5f);
        return controller;
    }

    /// <summary>
    /// Builds the assets first, then the orc prefab that uses them, then the scene. After one frame
    /// it arms the player and runs sixteen one-second rounds, printing the labels and the orc's
    /// health after each. The exit code is 1 when the loop recorded any exception.
    /// </summary>
    static void Main()
    {
        // Assets, named as the game loads them.
        var attack = Asset<AttackManifest>("Attack Manifest");
        // The Damage assignment's expression is "power", the name of the precomputed expression
        // whose text is "Attack".
        attack.precomputedExpressions[0] = new AttackManifest.ComputeExpression { name = "power", expression = "Attack" };
        attack.assignments[0] = new AttackManifest.Assignment("Damage") { expression = "power" };
        // The bleeding effect (id 2) is kept in a variable because the sword carries it as well as
        // the manifest.
        var bleeding = Effect(2, "3");
        Asset<EffectManifest>("Effect Manifest").effects.AddRange(new[] { Effect(1, "100000"), bleeding });
        Asset<TalismanManifest>("Talisman Manifest");
        var growth = Asset<Growth>("Growth");
        // Each curve is keyed at levels 1 and 60: experience from 0 to 5900, max health from 100
        // to 6000, attack and defence from 10 to 600.
        growth.levelExperienceAssumption = new AnimationCurve(new Keyframe(1, 0), new Keyframe(60, 5900));
        growth.maxHealthGrowth = new AnimationCurve(new Keyframe(1, 100), new Keyframe(60, 6000));
        // Attack and defence share one curve object, so changing the keys of either changes both.
        growth.attackGrowth = growth.defenceGrowth = new AnimationCurve(new Keyframe(1, 10), new Keyframe(60, 600));
        // This is a prefab root, so GameObject.Find never returns it; the item manifest holds its
        // Weapon as item 1.
        var sword = Make("Sword", null, true);
        sword.AddComponent<Rigidbody>();
        sword.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 1.5f);
        var weapon = sword.AddComponent<Weapon>();
        (weapon.id, weapon.label, weapon.attack, weapon.effect) = (1, "Sword", 40, bleeding);
        Asset<ItemManifest>("Item Manifest").items.Add(weapon);

        // The enemy prefab: its tree puts a sword in hand and swings it.
        var orcPrefab = Character<NPCController>(Make("Orc", null, true), growth, 3);
        orcPrefab.NPCStatus = Make("Status", orcPrefab.transform);
        // Per the stub Behavior, these tasks run as one repeating sequence: put item 1 in hand,
        // then attack.
        orcPrefab.GetComponent<BehaviorTree>().tasks.AddRange(new BehaviorDesigner.Runtime.Tasks.Task[] { new PutItemInHand { itemId = 1 }, new Attack() });

        // The scene.
        var ground = Make("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        var camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 2, -6);
        var observer = Make("Main Observer");
        observer.tag = "Main Observer";
        observer.AddComponent<CinemachineFreeLook>();
        Make("EventSystem").AddComponent<EventSystem>();
        var player = Character<PlayerController>(Make("Player"), growth, 10);
        player.gameObject.AddComponent<TaskManager>();
        player.inspectionPanel = Make("Inspection Panel");
        player.inspectionLabel = Make("Inspection Label").AddComponent<Text>();
        player.inventoryUI = Make("Inventory Panel");
        player.inventoryUI.SetActive(false);
        var spawn = Make("Orc Spawn").AddComponent<CharacterFactory>();
        spawn.type = "Orc";
        // The spawn stands 5 units ahead of the player. Turned 180 degrees about Y, its forward is
        // (0, 0, -1), facing the player at the origin.
        spawn.transform.position = new Vector3(0, 0, 5);
        spawn.transform.rotation = Quaternion.Euler(0, 180, 0);

        Loop.Frame();
        // Item 1 is the sword; PutInHand is passed index 0.
        player.inventory.GetItem(1);
        player.inventory.PutInHand(0);

        // Each second the orc steps into reach, the player swings, and the orc steps back out.
        for (int second = 1; second <= 16; second++)
        {
            // The orc is looked up again each round by name. The prefab is also called "Orc", but
            // Find skips prefabs, so only a scene object can match.
            var orc = GameObject.Find("Orc");
            // At z = 1.2 the orc's 1-unit-wide box spans z 0.7 to 1.7.
            orc.transform.position = new Vector3(0, 0, 1.2f);
            player.OnAttack(new InputAction.CallbackContext(1f));
            // 0.6 s in reach, longer than the 0.5 s Slash clip, plus 0.4 s out of reach makes one
            // second of game time per round, sixteen in all.
            Loop.Run(0.6f);
            orc.transform.position = new Vector3(0, 0, 5);
            Loop.Run(0.4f);
            var enemy = GameObject.Find("Orc").GetComponent<CharacterData>();
            // Health prints with no decimals, so 312.6 shows as 313.
            Console.WriteLine($"[{second,2}s] {string.Join(" | ", GUILayout.Labels)} || Orc health: {enemy.data.Health:F0}{(enemy.isDead ? " (dead)" : "")}");
        }
        Console.WriteLine($"Errors: {Loop.exceptions.Count}");
        Environment.Exit(Loop.exceptions.Count == 0 ? 0 : 1);
    }
}
