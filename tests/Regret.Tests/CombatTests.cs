/*
 * Drives the game's combat and character code through the stubbed engine. Each test builds a scene
 * with the helpers inherited from Scene, usually starting with World(). It then advances time with
 * Frames or Loop.Run and asserts on the state that results. The cases cover spawning from factory
 * placeholders, sword hits that kill and lead to a respawn, one hit per contact, falling with no
 * ground, and player input. They also cover NPC tree tasks, enmity targeting, rotation sway and
 * asset variables. Spawned objects are looked up again by name, so a test only sees a spawn if it
 * is named after its prefab.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Cinemachine;
using Regret.Core;
using Regret.Core.BehaviourTree;
using Regret.Core.Controller;
using Regret.Core.EffectManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Regret.Tests
{
    public class CombatTests : Scene
    {
        /// <summary>
        /// Wraps a raw value the way the input system hands it to handlers: 1f for a button press,
        /// a Vector2 for movement.
        /// </summary>
        static InputAction.CallbackContext Input(object value) => new InputAction.CallbackContext(value);

        /// <summary>An "Orc" prefab as the game loads it, with a ragdoll bone and a sword on its tree.</summary>
        NPCController OrcPrefab(int level, params BehaviorDesigner.Runtime.Tasks.Task[] tasks)
        {
            var orc = Character<NPCController>("Orc", Vector3.zero, Make("Orc", null, true));
            orc.GetComponent<Regret.Core.Data.CharacterData>().level = level;
            // This child bone, with its own collider and rigidbody, is what the death test later
            // checks as the ragdoll.
            var bone = Make("Bone", orc.root.transform);
            bone.AddComponent<BoxCollider>();
            bone.AddComponent<Rigidbody>();
            // The tasks go on the prefab's tree, so each spawned copy carries them.
            orc.GetComponent<BehaviorTree>().tasks.AddRange(tasks);
            return orc;
        }

        /// <summary>
        /// Takes the first object with that name; when none exists, GetComponent on the null result
        /// throws.
        /// </summary>
        static T Spawned<T>(string name) => GameObject.Find(name).GetComponent<T>();

        [Fact]
        public void FactoryPlaceholderSpawnsThePrefabAtItsPose()
        {
            World();
            OrcPrefab(1);
            Character<NPCController>("Guard", new Vector3(3, 0, 2));
            var spot = Make("Spawn").AddComponent<CharacterFactory>();
            spot.type = "Orc";
            spot.transform.position = new Vector3(3, 0, 4);
            // One frame turns the placeholder into an Orc at the placeholder's position and
            // removes the Spawn object.
            Frames(1);
            var orc = Spawned<NPCController>("Orc");
            // A level 1 Orc starts at 100 health; compare 300 at level 3 in the respawn test.
            Assert.Equal(("Orc", 100f), (orc.controllerName, orc.characterData.data.Health));
            Assert.Equal(new Vector3(3, 0, 4), orc.transform.position);
            Assert.Null(GameObject.Find("Spawn"));
            CharacterFactory.Build("Orc");
            // The three are the Guard and the two spawned Orcs, so the prefab itself is not
            // counted.
            Assert.Equal(3, Object.FindObjectsOfType<NPCController>().Length);
        }

        [Fact]
        public void PlayerSwingHitsKillsAndTheOrcRespawns()
        {
            World();
            var poison = Effect(2, "100");
            EffectManifest.instance.effects.Add(poison);
            // Item id 10 is the one that GetItem and PutItemInHand ask for below.
            var sword = WeaponPrefab(10, 400, poison);
            sword.clip = new AnimationClip { length = 0.6f };
            OrcPrefab(3, new PutItemInHand { itemId = 10 });
            var player = Player(Vector3.zero);
            CharacterFactory.Build("Orc", new CharacterFactory.FactoryParameters { position = new Vector3(0, 0, 5), rotation = Quaternion.identity });
            Frames(2);
            player.inventory.GetItem(10);
            player.inventory.PutInHand(0);
            var orc = Spawned<NPCController>("Orc");
            var orcSword = orc.inventory.HandItem;
            player.OnAttack(Input(1f));
            // Two frames let the swing start, so the player's animator controller has been
            // replaced by an override that maps the slash state to the sword's clip.
            Frames(2);
            var animator = player.GetComponent<Animator>();
            Assert.Same(sword.clip, ((AnimatorOverrideController)animator.runtimeAnimatorController)["Sword And Shield Slash"]);
            // The Orc is moved into reach only after the swing has begun, so the hit comes from
            // contact during the swing.
            orc.transform.position = new Vector3(0, 0, 1.2f);
            // One second outlasts the 0.6 s clip, which is why the player is no longer attacking.
            Loop.Run(1f);
            Assert.False(player.IsAttacking());
            Assert.True(orc.characterData.isDead);
            Assert.Equal(20f, player.characterData.Experience);
            Assert.Contains(orc.characterData.effects, e => e.id == 2);
            // Death drops the held sword to the scene root and hands control to the ragdoll bone.
            // The body's animator and collider go off, the bone's collider stays on, its rigidbody
            // stops being kinematic and the status panel hides.
            Assert.Null(orc.inventory.HandItem);
            Assert.Null(orcSword.transform.parent);
            Assert.False(orc.GetComponent<Animator>().enabled);
            Assert.False(orc.GetComponent<Collider>().enabled);
            Assert.True(orc.root.GetComponentInChildren<Collider>().enabled);
            Assert.False(orc.root.GetComponentInChildren<Rigidbody>().isKinematic);
            Assert.False(orc.NPCStatus.activeSelf);
            Loop.Run(10f);
            // False here means the dead Orc has been destroyed, which Unity-style bool conversion
            // reports for destroyed objects.
            Assert.False(orc);
            var fresh = Spawned<NPCController>("Orc");
            Assert.False(fresh.characterData.isDead);
            Assert.Equal(300f, fresh.characterData.data.Health);
        }

        [Fact]
        public void OneContactIsOneHitAndTheDeadTakeNoAttack()
        {
            World();
            var poison = Effect(2, "100");
            EffectManifest.instance.effects.Add(poison);
            WeaponPrefab(10, 20, poison);
            var player = Player(Vector3.zero);
            var orc = Character<NPCController>("Orc", new Vector3(0, 0, 1.2f));
            Frames(2);
            player.inventory.GetItem(10);
            player.inventory.PutInHand(0);
            player.OnAttack(Input(1f));
            Loop.Run(1f);
            float health = orc.characterData.data.Health;
            // 30 * 30 / (30 + 10) = 22.5, give or take a tenth
            Assert.InRange(100f - health, 20.2f, 24.8f);
            // Being hit turns the Orc toward its attacker.
            Assert.Same(player.transform, orc.target);
            player.OnAttack(Input(1f));
            Loop.Run(1f);
            // The Orc never left the blade, so the second swing is the same contact and deals no
            // damage.
            Assert.Equal(health, orc.characterData.data.Health);
            orc.characterData.isDead = true;
            // Stepping away for a frame and coming back makes a fresh contact, so the unchanged
            // health after it comes from the Orc being dead, not from the contact rule.
            orc.transform.position = new Vector3(0, 0, 5);
            Frames(1);
            orc.transform.position = new Vector3(0, 0, 1.2f);
            player.OnAttack(Input(1f));
            Loop.Run(1f);
            Assert.Equal(health, orc.characterData.data.Health);
        }

        [Fact]
        public void CharacterWithNoGroundFallsToDeath()
        {
            World();
            // Nothing is under x = 500. Death comes between 0.15 s and 0.45 s of falling, around
            // the 0.2 s limit.
            var c = Character<BasicController>("Hero", new Vector3(500, 0, 0));
            c.fallToDeathTime = 0.2f;
            Loop.Run(0.15f);
            Assert.False(c.characterData.isDead);
            Loop.Run(0.3f);
            Assert.True(c.characterData.isDead);
        }

        [Fact]
        public void PlayerInputDrivesAnimatorPosesPanelsAndCamera()
        {
            World();
            var player = Player(Vector3.zero);
            // A second pose lets input 2 select index 1; input 3 has no pose to pick and leaves
            // the index at 1.
            player.GetComponent<Regret.Core.SkillManagement.AttackPoseManager>().poses.Add(new Regret.Core.SkillManagement.AttackPoseManager.ActionPose { name = "Thrust" });
            var animator = player.GetComponent<Animator>();
            Frames(1);
            Assert.Same(player.transform, GameObject.FindGameObjectWithTag("Main Observer").GetComponent<CinemachineFreeLook>().Follow);
            player.OnMove(Input(new Vector2(0, 1)));
            player.OnSprint(Input(1f));
            player.OnJump(Input(1f));
            Loop.Run(1f);
            // Sprinting forward puts InY near 2, where the NPC test below reads about 1 for
            // walking.
            Assert.InRange(animator.GetFloat("InY"), 1.9f, 2f);
            Assert.True(player.GetComponent<Rigidbody>().velocity.y >= player.jumpPower);
            // The Jump parameter mirrors the body's vertical velocity.
            Assert.Equal(player.GetComponent<Rigidbody>().velocity.y, animator.GetFloat("Jump"));
            player.OnAttackPose(Input(2f));
            Assert.Equal(1, player.attackPoseManager.UsingPose);
            player.OnAttackPose(Input(3f));
            Assert.Equal(1, player.attackPoseManager.UsingPose);
            // The first press opens the inventory panel and shows the cursor. The second closes
            // it, zeroes mouseHigherControl and locks the cursor again.
            player.OnInventory(Input(1f));
            Frames(1);
            Assert.True(player.inventoryUI.activeSelf);
            Assert.True(Cursor.visible);
            player.OnInventory(Input(1f));
            Frames(1);
            Assert.Equal(0, player.mouseHigherControl);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // With the camera turned to yaw 90, a second of frames turns the player to face the
            // same way.
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            Loop.Run(1f);
            Assert.InRange(player.transform.rotation.eulerAngles.y, 89f, 91f);
            // Once look-around is on, turning the camera to 180 no longer turns the player, who
            // stays at 90.
            player.OnLookAround(Input(1f));
            Camera.main.transform.rotation = Quaternion.Euler(0, 180, 0);
            Loop.Run(1f);
            Assert.InRange(player.transform.rotation.eulerAngles.y, 89f, 91f);
            Assert.Contains("Health: 100", GUILayout.Labels);
        }

        [Fact]
        public void NpcTreeArmsAndAttacksAndWalksWhereTheAgentWants()
        {
            World();
            WeaponPrefab(10, 5, null);
            var orc = Character<NPCController>("Orc", Vector3.zero);
            // This Orc has no item to hold, so HasHandItem fails and Attack never runs.
            orc.GetComponent<BehaviorTree>().tasks.AddRange(new BehaviorDesigner.Runtime.Tasks.Task[] { new HasHandItem(), new Attack() });
            // Forward agent velocity alone shows up as walking, InY about 1.
            orc.GetComponent<UnityEngine.AI.NavMeshAgent>().desiredVelocity = new Vector3(0, 0, 1);
            var armed = Character<NPCController>("Armed", new Vector3(5, 0, 0));
            armed.GetComponent<BehaviorTree>().tasks.AddRange(new BehaviorDesigner.Runtime.Tasks.Task[] { new PutItemInHand { itemId = 10 }, new HasHandItem(), new Attack() });
            Loop.Run(0.4f);
            Assert.False(orc.IsAttacking());
            Assert.InRange(orc.GetComponent<Animator>().GetFloat("InY"), 0.8f, 1f);
            var forward = Camera.main.transform.position - orc.NPCStatus.transform.position;
            // The status panel turns to face the camera in the horizontal plane only; the vertical
            // part of the offset is dropped.
            Assert.Equal(Quaternion.LookRotation(new Vector3(forward.x, 0, forward.z)).eulerAngles, orc.NPCStatus.transform.rotation.eulerAngles);
            Assert.Equal(10u, armed.inventory.HandItem.id);
            Assert.True(armed.IsAttacking());
        }

        [Fact]
        public void EnmityPicksTheLivingCharacterInRangeWithMostPositiveEnmity()
        {
            World();
            var orc = Character<NPCController>("Orc", Vector3.zero);
            var near = Character<BasicController>("Near", new Vector3(3, 0, 0));
            var dead = Character<BasicController>("Dead", new Vector3(-3, 0, 0));
            var far = Character<BasicController>("Far", new Vector3(0, 0, 30));
            Frames(1);
            var enmity = orc.enmitySystem;
            // No enmity yet means no target.
            Assert.Null(enmity.GetTarget());
            enmity.ModifyEnmity(near, 1);
            enmity.ModifyEnmity(dead, 5);
            enmity.ModifyEnmity(far, 9);
            dead.characterData.isDead = true;
            Frames(1);
            // Near wins with the smallest enmity. Dead is skipped for being dead and Far for being
            // 30 units away.
            Assert.Same(near.transform, orc.target);
            enmity.ModifyEnmity(near, -1);
            // Enmity back to zero no longer counts, so only a positive value picks a target.
            Assert.Null(enmity.GetTarget());
        }

        [Fact]
        public void RotationOffsetSwaysAroundItsStartInSelfOrWorldSpace()
        {
            var parent = Make("Parent");
            parent.transform.rotation = Quaternion.Euler(0, 90, 0);
            var sways = new List<RotationOffset>();
            foreach (var space in new[] { Space.Self, Space.World })
            {
                var sway = Make(space.ToString(), parent.transform).AddComponent<RotationOffset>();
                sway.transform.localRotation = Quaternion.Euler(0, 30, 0);
                (sway.space, sway.Offset) = (space, Mathf.PI / 2);
                sways.Add(sway);
            }
            Frames(1);
            // Each sway ends 15 degrees past its start. Self space moves the local yaw from 30 to
            // 45. World space moves the world yaw from 120 (parent 90 plus 30) to 135.
            Assert.InRange(sways[0].transform.localRotation.eulerAngles.y, 44.9f, 45.1f);
            Assert.InRange(sways[1].transform.rotation.eulerAngles.y, 134.9f, 135.1f);
        }

        [Fact]
        public void AssetVariablesReachTheSpawnedChildAndTheOwnAsset()
        {
            var prefab = Make("Chest", null, true);
            prefab.AddComponent<Asset>();
            var variables = new[] { new Asset.Variable { name = "gold", value = "5" } };
            var spawner = Make("Spawner");
            // Both objects stay inactive while their components are set up, so the asset and
            // variables are in place when they are switched on.
            spawner.SetActive(false);
            var instantiator = spawner.AddComponent<AssetInstantiator>();
            (instantiator.asset, instantiator.variables) = (prefab, variables);
            var own = Make("Own");
            own.SetActive(false);
            own.AddComponent<AssetParameter>().variables = variables;
            spawner.SetActive(true);
            own.SetActive(true);
            Frames(1);
            // The very same array arrives on the clone and on the own Asset; it is not copied.
            Assert.Same(variables, spawner.transform.Find("Chest(Clone)").GetComponent<Asset>().variables);
            Assert.Same(variables, own.GetComponent<Asset>().variables);
            // Both helper components remove themselves after doing their work.
            Assert.Null(spawner.GetComponent<AssetInstantiator>());
            Assert.Null(own.GetComponent<AssetParameter>());
        }
    }
}
