/*
 * An action that equips either an inventory slot or a freshly obtained item, and succeeds on its
 * first update.
 */
using BehaviorDesigner.Runtime.Tasks;
using Regret.Core.ItemManagement;

namespace Regret.Core.BehaviourTree
{
    [TaskCategory("Regret/AI")]
    public class PutItemInHand : Action
    {
        public int itemId;
        /// <summary>
        /// The default of -1 selects the second branch, which obtains itemId before equipping it.
        /// </summary>
        public int itemIndex = -1;
        public override void OnStart()
        {
            Inventory inventory = gameObject.GetComponent<Inventory>();
            if(itemIndex >= 0)
            {
                inventory.PutInHand(itemIndex);
            }
            else
            {
                inventory.GetItem((uint)itemId);
                // Equips the last entry of items, which is where this branch expects GetItem to
                // have put the new item.
                inventory.PutInHand(inventory.items.Count - 1);
            }
        }

        public override TaskStatus OnUpdate()
        {
            // All the work happens in OnStart, so the task finishes on the first tick.
            return TaskStatus.Success;
        }
    }
}
