using UnityEngine;
using Regret.Core.ItemManagement;
using Regret.Core.Data;
using Regret.Utility;

namespace Regret.Core.EffectManagement
{
    public class EffectManager : MonoBehaviour
    {
        Inventory inventory;
        // Start is called before the first frame update
        void Start()
        {
            inventory = GetComponent<Inventory>();
        }

        // Update is called once per frame
        void Update()
        {

        }
        
    }
}
