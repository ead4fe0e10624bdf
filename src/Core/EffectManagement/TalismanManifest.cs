/*
 * Lists all talisman assets, loaded from Resources under "Talisman Manifest" on each access; Get
 * returns the first talisman with a matching id, or null if none matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman Manifest")]
    public class TalismanManifest : ScriptableObject
    {
        static public TalismanManifest instance => Resources.Load<TalismanManifest>("Talisman Manifest");

        public List<Talisman> talismans;
        public Talisman Get(uint id) => talismans.Find(i => i.id == id);

        public uint mod = 233, bas = 107;

    }
}
