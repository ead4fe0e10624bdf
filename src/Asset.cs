using System;
using UnityEngine;

/// <summary>
/// Holds the named values handed in by AssetInstantiator or AssetParameter.
/// </summary>
public class Asset : MonoBehaviour
{
    [Serializable]
    public class Variable
    {
        public string name;
        public string value;
    }

    public Variable[] variables;
}
