/*
 * A behavior-tree action that starts an attack on this object's NPCController and reports Running
 * until the controller says the attack is over.
 */
using BehaviorDesigner.Runtime.Tasks;
using Regret.Core.Controller;
using UnityEngine;

namespace Regret.Core.BehaviourTree
{
	[TaskCategory("Regret/AI")]
	public class Attack : Action
	{
		[HideInInspector]
        public NPCController controller;

		public override void OnAwake()
		{
			// Cached once at awake; OnStart and OnUpdate assume an NPCController sits on the same
			// object.
			controller = gameObject.GetComponent<NPCController>();
		}

		public override void OnStart()
		{
			controller.Attack();
		}

		public override TaskStatus OnUpdate()
		{
			// The attack flag is cleared by BasicController.HandleAttack once the attack animation
			// has played through.
			if (controller.IsAttacking())
			{
				return TaskStatus.Running;
			}
			else
			{
				return TaskStatus.Success;
			}
		}
	}
}
