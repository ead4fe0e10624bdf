/*
 * Describes a talisman asset that, invoked with a call time, computes temp values from the owner's
 * table and applies assignments to a resolved target. Initiative talismans run at any call time;
 * others only when the given call time matches their own, and Conditional ones also need their
 * condition expression to hold. The target is the owner for Self; for Enemies it is the target or
 * attacker found by name, chosen by usage and call time; Allies resolves to nothing. Temp values
 * are merged into the target's frame table before its assignments run.
 */
using System;
using Regret.Core.Data;
using Regret.Utility;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman")]
    public class Talisman : ScriptableObject
    {

        public uint id;
        public string label;
        [TextArea]
        public string description;

        public enum Usage
        {
            Initiative,
            Passive,
            Conditional,
            NotTalisman
        }
        public Usage usage;

        [Flags]
        public enum Slot
        {
            Weapon = 0x01,
            Accessory = 0x02
        }
        public Slot availableSlot;

        //@conditioin.called == 2 && conditioin.attacker == Orc && conditioin.target == Player
        [TextArea]
        public string conditionExpression;

        public enum CallTime
        {
            Normal,
            BeforeAttack,
            AfterAttack,
            BeforeBeingAttacked,
            AfterBeingAttacked
        }
        public CallTime callTime;

        [Serializable]
        public struct Assignment
        {
            public string targetAttribute;      // CDR
            public string expression;           // Attack
        }

        public enum EffectiveTarget
        {
            Self, Allies, Enemies
        }
        public EffectiveTarget effectiveTarget;

        // For talisman expression
        [Serializable]
        public struct ComputeExpression
        {
            public string name;         // a
            public string expression;   // Attack
        }
        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];

        // For talisman assignment
        public Assignment[] assignments = new Assignment[9];

        public void UpdateData(FunctionalTable data, System.Data.DataTable tempData, CallTime callTime)
        {
            // Returns when call-time or condition checks reject the talisman, before tempData is
            // touched.
            if (!CalcTempData(data, tempData, callTime))
                return;
            var target = ResolveTarget(data, callTime);
            // A missing or dead target ends the call with no effect.
            if (target == null)
                return;
            target.frameData.MergeRow(tempData, 0);
            // This overload repeats the checks, and its condition is validated against the
            // target's table, not the owner's.
            UpdateData(target, callTime);
        }
        private bool CalcTempData(FunctionalTable data, System.Data.DataTable tempData, CallTime callTime)
        {
            if (usage != Usage.Initiative)
                if (callTime != this.callTime)  // Check call time
                    return false;
            // Initiative no check, ...then check condition
            if (usage == Usage.Conditional)
                if (!data.Validate(conditionExpression))
                    return false;

            foreach (var item in precomputedExpressions)
            {
                if (!string.IsNullOrEmpty(item.name))
                {
                    // Temp columns are float and are reused when the same table is passed again; a
                    // repeated name overwrites its value.
                    if (!tempData.Columns.Contains(item.name))
                    {
                        tempData.Columns.Add(item.name, typeof(float));
                    }
                    tempData.Rows[0][item.name] = data.Calc(item.expression);
                }
            }
            return true;
        }
        private FunctionalTable ResolveTarget(FunctionalTable data, CallTime callTime)
        {
            switch (effectiveTarget)
            {
                case EffectiveTarget.Self: return data;
                // Enemies resolves to one character: for Initiative the current target; otherwise
                // the target around this character's own attacks and the attacker around attacks
                // it receives. A Normal call time gives null.
                case EffectiveTarget.Enemies:
                    {
                        if (usage == Usage.Initiative)
                        {
                            return CharacterData.Find(data.GetTarget())?.data;
                        }
                        if (callTime == CallTime.BeforeAttack || callTime == CallTime.AfterAttack)
                        {
                            // To effect the weapon data, not all enemies, therefore can apply the cache method
                            return CharacterData.Find(data.GetTarget())?.data;
                        }
                        if (callTime == CallTime.BeforeBeingAttacked || callTime == CallTime.AfterBeingAttacked)
                        {
                            return CharacterData.Find(data.GetAttacker())?.data;
                        }
                    }
                    break;
            }
            return null;
        }
        private void UpdateData(FunctionalTable data, CallTime callTime)
        {
            if (usage != Usage.Initiative)
                if (callTime != this.callTime)  // Check call time
                    return;
            // Initiative no check, ...then check condition
            if (usage == Usage.Conditional)
                if (!data.Validate(conditionExpression))
                    return;

            // Each target attribute must be a Call function name or an existing frame column, or
            // Call throws.
            foreach (var item in assignments)
                if (!string.IsNullOrEmpty(item.targetAttribute))
                    data.Call(item.targetAttribute, item.expression);
        }

    }
}
