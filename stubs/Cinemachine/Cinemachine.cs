// Stand-in for Cinemachine's cameras, written from this project's calls. There is no camera brain: the values are
// held for whoever reads them.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFreeLook : MonoBehaviour
    {
        public Transform Follow;
        public Transform LookAt;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int Priority = 10;

        /// <summary>Makes this camera the latest activated among those of its priority.</summary>
        public void MoveToTopOfPrioritySubqueue() => activationOrder = ++activations;

        public int activationOrder;
        private static int activations;
    }
}
