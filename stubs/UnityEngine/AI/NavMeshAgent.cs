// Stand-in for UnityEngine.AI.NavMeshAgent, written from this project's calls. There is no navigation mesh: the
// host or a tree sets desiredVelocity.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public bool updatePosition = true;
        public bool updateRotation = true;
        public Vector3 nextPosition;
        public Vector3 desiredVelocity;
    }
}
