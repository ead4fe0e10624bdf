/*
 * Copies its variables array onto the sibling Asset on Awake, then removes itself.
 */
using UnityEngine;

[RequireComponent(typeof(Asset))]
public class AssetParameter : MonoBehaviour
{
    public Asset.Variable[] variables;
    private void Awake()
    {
        GetComponent<Asset>().variables = variables;
        Destroy(this);
    }
}
