/*
 * Lists all effect assets, loaded from Resources under "Effect Manifest" on each access; Get
 * returns the first effect with a matching id, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Effect Manifest")]
    public class EffectManifest : ScriptableObject
    {
        static public EffectManifest instance => Resources.Load<EffectManifest>("Effect Manifest");

        public List<Effect> effects;
        public Effect Get(uint id) => effects.Find(i => i.id == id);

        public uint mod = 233, bas = 107;

    }
}
