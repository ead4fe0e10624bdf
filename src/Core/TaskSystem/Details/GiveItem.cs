/*
 * Fungus command that adds totalItems copies of item id to the player's inventory and then
 * continues; a zero or negative count adds nothing.
 */
using Fungus;
using Regret.Core.Controller;
using Regret.Core.TaskSystem;
using UnityEngine;

namespace Regret.Core.TaskSystem.Details
{
    [CommandInfo("Regret",
                 "Give Item",
                 "")]
    public class GiveItem : Command
    {
        [Min(0)]
        public int id;
        public int totalItems;

        public override void OnEnter()
        {
            PlayerController.singleton.inventory.GetItem((uint)id, totalItems);

            Continue();
        }
    }
}
