/*
 * Holds a character's stats in one-row System.Data tables and evaluates string expressions against
 * them. persistentData lasts between frames; PrepareFrame copies it into frameData and adds the
 * scratch Result and ConditionResult columns; PostProcessFrame writes only clamped Health back.
 * Expressions are evaluated by setting a computed column's Expression, so they can reference any
 * frameData column, including temp columns added by effects. builtinData holds attacker, target
 * and money, outside the tables expressions can see.
 */
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

namespace Regret.Core.Data
{
    public class FunctionalTable
    {

        public DataTable persistentData;

        public DataTable frameData;

        public DataTable builtinData;

        /// <summary>
        /// The stat properties read and write row 0 of frameData, so they only work after
        /// PrepareFrame.
        /// </summary>
        public float Health
        {
            get => (float)frameData.Rows[0]["Health"];
            set => frameData.Rows[0]["Health"] = value;
        }

        public float MaxHealth
        {
            get => (float)frameData.Rows[0]["MaxHealth"];
            set => frameData.Rows[0]["MaxHealth"] = value;
        }

        public float Attack
        {
            get => (float)frameData.Rows[0]["Attack"];
            set => frameData.Rows[0]["Attack"] = value;
        }

        public float Defense
        {
            get => (float)frameData.Rows[0]["Defense"];
            set => frameData.Rows[0]["Defense"] = value;
        }

        public long Money
        {
            get => (long)builtinData.Rows[0]["Money"];
            set => builtinData.Rows[0]["Money"] = value;
        }



        /// <summary>
        /// Named operations Call can apply to an evaluated value; any other name passed to Call
        /// must be a frameData column.
        /// </summary>
        public readonly Dictionary<string, Action<object>> functions;

        /// <summary>Call a function or assignment the specified expression</summary>
        /// <exception cref="ArgumentException">Not defined function or property name</exception>
        public void Call(string function, string expression)
        {
            // Evaluates through the Result column, then passes the value to a named function or
            // copies it into the column of that name; e.g. Call("Health", "MaxHealth * 0.5") sets
            // Health to half of MaxHealth. Any other name throws ArgumentException.
            frameData.Columns["Result"].Expression = expression;
            if (functions.ContainsKey(function))
            {
                functions[function](frameData.Rows[0]["Result"]);
            }
            else if (frameData.Columns.Contains(function))
            {
                frameData.Rows[0][function] = frameData.Rows[0]["Result"];
            }
            else throw new ArgumentException();
        }

        public FunctionalTable(params object[] vs)
        {
            // Values arrive boxed as float because Result is a float column; SpendMoney drops the
            // fraction before subtracting.
            functions = new Dictionary<string, Action<object>>{
                {"SpendMoney",v=>Money -= (long)(float)v},
                {"EnhanceAttack",v=> Attack += (float)v },
                {"Damage",v=> {
                    var attackValue = (float)v;
                    // Damage is a²/(a+defence) with ±10% spread; e.g. attack 100 against defence
                    // 100 removes between 45 and 55 health.
                    var deltaHealth = attackValue * attackValue / (attackValue + Defense) * UnityEngine.Random.Range(0.9f, 1.1f);
                    Health -= deltaHealth;
                }},
                {"Heal",v=> Health += (float)v * UnityEngine.Random.Range(0.9f, 1.1f) },
                {"Bioinvade",v=>{ var heal = (float)v; Health -= heal;} }
            };

            persistentData = new DataTable(nameof(persistentData));

            // Constructor arguments fill columns in this order, so two arguments set MaxHealth
            // then Health; missing ones stay empty.
            var name = new string[] { "MaxHealth", "Health", "Attack", "Defense" };
            var type = new Type[] { typeof(float), typeof(float), typeof(float), typeof(float) };

            // The row is added before the columns; each column added afterwards still gets a slot
            // in it.
            persistentData.Rows.Add();
            for (int i = 0; i < name.Length; i++)
            {
                persistentData.Columns.Add(name[i], type[i]);
                if (i < vs.Length)
                    persistentData.Rows[0][name[i]] = vs[i];      //..,Health,...
            }

            builtinData = new DataTable(nameof(builtinData));

            name = new string[] { "Attacker", "Target", "Money" };
            type = new Type[] { typeof(string), typeof(string), typeof(long) };

            builtinData.Rows.Add();
            for (int i = 0; i < name.Length; i++)
            {
                builtinData.Columns.Add(name[i], type[i]);
            }
            // Every table starts with 10000 money.
            builtinData.Rows[0]["Money"] = 10000;

        }
        public void PrepareFrame(float maxHealth, float attack, float defense)
        {
            // Copy discards last frame's temp columns and frame-only changes; only what
            // persistentData holds carries over.
            frameData = persistentData.Copy();
            frameData.Columns.Add("Result", typeof(float));
            frameData.Columns.Add("ConditionResult", typeof(bool));
            MaxHealth = maxHealth;
            Attack = attack;
            Defense = defense;
        }
        /// <summary>
        /// Only Health persists, clamped to 0..MaxHealth; e.g. Health 120 with MaxHealth 100 is
        /// stored as 100.
        /// </summary>
        public void PostProcessFrame()
        {
            // Backup data
            persistentData.Rows[0]["Health"] = Mathf.Clamp((float)frameData.Rows[0]["Health"], 0, (float)frameData.Rows[0]["MaxHealth"]);
        }
        public void SetAttacker(string attacker)
        {
            builtinData.Rows[0]["Attacker"] = attacker;
        }
        public void SetTarget(string target)
        {
            builtinData.Rows[0]["Target"] = target;
        }
        public string GetAttacker() => builtinData.Rows[0]["Attacker"] as string;
        public string GetTarget() => builtinData.Rows[0]["Target"] as string;


        /// <summary>
        /// Shares the Result column with Call, so each evaluation replaces the previous expression.
        /// </summary>
        public float Calc(string expression)
        {
            frameData.Columns["Result"].Expression = expression;
            return (float)frameData.Rows[0]["Result"];
        }

        /// <summary>
        /// Same mechanism on the bool column, used for talisman conditions.
        /// </summary>
        public bool Validate(string expression)
        {
            frameData.Columns["ConditionResult"].Expression = expression;
            return (bool)frameData.Rows[0]["ConditionResult"];
        }

    }
}
