using System;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// A serializable concrete subclass of ExternalBehavior that adds no members of its own.
	/// </summary>
	[Serializable]
	public class ExternalBehaviorTree : ExternalBehavior
	{

	}
}
