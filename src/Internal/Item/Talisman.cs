/*
 * Inventory item that wraps an effect talisman. It is saved by that talisman's id under the key
 * "talisman" and restored through TalismanManifest on load. Using it behaves as for any item.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Regret.Core.EffectManagement;
using Regret.Core.Data;
using Regret.Core.ItemManagement;

namespace Regret.Internal.Item
{
	public class Talisman : Core.ItemManagement.Item
	{
		public Core.EffectManagement.Talisman talisman;

		private void Start()
		{

		}

		public override JObject OnSerialize()
		{
			JObject json = base.OnSerialize();
			json.Add(new JProperty("talisman", talisman.id));
			return json;
		}

		public override Core.ItemManagement.Item OnDeserialize(JObject serialized)
		{
			Talisman asset = base.OnDeserialize(serialized) as Talisman;
			// The id is read as a uint, matching the id that OnSerialize writes.
			asset.talisman = TalismanManifest.instance.Get(serialized.Value<uint>("talisman"));
			return asset;
		}

		public override void HandleUse(CharacterData characterData, out string target)
        {
			base.HandleUse(characterData, out target);
		}
    }
}
