/*
 * An NPC that lets a NavMeshAgent plan its path while root motion actually moves the body. Each
 * physics step asks EnmitySystem for the most hostile nearby character and writes its Transform
 * into the behavior tree's "Target" variable. It then converts the agent's desired velocity into
 * local movement input and copies the body position back to the agent. On death, the behavior tree
 * is disabled and the status display hidden.
 */
using BehaviorDesigner.Runtime;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using Regret.Core.Controller.AI;
using UnityEngine;
using UnityEngine.AI;

namespace Regret.Core.Controller
{
    public class NPCController : BasicController
    {
        [HideInInspector]
        public BehaviorTree behaviorTree;
        [HideInInspector]
        public EnmitySystem enmitySystem;

        /// <summary>
        /// Backed by the behavior tree's "Target" variable; the getter casts its value to
        /// Transform.
        /// </summary>
        public Transform target
        {
            get
            {
                return (Transform)behaviorTree.GetVariable("Target").GetValue();
            }
            set
            {
                behaviorTree.SetVariableValue("Target", value);
            }
        }

        public GameObject NPCStatus;

        protected override void Start()
        {
            base.Start();

            behaviorTree = GetComponent<BehaviorTree>();
            enmitySystem = GetComponent<EnmitySystem>();

            // The agent must not move the transform itself; position is fed back through
            // nextPosition after root motion has moved the body.
            agent.updatePosition = false;
            agent.updateRotation = true;

            characterData.OnDeadEvent += () =>
            {
                behaviorTree.DisableBehavior(true);
                NPCStatus.SetActive(false);
            };
        }

        protected override void FixedUpdate()
        {
            GetTarget();
            if(target)
            {
                // A hostile target ends any ongoing interaction; the base setter ignores this,
                // while TalkableNPCController clears its player.
                InteractingController = null;
            }
            agent.updateRotation = !InteractingController && !characterData.isDead;
            if(!InteractingController && !characterData.isDead)
            {
                // Converted to local space so x becomes sideways and z forward, matching the InX
                // and InY animator inputs.
                Vector3 nmv = transform.InverseTransformDirection(agent.desiredVelocity);
                mv = new Vector2(nmv.x, nmv.z);

                base.FixedUpdate();
                // Resyncs the agent to the body position that root motion produced.
                agent.nextPosition = transform.position;
            }
            else
            {
                // While interacting or dead, the input is zeroed so the body slows to a stop
                // through the smoothing in the base FixedUpdate.
                mv = Vector2.zero;
                base.FixedUpdate();
            }
        }

        protected override void Update()
        {
            base.Update();
            TurnStatusToCamera();
        }

        public void TurnStatusToCamera()
        {
            Vector3 direction = Camera.main.transform.position - NPCStatus.transform.position;
            // The y component is flattened so the status display only turns around the vertical
            // axis.
            direction.y = 0f;
            NPCStatus.transform.rotation = Quaternion.LookRotation(direction);
        }

        protected virtual void GetTarget()
        {
            target = enmitySystem.GetTarget()?.transform;
        }

        public void Attack()
        {
            // Picked up by HandleAttack in Update and cleared when the attack animation finishes.
            attack = true;

        }
    }
}
