/*
 * DataTable helpers that merge one row of values between tables and build a table with the basic
 * stat columns.
 */
using System;
using System.Data;
using System.IO;
using UnityEngine;

namespace Regret.Utility
{
    public static class Extension
    {
        /// <summary>
        /// Copies every column of oth's row into ori's row at the same index, adding any column ori
        /// lacks with the same type. ori must already have that row. The whole source table is then
        /// logged as XML.
        /// </summary>
        public static void MergeRow(this DataTable ori, DataTable oth, int row)
        {
            foreach (DataColumn dc in oth.Columns)
            {
                if (!ori.Columns.Contains(dc.ColumnName))
                {
                    ori.Columns.Add(dc.ColumnName, dc.DataType);
                }
                if (oth.Rows[row][dc] != null)
                {
                    ori.Rows[row][dc.ColumnName] = oth.Rows[row][dc];
                }
            }
            StringWriter sw = new StringWriter();

            oth.WriteXml(sw);
            Debug.Log(sw);
        }
        /// <summary>
        /// Returns an empty table with float stat columns and a bool ConditionResult column, which
        /// rows must be added to before MergeRow can write.
        /// </summary>
        public static DataTable GetBasicTable(string name)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("Health", typeof(float));
            table.Columns.Add("Energy", typeof(float));
            table.Columns.Add("Attack", typeof(float));
            table.Columns.Add("Defense", typeof(float));
            table.Columns.Add("RAND", typeof(float));
            table.Columns.Add("Result", typeof(float));
            table.Columns.Add("ConditionResult", typeof(bool));
            return table;
        }
    }
}
