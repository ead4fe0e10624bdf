/*
 * Weapon item with an attack value, an on-use effect and talisman slots. During combat data
 * updates it feeds its attack into a FunctionalTable, then the rules of each slotted talisman,
 * then those of a combined talisman derived from all slots and their angles. Slots are saved as
 * item ids and rebuilt through ItemManifest.
 */
using Newtonsoft.Json.Linq;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

namespace Regret.Internal.Item
{
    public class Weapon : Core.ItemManagement.Item
    {
        [System.Serializable]
        public struct Slot
        {
            public Talisman talisman;
            public uint interactAngle;
        }

        public float attack;
        public Effect effect;
        public Slot[] slots;

        /// <summary>
        /// Recomputed on every read. Each filled slot is folded into a rolling hash, and the result
        /// is looked up in TalismanManifest. Example with slot ids 3 at angle 0, then 5 at angle 1:
        /// hash = (3·1)·bas % mod, then hash = (hash + 5·2)·bas % mod. Empty slots are skipped. In
        /// the default unchecked context, uint arithmetic wraps before the modulo is taken.
        /// </summary>
        public Core.EffectManagement.Talisman InterferedTalisman
        {
            get
            {
                uint hash = 0;
                foreach (var v in slots)
                {
                    if (v.talisman)
                    {
                        hash += v.talisman.talisman.id * (v.interactAngle + 1);
                        hash = hash * TalismanManifest.instance.bas % TalismanManifest.instance.mod;
                    }
                }
                return TalismanManifest.instance.Get(hash);
            }
        }

        public void UpdateData(FunctionalTable data, Core.EffectManagement.Talisman.CallTime callTime)
        {
            if(callTime == Core.EffectManagement.Talisman.CallTime.BeforeAttack)
            {
                data.Call("EnhanceAttack", attack.ToString());
            }
            // A one-row scratch table shared by every talisman call in this pass and disposed at
            // the end.
            DataTable condition = new DataTable("TEMP");
            condition.Rows.Add();

            foreach (var v in slots)
            {
                if (v.talisman && v.talisman.talisman.usage != Core.EffectManagement.Talisman.Usage.NotTalisman)
                {
                    v.talisman.talisman.UpdateData(data, condition, callTime);
                }
            }
            // The combined talisman is read twice here, so its hash is computed twice per call.
            if (InterferedTalisman && InterferedTalisman.usage != Core.EffectManagement.Talisman.Usage.NotTalisman)
            {
                InterferedTalisman.UpdateData(data, condition, callTime);
            }
            condition.Dispose();
        }

        public override void HandleUse(CharacterData characterData, out string target)
        {
            base.HandleUse(characterData, out target);
            CharacterData.Find(target)?.AddEffect(effect.id);
        }

        public override JObject OnSerialize()
        {
            JObject json = base.OnSerialize();
            JArray slotArray = new JArray();
            foreach (Slot v in slots)
            {
                JObject slot = new JObject();
                // An empty slot writes a null talisman. The id is the slotted item's own id, not
                // the id of its effect talisman.
                slot.Add(new JProperty("talisman", v.talisman?.id));
                slot.Add(new JProperty("interactAngle", v.interactAngle));
                slotArray.Add(slot);
            }
            json.Add(new JProperty("slots", slotArray));
            return json;
        }

        public override Core.ItemManagement.Item OnDeserialize(JObject serialized)
        {
            Weapon asset = base.OnDeserialize(serialized) as Weapon;
            JArray slotArray = serialized.Value<JArray>("slots");
            var slotList = new List<Slot>();
            foreach (JObject v in slotArray)
            {
                // A null talisman id gives an empty slot. An id whose item is not a Talisman also
                // yields null through the as cast.
                slotList.Add(new Slot()
                {
                    talisman = v.Value<uint?>("talisman") is uint id ? ItemManifest.instance.Get(id) as Talisman : null,
                    interactAngle = v.Value<uint>("interactAngle"),
                });
            }
            asset.slots = slotList.ToArray();
            return asset;
        }
    }
}
