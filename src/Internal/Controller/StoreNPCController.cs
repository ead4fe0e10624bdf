/*
 * NPC that owns a store. On Start it swaps in a Clone of its StoreAsset and fills it with
 * salesCount sales. OpenStore hands that store to the player who is currently talking to it.
 */
using UnityEngine;
using Regret.Core.Controller;
using Regret.Core.Store;

namespace Regret.Internal.Controller
{
	public class StoreNPCController : TalkableNPCController
	{
		public int salesCount;
		public StoreAsset storeAsset;

        protected override void Start()
        {
            base.Start();

            storeAsset = storeAsset.Clone() as StoreAsset;
			storeAsset.GetSales(salesCount);
        }

		public void OpenStore()
		{
            if (!InteractingController)
            {
                return;
            }
            InteractingController.VisitStore(storeAsset);
            // Clearing the interacting controller makes repeat calls do nothing until a new
            // interaction sets it again.
            InteractingController = null;
        }
	}
}
