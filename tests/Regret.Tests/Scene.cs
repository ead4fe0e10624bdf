/*
 * Base for the test classes: it builds in code what a scene file and its assets would hold and
 * drives the shared frame loop. Construction and Dispose both reset Loop, and Dispose first
 * asserts that Loop collected no exception while frames ran. World must come before Character,
 * because a character takes the growth field that World fills, and the manifests World creates are
 * what later id lookups go through. Player and WeaponPrefab build on those. Tests run one at a
 * time because Loop and the manifest instances are shared state.
 */
using System;
using BehaviorDesigner.Runtime;
using Cinemachine;
using Regret.Core.Controller;
using Regret.Core.Controller.AI;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Internal.Item;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Regret.Tests
{
    /// <summary>Builds what a scene file and its assets would hold, and runs the loop. Each test starts empty.</summary>
    public abstract class Scene : IDisposable
    {
        /// <summary>
        /// Set by World and handed to each character made afterwards; null until World runs.
        /// </summary>
        protected Growth growth;

        protected Scene() => Loop.Reset();

        public void Dispose()
        {
            // Fails the test if Loop collected any exception during its frames, then resets it for
            // the next test.
            Assert.Empty(Loop.exceptions);
            Loop.Reset();
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Loop.Frame();
        }

        /// <summary>
        /// Creates a named ScriptableObject; manifests made this way are later reached through
        /// their static instance, such as ItemManifest.instance.
        /// </summary>
        protected static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Prefab-flagged objects act as templates for items and weapons; SetParent with false
        /// keeps the local transform values.
        /// </summary>
        protected static GameObject Make(string name, Transform parent = null, bool prefab = false)
        {
            var go = new GameObject(name) { isPrefab = prefab };
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Fills assignment slots in the order of the tuples; the effect is not registered, so
        /// callers add it to the manifest themselves.
        /// </summary>
        protected static Effect Effect(uint id, string duration, params (string target, string expression)[] assignments)
        {
            var effect = Asset<Effect>("Effect " + id);
            effect.id = id;
            effect.duration = duration;
            for (int i = 0; i < assignments.Length; i++)
                effect.assignments[i] = new Effect.Assignment { targetAttribute = assignments[i].target, expression = assignments[i].expression };
            return effect;
        }

        /// <summary>The manifests and Growth every character needs, and the ground.</summary>
        protected void World()
        {
            Asset<EffectManifest>("Effect Manifest").effects.Add(Effect(1, "1000"));
            Asset<ItemManifest>("Item Manifest");
            Asset<TalismanManifest>("Talisman Manifest");
            var attack = Asset<AttackManifest>("Attack Manifest");
            // Damage is the precomputed a, which is the attacker's Attack, so a hit does exactly
            // that much.
            attack.precomputedExpressions[0] = new AttackManifest.ComputeExpression { name = "a", expression = "Attack" };
            attack.assignments[0] = new AttackManifest.Assignment("Damage") { expression = "a" };
            growth = Asset<Growth>("Growth");
            // Each curve runs from level 1 to 60; the level tests expect 100 experience, 100
            // MaxHealth and 10 Attack per level above 1 from them.
            growth.levelExperienceAssumption = new AnimationCurve(new Keyframe(1, 0), new Keyframe(60, 5900));
            growth.maxHealthGrowth = new AnimationCurve(new Keyframe(1, 100), new Keyframe(60, 6000));
            growth.attackGrowth = new AnimationCurve(new Keyframe(1, 10), new Keyframe(60, 600));
            growth.defenceGrowth = new AnimationCurve(new Keyframe(1, 10), new Keyframe(60, 600));
            // The ground is 1 unit thick and centred at -0.5, so its top is at y 0, where
            // characters stand.
            var ground = Make("Ground");
            ground.transform.position = new Vector3(0, -0.5f, 0);
            ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
            var camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 1, -5);
        }

        /// <summary>A character as its prefab would hold it: body, hand slot, ragdoll root.</summary>
        protected T Character<T>(string name, Vector3 position, GameObject go = null) where T : BasicController
        {
            // An existing object can be passed in to receive the character components in place of
            // a new one.
            go ??= Make(name);
            go.transform.position = position;
            go.AddComponent<Animator>();
            go.AddComponent<Rigidbody>();
            var body = go.AddComponent<BoxCollider>();
            // The body box spans y 0 to 2 and stands on the ground.
            body.center = new Vector3(0, 1, 0);
            body.size = new Vector3(1, 2, 1);
            go.AddComponent<NavMeshAgent>();
            // Every character gets a Slash pose with a 0.5 s clip.
            go.AddComponent<AttackPoseManager>().poses.Add(new AttackPoseManager.ActionPose { name = "Slash", clip = new AnimationClip { length = 0.5f } });
            var data = go.AddComponent<CharacterData>();
            data.growth = growth;
            // Level 1 unless a test changes it before the first frame, as the level test does.
            data.level = 1;
            // NPC controllers get a BehaviorTree before the controller, an EnmitySystem after it
            // and a Status child.
            bool npc = typeof(NPCController).IsAssignableFrom(typeof(T));
            if (npc) go.AddComponent<BehaviorTree>();
            var controller = go.AddComponent<T>();
            if (npc) go.AddComponent<EnmitySystem>();
            // Ragdoll root and hand slot are children of the character, and the hand sits at (0.5,
            // 1, 0.5) where held items go.
            controller.root = Make("Ragdoll", go.transform);
            controller.handSlot = Make("Hand", go.transform).transform;
            controller.handSlot.localPosition = new Vector3(0.5f, 1, 0.5f);
            if (controller is NPCController n) n.NPCStatus = Make("Status", go.transform);
            return controller;
        }

        /// <summary>The player with the observer camera and the panels its frames touch.</summary>
        protected PlayerController Player(Vector3 position)
        {
            var observer = Make("Observer");
            observer.tag = "Main Observer";
            observer.AddComponent<CinemachineFreeLook>();
            var player = Character<PlayerController>("Player", position);
            player.inspectionPanel = Make("Inspection Panel");
            player.inspectionLabel = Make("Inspection Label").AddComponent<Text>();
            player.inventoryUI = Make("Inventory Panel");
            player.inventoryUI.SetActive(false);
            return player;
        }

        /// <summary>A weapon prefab registered in the Item Manifest.</summary>
        protected static Weapon WeaponPrefab(uint id, float attack, Effect effect, int slots = 0)
        {
            // A Rigidbody and a long thin box collider let dropped copies act as physical bodies;
            // registration lets GetItem and stores find the weapon by id.
            var go = Make("Weapon " + id, null, true);
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 1.5f);
            var weapon = go.AddComponent<Weapon>();
            weapon.id = id;
            weapon.label = "Weapon " + id;
            weapon.attack = attack;
            weapon.effect = effect;
            // Slots start as defaults with no talisman and angle 0, and tests fill the ones they
            // need.
            weapon.slots = new Weapon.Slot[slots];
            ItemManifest.instance.items.Add(weapon);
            return weapon;
        }
    }
}
