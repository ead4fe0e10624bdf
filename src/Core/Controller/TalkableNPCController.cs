/*
 * An NPC that can be talked to. Interacting records the player, which keeps PlayerController's
 * interaction open, turns the NPC toward that player and runs the highest-priority enabled
 * flowchart whose usage matches controllerName. Talking is refused while a combat target exists.
 * NPCController.FixedUpdate clears the player when a target appears, which ends the conversation
 * on the player's side.
 */
using Fungus;
using Regret.Core.Plot;
using UnityEngine;

namespace Regret.Core.Controller
{
	public class TalkableNPCController : NPCController
	{
        PlayerController interactingController;
        /// <summary>
        /// Unlike the base controller, this stores the player, so the interaction stays open until
        /// something sets it to null.
        /// </summary>
        public override PlayerController InteractingController
        {
            get
            {
                return interactingController;
            }
            set
            {
                interactingController = value;
            }
        }

        public override event InteractionCallback OnInteractEvent;

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
            if (InteractingController)
            {
                // Built from the horizontal offset only, so the NPC turns to face the player
                // without tilting.
                SetRotation(Quaternion.LookRotation(new Vector3(InteractingController.transform.position.x - transform.position.x, 0, InteractingController.transform.position.z - transform.position.z)));
            }
        }

        public override void Interact(PlayerController controller)
        {
            // Having a hostile target blocks conversation entirely.
            if(target)
            {
                return;
            }
            FlowchartPriority favorateFlowchart = null;
            foreach (var item in FindObjectsOfType<FlowchartPriority>())
            {
                if (item.enabled && item.usage == controllerName)
                {
                    // A strictly higher priority is required, so among equal priorities the first
                    // one found wins. Example: priorities 1 and 3 select 3.
                    if (favorateFlowchart == null || item.priority > favorateFlowchart.priority)
                    {
                        favorateFlowchart = item;
                    }
                }
            }
            favorateFlowchart?.flowchart?.ExecuteBlock("Start");
            // Set even when no flowchart matched, so the player's interaction stays open anyway.
            InteractingController = controller; 
        }
    }
}
