/*
 * Checks the stat table that evaluates expression strings. PrepareFrame loads a frame of values,
 * Call and Calc run expressions against its columns, and PostProcessFrame writes back to
 * persistentData with health clamped.
 */
using System;
using Regret.Core.Data;
using Regret.Utility;
using Xunit;

namespace Regret.Tests
{
    public class DataTests : Scene
    {
        [Fact]
        public void StatExpressionsCallCalcValidateAndClampHealth()
        {
            var table = new FunctionalTable(100f, 80f);
            table.PrepareFrame(100f, 10f, 5f);
            table.Call("EnhanceAttack", "Attack * 2");
            // Attack starts at 10, and enhancing by 2 × 10 gives 30.
            Assert.Equal(30f, table.Attack);
            table.Call("Defense", "7");
            Assert.Equal(7f, table.Defense);
            // 30 + 80 / 2 − 3 = 67; Health is the constructor's 80, and MaxHealth its 100.
            Assert.Equal(67f, table.Calc("Attack + Health / 2 - 3"));
            Assert.True(table.Validate("Health < MaxHealth"));
            table.Call("SpendMoney", "250");
            // 10000 − 250 = 9750, so money starts at 10000.
            Assert.Equal(9750L, table.Money);
            table.Call("Heal", "100");
            table.PostProcessFrame();
            // 80 + 100 would be 180; it is clamped to MaxHealth, 100.
            Assert.Equal(100f, (float)table.persistentData.Rows[0]["Health"]);
            table.PrepareFrame(100f, 10f, 5f);
            table.Call("Bioinvade", "500");
            table.PostProcessFrame();
            // 500 of damage takes Health below zero, where it is clamped to 0.
            Assert.Equal(0f, (float)table.persistentData.Rows[0]["Health"]);
        }

        [Fact]
        public void UnknownFunctionOrColumnThrowsArgumentException()
        {
            var table = new FunctionalTable(100f, 100f);
            table.PrepareFrame(100f, 10f, 5f);
            Assert.Throws<ArgumentException>(() => table.Call("Fly", "1"));
        }

        [Fact]
        public void MergeRowAddsMissingColumnsAndGetBasicTableIsEmpty()
        {
            var basic = Extension.GetBasicTable("basic");
            Assert.Equal(0, basic.Rows.Count);
            Assert.Equal(typeof(bool), basic.Columns["ConditionResult"].DataType);
            var table = new FunctionalTable(100f, 100f);
            table.PrepareFrame(100f, 10f, 5f);
            var temp = new System.Data.DataTable("TEMP");
            temp.Columns.Add("a", typeof(float));
            temp.Rows.Add(12f);
            table.frameData.MergeRow(temp, 0);
            // The merged column a sits beside Attack: 12 + 10 = 22.
            Assert.Equal(22f, table.Calc("a + Attack"));
        }
    }
}
