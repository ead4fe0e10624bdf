/*
 * Static class that exposes WriteVar, which takes a variable name and a value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Regret.Core.Timeline
{
    public static class PlotManager
    {
        public static void WriteVar(string name, object value)
        {    
        }
    }
}
