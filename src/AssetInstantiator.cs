/*
 * Spawns the asset prefab as a child on Awake, gives the new copy's Asset the variables array,
 * then removes this component.
 */
using UnityEngine;

[RequireComponent(typeof(Asset))]
public class AssetInstantiator : MonoBehaviour
{
    public GameObject asset;
    public Asset.Variable[] variables;
    private void Awake()
    {
        GameObject c = Instantiate(asset, transform);
        c.GetComponent<Asset>().variables = variables;
        Destroy(this);
    }
}
