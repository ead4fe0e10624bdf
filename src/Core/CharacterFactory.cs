/*
 * Places characters from Resources prefabs. A placeholder object in the scene builds one at its
 * own position and rotation on Start and then destroys itself. The static Build calls spawn a
 * character by name from anywhere, at the origin when no parameters are given.
 */
using Regret.Core.Controller;
using UnityEngine;

namespace Regret.Core
{
    public class CharacterFactory : MonoBehaviour
    {
        public struct FactoryParameters
        {
            public Vector3 position;
            public Quaternion rotation;
            public static FactoryParameters none = new FactoryParameters() { position = Vector3.zero, rotation = Quaternion.identity };
        }

        public string type;

        private void Start()
        {
            Build(type, new FactoryParameters() { position = transform.position, rotation = transform.rotation, });
            Destroy(gameObject);
        }

        private void Update()
        {

        }

        public static void Build(string type)
        {
            Build(type, FactoryParameters.none);
        }

        public static void Build(string type, FactoryParameters parameters)
        {
            // The type string is the Resources path. The prefab must have a BasicController,
            // because its controllerName is set to that same string.
            GameObject gameObject = Instantiate(Resources.Load<GameObject>(type), parameters.position, parameters.rotation);
            gameObject.name = type;
            gameObject.GetComponent<BasicController>().controllerName = type;
        }
    }
}
