/*
 * Describes a timed status effect asset whose expressions run against a character's table each
 * frame. Constant effects apply every frame; Rate effects apply only once the interval has passed
 * since their last application. Each application first writes precomputed values into frameData
 * columns, then runs assignments that can read them. CharacterData clones the asset per character,
 * and CheckState reports expiry against a duration expression.
 */
using System;
using Regret.Core.Data;
using Regret.Utility;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Effect")]
    public class Effect : ScriptableObject
    {
        public uint id;

        public GameObject particle;

        [Serializable]
        public enum UpdateType
        {
            Constant,
            Rate
        }

        [Serializable]
        public struct Assignment
        {
            public string targetAttribute;
            public string expression;
        }

        [Serializable]
        public struct ComputeExpression
        {
            public string name;
            public string expression;
        }

        public UpdateType updateType;
        /// <summary>
        /// interval and duration are expressions evaluated against the current frame each time, so
        /// they can depend on stats.
        /// </summary>
        public string interval; // float

        public string duration; // float

        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];

        public Assignment[] assignments = new Assignment[9];

        /// <summary>
        /// lastTime starts at zero, so a Rate effect first applies once Time.time reaches the
        /// interval.
        /// </summary>
        private float lastTime;
        private float startTime;

        private void OnEnable()
        {
            startTime = Time.time;
        }

        /// <summary>
        /// Active while the time since the clone was enabled is at most the duration; e.g. started
        /// at 3 with duration 5, it expires after 8.
        /// </summary>
        public bool CheckState(FunctionalTable data)
        {
            return Time.time - startTime <= data.Calc(duration);
        }

        public void UpdateData(FunctionalTable data)
        {
            if (updateType != UpdateType.Rate || Time.time - lastTime >= data.Calc(interval))
            {
                lastTime = Time.time;
                CalcTempData(data);
                _UpdateData(data);
            }
        }
        /// <summary>
        /// Called each update loop
        /// </summary>
        private void CalcTempData(FunctionalTable data)
        {
            foreach (var item in precomputedExpressions)
                if (!string.IsNullOrEmpty(item.name))
                {
                    // Temp columns go into frameData, which PrepareFrame rebuilds, so they last
                    // only for the current frame.
                    if (!data.frameData.Columns.Contains(item.name))
                    {
                        data.frameData.Columns.Add(item.name, typeof(float));
                    }
                    data.Call(item.name, item.expression);
                }
        }
        /// <summary>
        /// Called when invoke
        /// </summary>
        private void _UpdateData(FunctionalTable data)
        {
            foreach (var item in assignments)
                if (!string.IsNullOrEmpty(item.targetAttribute))
                    data.Call(item.targetAttribute, item.expression);
        }
    }
}
