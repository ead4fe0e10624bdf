/*
 * Fungus command that, when its GameObject carries a FlowchartPriority, clears the
 * InteractingController of the controller found by that priority's usage string, and then always
 * continues the block.
 */
using UnityEngine;
using Fungus;

using Regret.Core.Controller;

namespace Regret.Core.Plot
{
    [CommandInfo("Regret",
                 "End Interaction",
                 "")]
    public class EndInteraction : Command
    {
        public override void OnEnter()
        {
            FlowchartPriority fp;
            if(fp = GetComponent<FlowchartPriority>())
            {
                Debug.Log(fp.usage);
                BasicController.Find(fp.usage).InteractingController = null;
            }
            Continue();
        }
    }
}
