/*
 * Fungus command that takes up to totalItems units of item id from the player and subtracts what
 * was taken. It continues only once the remaining count reaches zero; otherwise it stops the
 * block. With 5 needed and 3 held, totalItems becomes 2 and a later run asks for the remaining 2.
 */
using Fungus;
using Regret.Core.Controller;
using Regret.Core.TaskSystem;
using UnityEngine;

namespace Regret.Core.TaskSystem.Details
{
    [CommandInfo("Regret",
                 "Get Items",
                 "")]
    public class GetItems : Command
    {
        [UnityEngine.Min(0)]
        public int id;
        public int totalItems;

        public override void OnEnter()
        {
            totalItems -= PlayerController.singleton.inventory
                .TakeItem((uint)id, totalItems);
            if (totalItems == 0)
            {
                Continue();
            }
            else
            {
                StopParentBlock();
            }
        }
    }
}
