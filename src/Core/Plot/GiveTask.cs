/*
 * Fungus command that hands its Task prefab to TaskManager, which registers an instantiated copy,
 * and then continues the block.
 */
using UnityEngine;
using Fungus;

using Regret.Core.TaskSystem;

namespace Regret.Core.Plot
{
    [CommandInfo("Regret",
                 "Give Task",
                 "")]
    public class GiveTask : Command
    {
        public Task task;
        public override void OnEnter()
        {
            TaskManager.Singleton.GetTask(task);

            Continue();
        }
    }
}
