/*
 * Trigger volume that broadcasts its message to Fungus flowcharts when a collider whose own
 * GameObject has a PlayerController enters.
 */
using UnityEngine;
using Fungus;

using Regret.Core.Controller;

namespace Regret.Core.TaskSystem
{
    public class VolumeTask : MonoBehaviour
    {
        public string message;

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<PlayerController>())
            {
                Flowchart.BroadcastFungusMessage(message);
            }
        }
    }
}
