/*
 * Stores the shared attack formulas as a Resources asset: precomputed expressions evaluated on the
 * attacker, and assignments applied to the defender. CharacterData.WeaponAttack calls CalcTempData
 * with the attacker's table and merges the result into the target, after which the target's
 * GotWeaponAttack calls UpdateData on its own table.
 */
using System;
using System.Data;
using Regret.Core.Data;
using Unity.Collections;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Attack Manifest")]
    public class AttackManifest : ScriptableObject
    {
        /// <summary>
        /// Loads the asset named "Attack Manifest" from Resources on every access.
        /// </summary>
        public static AttackManifest instance => Resources.Load<AttackManifest>("Attack Manifest");

        #region Data structs

        [Serializable]
        public struct Assignment
        {
            [ReadOnly]
            public string targetAttribute;  // greenPoint
            public string expression;       // Attack

            public Assignment(string tga)
            {
                targetAttribute = tga;
                expression = "";
            }
        }

        [Serializable]
        public struct ComputeExpression
        {
            public string name;         // a
            public string expression;   // Attack
        }

        #endregion

        #region Serialized Data

        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];

        public Assignment[] assignments = new Assignment[9];

        #endregion

        #region Call

        /// <summary>
        /// Builds a one-row table with one float column per named expression; entries with empty
        /// names are skipped, and a repeated name keeps the last value.
        /// </summary>
        public DataTable CalcTempData(FunctionalTable data)
        {
            DataTable dt = new DataTable("TEMP");
            dt.Rows.Add();
            foreach (var item in precomputedExpressions)
                if (!string.IsNullOrEmpty(item.name))
                {
                    if (!dt.Columns.Contains(item.name))
                    {
                        dt.Columns.Add(item.name, typeof(float));
                    }
                    dt.Rows[0][item.name] = data.Calc(item.expression);
                }
            return dt;
        }
        /// <summary>
        /// Assignments run through FunctionalTable.Call in array order, so later ones see earlier
        /// results.
        /// </summary>
        public void UpdateData(FunctionalTable data)
        {
            foreach (var item in assignments)
                if (!string.IsNullOrEmpty(item.targetAttribute))
                    data.Call(item.targetAttribute, item.expression);
        }
        #endregion
    }
}
