/*
 * Registry asset of items. Each read of instance loads it again from Resources by name, and Get
 * returns the first item with a matching id, or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    [CreateAssetMenu(menuName = "Item Manifest")]
    public class ItemManifest : ScriptableObject
    {
        static public ItemManifest instance => Resources.Load<ItemManifest>("Item Manifest");

        public List<Item> items;
        public Item Get(uint id) => items.Find(i => i.id == id);
    }
}
