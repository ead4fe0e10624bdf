/*
 * A character controller shared by the player and NPCs. It turns movement, jump and attack flags
 * set by subclasses into Animator parameters, and moves the Rigidbody with the animator's root
 * motion. Start caches components and subscribes to Inventory and CharacterData events: items are
 * moved between hand and world, the hand weapon is notified at each combat stage, effect particles
 * are spawned or removed, and death switches the body to a ragdoll. FixedUpdate measures ground
 * distance and handles falling, then jumping, then smoothed movement. Update runs the attack
 * state, and OnAnimatorMove applies horizontal root motion only while grounded.
 */
using UnityEngine;
using Regret.Core.ItemManagement;
using Regret.Core.Data;
using Regret.Core.SkillManagement;
using Regret.Core.EffectManagement;
using Regret.Internal.Item;
using System;
using UnityEngine.AI;
using CallTime = Regret.Core.EffectManagement.Talisman.CallTime;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    [RequireComponent(typeof(CharacterData))]
    public class BasicController : MonoBehaviour, IInteractable
    {
        public delegate void InteractionCallback(PlayerController sender, System.Object data);
        /// <summary>
        /// Declared virtual so subclasses can override it.
        /// </summary>
        public virtual event InteractionCallback OnInteractEvent;

        [HideInInspector]
        public Inventory inventory;
        [HideInInspector]
        public CharacterData characterData;
        [HideInInspector]
        public AttackPoseManager attackPoseManager;
        [HideInInspector]
        public NavMeshAgent agent;

        protected Animator m_Animator;
        protected Rigidbody m_Rigidbody;
        /// <summary>
        /// mv is the raw movement input written by subclasses; mvc is the smoothed copy sent to the
        /// animator.
        /// </summary>
        protected Vector2 mv, mvc;
        /// <summary>
        /// Seconds spent with no ground found below; it resets to 0 as soon as the ground raycast
        /// hits.
        /// </summary>
        private float fallTime;

        protected bool sprint, jump, interact, attack;
        /// <summary>
        /// groundDistance is written by CalcGroundDistance; turnDelta is left for subclasses to
        /// fill.
        /// </summary>
        protected float groundDistance, turnDelta;

        public float jumpPower = 4f;
        public float groundedCheckDistance = 0.1f;
        /// <summary>
        /// Falling for longer than this many seconds with nothing below kills the character.
        /// </summary>
        public float fallToDeathTime = 5f;

        public string controllerName;
        public string displayName;

        public Transform handSlot;
        /// <summary>
        /// The ragdoll hierarchy, whose colliders and bodies are toggled in Start and OnDead.
        /// </summary>
        public GameObject root;

        /// <summary>
        /// Looks the object up by name with GameObject.Find; the result is null when no object has
        /// that name or the object has no BasicController.
        /// </summary>
        public static BasicController Find(string repr)
        {
            GameObject gameObject = GameObject.Find(repr);
            return gameObject?.GetComponent<BasicController>();
        }

        protected virtual void Start()
        {
            m_Animator = GetComponent<Animator>();
            m_Rigidbody = GetComponent<Rigidbody>();

            inventory = GetComponent<Inventory>();
            characterData = GetComponent<CharacterData>();
            attackPoseManager = GetComponent<AttackPoseManager>();
            agent = GetComponent<NavMeshAgent>();

            // Binding event
            inventory.ChangeHandItemEvent += OnRebindItem;
            inventory.GetItemEvent += OnGetItem;
            inventory.DropItemEvent += OnDropItem;

            // Binding value update method
            characterData.OnBeforeBeingAttackedEvent += (FunctionalTable t) =>
            {
                // This and the four handlers below pass the event's table to the hand weapon, each
                // with its own CallTime; when the hand item is not a Weapon, nothing happens.
                if(inventory.HandItem is Weapon weapon)
                {
                    weapon.UpdateData(t, CallTime.BeforeBeingAttacked);
                }
            };
            characterData.OnAfterBeingAttackedEvent += (FunctionalTable t) =>
            {
                if (inventory.HandItem is Weapon weapon)
                {
                    weapon.UpdateData(t, CallTime.AfterBeingAttacked);
                }
            };
            characterData.OnBeforeAttackEvent += (FunctionalTable t) =>
            {
                if (inventory.HandItem is Weapon weapon)
                {
                    weapon.UpdateData(t, CallTime.BeforeAttack);
                }
            };
            characterData.OnAfterAttackEvent += (FunctionalTable t) =>
            {
                if (inventory.HandItem is Weapon weapon)
                {
                    weapon.UpdateData(t, CallTime.AfterAttack);
                }
            };
            characterData.OnUpdateEvent += (FunctionalTable t) =>
            {
                if (inventory.HandItem is Weapon weapon)
                {
                    weapon.UpdateData(t, CallTime.Normal);
                }
            };

            characterData.OnAddEffect += OnAddEffect;
            characterData.OnRemoveEffect += OnRemoveEffect;

            characterData.OnDeadEvent += OnDead;
            characterData.OnRespawnEvent += () =>
            {
                // Respawning removes this character's object entirely instead of reviving it.
                Destroy(gameObject);
            };

            // Initialize physics configuration
            foreach (Collider collider in root.GetComponentsInChildren<Collider>())
            {
                // Ragdoll colliders stay off and its bodies kinematic while animated, so physics
                // does not move the skeleton until OnDead reverses both.
                collider.enabled = false;
            }
            foreach (Rigidbody rigidbody in root.GetComponentsInChildren<Rigidbody>())
            {
                rigidbody.isKinematic = true;
            }
        }

        void OnAddEffect(Effect effect)
        {
            if (effect.particle)
            {
                // Replaces the effect's prefab reference with the spawned child instance, so
                // OnRemoveEffect destroys that instance rather than the prefab.
                effect.particle = Instantiate(effect.particle, transform.position, transform.rotation, transform);
            }
        }

        void OnRemoveEffect(Effect effect)
        {
            if (effect.particle)
            {
                Destroy(effect.particle);
            }
        }

        /// <summary>
        /// Drops every item, hands the body over to physics as a ragdoll, then disables the main
        /// collider and makes the main rigidbody kinematic so they stop interfering with the
        /// ragdoll bodies.
        /// </summary>
        void OnDead()
        {
            // Drop all items
            foreach (Item item in inventory)
            {
                inventory.DropItem(item);
            }

            // Use ragdoll
            m_Animator.enabled = false;
            foreach (Collider collider in root.GetComponentsInChildren<Collider>())
            {
                collider.enabled = true;
            }
            foreach (Rigidbody rigidbody in root.GetComponentsInChildren<Rigidbody>())
            {
                rigidbody.isKinematic = false;
            }
            GetComponent<Collider>().enabled = false;
            m_Rigidbody.isKinematic = true;
        }

        void OnDropItem(Item item)
        {
            GameObject obj = item.gameObject;
            obj.layer = 0;
            obj.GetComponent<Rigidbody>().isKinematic = false;
            obj.GetComponent<Collider>().isTrigger = false;
            // The offset is applied while the item is still parented to the hand. SetParent(null)
            // keeps the world pose, so the item drops from where it was held.
            obj.transform.localPosition = item.positionOffset;
            obj.transform.localRotation = Quaternion.Euler(item.rotationOffset);
            obj.transform.SetParent(null);
        }

        void OnGetItem(Item item)
        {
            // Layer 8 is excluded by the ground raycast mask in CalcGroundDistance, so carried
            // items are never taken as ground.
            item.gameObject.layer = 8;
            item.transform.SetParent(handSlot);
        }

        void OnRebindItem(Item oldItem, Item newItem)
        {
            if (oldItem)
            {
                // The previously held item goes back to layer 8, out of the ground raycast.
                oldItem.gameObject.layer = 8;
            }
            if (!newItem)
            {
                return;
            }
            GameObject obj = newItem.gameObject;
            obj.layer = 0;
            // Kinematic so it follows the hand; a trigger so the ground raycast, which ignores
            // triggers, also skips it.
            obj.GetComponent<Rigidbody>().isKinematic = true;
            obj.GetComponent<Collider>().isTrigger = true;
            // The offsets are local to the item's current parent, which OnGetItem sets to
            // handSlot.
            obj.transform.localPosition = newItem.positionOffset;
            obj.transform.localRotation = Quaternion.Euler(newItem.rotationOffset);
        }

        protected virtual void Update()
        {
            HandleAttack();
        }

        /// <summary>
        /// Only the inventory subscriptions are removed here; CharacterData handlers stay attached.
        /// </summary>
        protected virtual void OnDestroy()
        {
            // Remove events
            inventory.ChangeHandItemEvent -= OnRebindItem;
            inventory.GetItemEvent -= OnGetItem;
            inventory.DropItemEvent -= OnDropItem;
        }

        protected virtual void FixedUpdate()
        {
            // Runs before the jump and movement steps so the GroundDistance parameter is current
            // in the same physics step.
            CalcGroundDistance();

            HandleJump();
            // Sprint doubles the target, and each step moves 10% of the way toward it. Example:
            // from 0 toward (0,2), mvc.y becomes 0.2, then 0.38, then 0.542.
            mvc = Vector2.Lerp(mvc, mv * (sprint ? 2 : 1), 0.1f);

            m_Animator.SetFloat("InX", mvc.x);
            m_Animator.SetFloat("InY", mvc.y);
        }

        protected virtual void OnAnimatorMove()
        {
            Vector3 velocity = m_Rigidbody.velocity;
            // When airborne, the rigidbody keeps its physics velocity, so jumps and falls are not
            // overwritten by root motion.
            if(groundDistance > groundedCheckDistance)
            {
                return;
            }
            // Only horizontal animator velocity is copied; the vertical component stays under
            // gravity and HandleJump.
            velocity.x = m_Animator.velocity.x;
            velocity.z = m_Animator.velocity.z;
            m_Rigidbody.velocity = velocity;
            // During an attack, the animation's root rotation takes over; SetRotation stops
            // turning at this same 0.1 threshold.
            if(m_Animator.GetFloat("attackTime") > 0.1)
            {
                transform.rotation = m_Animator.rootRotation;
            }
        }

        public string InteractLabel
        {
            get
            {
                return displayName;
            }
        }

        /// <summary>
        /// The base version reports no interacting player and ignores assignment.
        /// PlayerController.HandleInteractionProcedure therefore ends such an interaction on the
        /// next physics step.
        /// </summary>
        public virtual PlayerController InteractingController
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Casts straight down for up to 10000 units. A miss leaves distance at the 10000 sentinel
        /// and grows fallTime. With a 0.02 s fixed step and the default 5 s limit, about 250
        /// consecutive misses call Kill.
        /// </summary>
        void CalcGroundDistance()
        {
            if (characterData.isDead)
            {
                // Once dead, groundDistance keeps its last value and fallTime stops growing.
                return;
            }
            Ray ray = new Ray(transform.position, Vector3.down);
            RaycastHit hit;
            float distance = 10000f;
            // The mask leaves out layer 8 and triggers, so held or stored items and trigger
            // volumes do not count as ground.
            if (Physics.Raycast(ray, out hit, 10000f, ~(1 << 8), QueryTriggerInteraction.Ignore))
            {
                distance = Vector3.Distance(transform.position, hit.point);
            }
            if(distance == 10000f)
            {
                fallTime += Time.fixedDeltaTime;
            }
            else
            {
                fallTime = 0f;
            }
            if(fallTime > fallToDeathTime)
            {
                characterData.Kill();
            }
            m_Animator.SetFloat("GroundDistance", groundDistance = distance);
        }

        /// <summary>
        /// While jump stays set and upward speed is below jumpPower, this adds 100 units/s² upward
        /// each step. Reaching that speed or releasing jump clears the flag, so one press gives one
        /// boost.
        /// </summary>
        void HandleJump()
        {
            if(jump && m_Rigidbody.velocity.y < jumpPower)
            {
                m_Rigidbody.AddForce(Vector3.up * 100f, ForceMode.Acceleration);
            }
            else
            {
                jump = false;
            }
            m_Animator.SetFloat("Jump", m_Rigidbody.velocity.y);
        }

        void HandleAttack()
        {
            if(attack)
            {
                // Clips are overridden only at the very start of an attack, with the pose first
                // and then the hand item, so the item's override is applied last.
                if(m_Animator.GetFloat("attackTime") <= float.Epsilon)
                {
                    attackPoseManager.OverrideClip(m_Animator);
                    inventory.HandItem?.OverrideClip(m_Animator);
                }
                m_Animator.SetFloat("attackTime", m_Animator.GetFloat("attackTime") + Time.deltaTime); 
                string prompt;
                // HandleUse is called on every frame of the attack, not once per swing.
                inventory.HandItem?.HandleUse(characterData, out prompt);
                // The attack ends when the base layer's current state has played through once; the
                // next frame then resets attackTime to 0.
                if (m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    attack = false;
                }
            }
            else
            {
                if(m_Animator.GetFloat("attackTime") > 0f)
                    m_Animator.SetFloat("attackTime", 0f);
            }
        }

        protected void SetRotation(Quaternion rotation)
        {
            // Turning is blocked once an attack is past 0.1 of attackTime; otherwise each call
            // moves 30% of the way toward the requested rotation.
            if(m_Animator.GetFloat("attackTime") < 0.1)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, rotation, 0.3f);
            }
        }

        public virtual void Interact(PlayerController controller)
        {
            Debug.Log("Try interact with " + controllerName);
        }

        /// <summary>
        /// Polled by the Attack behavior task to decide when it has finished.
        /// </summary>
        public bool IsAttacking()
        {
            return attack;
        }
    }
}
