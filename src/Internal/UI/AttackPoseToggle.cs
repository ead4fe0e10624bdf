/*
 * Toggle that, on Start, takes the Text under its Background/Text child as its label, for
 * AttackPoseUI to fill.
 */
using Regret.Core.SkillManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class AttackPoseToggle : Toggle
    {
        public Text label;

        protected override void Start()
        {
            base.Start();

            label = transform.Find("Background").Find("Text").GetComponent<Text>();
        }
    }
}
