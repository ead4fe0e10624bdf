/*
 * Registers the inherited Behavior type as a component that can be added from the Behavior
 * Designer menu.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	[AddComponentMenu("Behavior Designer/Behavior Tree")]
	public class BehaviorTree : Behavior
	{

	}
}
