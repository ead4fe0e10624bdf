/*
 * Holds a character's per-level curves and finds the level for an experience amount by binary
 * search over levels 1 to 60, choosing the highest level whose curve threshold is at most that
 * experience.
 */
using UnityEngine;
namespace Regret.Core.Data
{
    [CreateAssetMenu(menuName = "Growth")]
    public class Growth : ScriptableObject
    {
        public AnimationCurve levelExperienceAssumption;
        public AnimationCurve maxHealthGrowth;
        public AnimationCurve attackGrowth;
        public AnimationCurve defenceGrowth;
        public int GetLevel(float experience)
        {
            int l = 1, r = 60;
            while (l < r)
            {
                // The midpoint rounds up so that l = m always makes progress; e.g. l=1, r=2 tests
                // 2.
                var m = (l + r + 1) >> 1;
                if (levelExperienceAssumption.Evaluate(m) <= experience)
                    l = m;
                else r = m - 1;
            }
            return l;
        }
    }
}
