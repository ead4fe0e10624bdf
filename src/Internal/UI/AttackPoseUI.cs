/*
 * Shows the attack pose list on child toggles every frame. Pose names go on the first toggles, and
 * the toggle for the pose in use is switched on.
 */
using Regret.Core.SkillManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
    public class AttackPoseUI : MonoBehaviour
    {
        public AttackPoseManager attackPoseManager;
        public AttackPoseToggle[] poses;

        private void Start()
        {
            poses = GetComponentsInChildren<AttackPoseToggle>();
        }

        private void Update()
        {
            int i = 0;
            foreach (AttackPoseToggle toggle in poses)
            {
                toggle.label.text = null;

                if(i < attackPoseManager.poses.Count)
                {
                    toggle.label.text = attackPoseManager.poses[i].name;

                    // This only ever turns a toggle on. Example: with 3 poses, 5 toggles and
                    // UsingPose 1, toggles 0–2 get names, 3–4 are blanked and toggle 1 is turned
                    // on.
                    if(attackPoseManager.UsingPose == i)
                    {
                        toggle.isOn = true;
                    }
                }
                ++i;
            }
        }
    }
}
