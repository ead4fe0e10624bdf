/*
 * A conditional task that succeeds while this object's Inventory holds an item in hand, and fails
 * otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Core.BehaviourTree
{
	[TaskCategory("Regret/AI")]
	public class HasHandItem : Conditional
	{
		public override TaskStatus OnUpdate()
		{
			// The Inventory is looked up again on every tick rather than cached.
			Inventory inventory = gameObject.GetComponent<Inventory>();
			if(inventory.HandItem)
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}
	}
}
