/*
 * Tags a Fungus Flowchart with a usage string and a priority, and caches that Flowchart in Start.
 */
using UnityEngine;
using Fungus;

using Regret.Core.Controller;

namespace Regret.Core.Plot
{
    [RequireComponent(typeof(Flowchart))]
    public class FlowchartPriority : MonoBehaviour
    {
        public string usage;

        public int priority;

        [HideInInspector]
        public Flowchart flowchart;

        void Start()
        {
            flowchart = GetComponent<Flowchart>();
        }
    }
}
