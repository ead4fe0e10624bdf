/*
 * Keeps a list of named attack animation clips, tracks which one is selected, and can swap the
 * selected clip into an Animator.
 */
using System.Collections.Generic;
using UnityEngine;
using Regret.Core.Controller;

namespace Regret.Core.SkillManagement
{
    /// <summary>
    /// 培养角色实际战斗风格。
    /// </summary>
    public class AttackPoseManager : MonoBehaviour
    {
        [System.Serializable]
        public struct ActionPose
        {
            public string name;
            public AnimationClip clip;
        }


        public List<ActionPose> poses;

        [SerializeField]
        private int usingPose = 0;
        public int UsingPose {
            get {
                return usingPose;
            }
            set {
                // Values at or beyond poses.Count are ignored, so the previous selection stays in
                // place.
                if(value < poses.Count)
                {
                    usingPose = value;
                }
            }
        }

        void Start()
        {
        }


        void Update()
        {
        }

        public void OverrideClip(Animator animator)
        {
            // Wraps the animator's current controller, which after a first call is the previous
            // override controller.
            var ac = new AnimatorOverrideController(animator.runtimeAnimatorController);
            // Replaces only the clip used under the name "Sword And Shield Slash".
            ac["Sword And Shield Slash"] = poses[usingPose].clip;
            animator.runtimeAnimatorController = null;
            animator.runtimeAnimatorController = ac;
        }
    }
}
