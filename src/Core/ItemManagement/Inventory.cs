/*
 * Tracks a character's carried items as a list plus one separate hand item, and raises events when
 * items are gained, dropped or moved to the hand. Items added by id are copies of the ItemManifest
 * template, and Start hooks the gain and drop events so the pickable flag follows ownership.
 * Removal through Remove is queued and only applied to the list in LateUpdate, while TakeItem,
 * PutInHand and the hand slot change the list or slot at once. Enumeration yields the list items
 * first and then the hand item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.ItemManagement
{
    public class Inventory : MonoBehaviour
    , IEnumerable<Item>
    {
        // 传参：oldItem，newItem。
        public delegate void InventoryChangeEventHandler(Item oldItem, Item newItem);
        // 传参：item
        public delegate void InventoryEventHandler(Item item);

        /// <summary>
        /// Raised after an item joins the list; the handler added in Start marks that item as not
        /// pickable.
        /// </summary>
        public event InventoryEventHandler GetItemEvent;
        /// <summary>
        /// Raised after an item leaves the hand or is queued for removal; the handler added in
        /// Start makes it pickable again.
        /// </summary>
        public event InventoryEventHandler DropItemEvent;
        public event InventoryChangeEventHandler ChangeHandItemEvent;
        public event Item.ItemUpdateHandler ItemUpdateEvent;

        /// <summary>
        /// Items carried outside the hand slot; the hand item is held in handItem, not here.
        /// </summary>
        public List<Item> items;

        private bool isEnumerating;
        /// <summary>
        /// Items that Remove has accepted but LateUpdate has not yet taken out of the list; created
        /// in Start, so Remove and LateUpdate need Start to have run.
        /// </summary>
        private Queue<Item> deleted;

        private Item handItem;
        public Item HandItem {
            get {
                return handItem;
            }
            set {
                // Arguments are evaluated left to right, so handlers receive the previous item
                // first and the newly assigned one second.
                ChangeHandItemEvent?.Invoke(handItem, handItem = value);
            }
        }

        /// <summary>
        /// 允许按遍历序号访问物品。
        /// </summary>
        /// <param name="index">遍历序号，即当前Inventory中的第几个物品。</param>
        /// <returns>Inventory中的第index个物品。</returns>
        public Item this[int index]
        {
            // Walks the same order as the enumerator, so with two listed items and an item in
            // hand, index 2 returns the hand item and index 3 returns null.
            get {
                var i = 0;
                foreach(var it in this)
                {
                    if(index == i)
                    {
                        return it;
                    }
                    i++;
                }

                return null;
            }
            set {
                // Writes straight into the list, so the getter and setter agree only for positions
                // below items.Count.
                items[index] = value;
            }
        }

        
        void Start()
        {
            GetItemEvent += (Item i) =>
            {
                i.pickable = false;
            };

            DropItemEvent += (Item i) =>
            {
                i.pickable = true;
            };

            deleted = new Queue<Item>();
        }

        /// <summary>
        /// 捡物品。
        /// </summary>
        /// <param name="id">捡入背包的物品编号。</param>
        /// <param name="count">捡入数量。</param>
        public void GetItem(uint id, int count)
        {
            // Calls the single-item overload once per unit: a count of 3 adds three separate
            // copies, and zero or a negative count adds nothing.
            while(count-- > 0)
            {
                GetItem(id);
            }
        }

        public void GetItem(uint id)
        {
            var item = ItemManifest.instance.Get(id);
            // An id that the manifest cannot resolve adds nothing and raises no event.
            if (!item) return;

            // Clone
            item = Instantiate(item.gameObject).GetComponent<Item>();
            // The copy, not the manifest template, is what joins the list and gets its pickable
            // flag changed.
            GetItem(item);
        }

        public void GetItem(Item item)
        {
            items.Add(item);
            GetItemEvent?.Invoke(item);
        }

        /// <summary>
        /// 丢物品。
        /// </summary>
        /// <param name="item">丢出背包的物品。</param>
        public void DropItem(Item item)
        {
            // The hand item is cleared at once and is not in the list, so it skips the deferred
            // removal.
            if(item == HandItem)
            {
                HandItem = null;
                DropItemEvent?.Invoke(item);
            }
            else
            {
                // The drop event fires now, but the item stays in the list until LateUpdate.
                if (Remove(item))
                {
                    DropItemEvent?.Invoke(item);
                }
            }
        }

        /// <summary>
        /// 丢物品。
        /// </summary>
        /// <param name="index">当前Inventory中的第几个物品。</param>
        public void DropItem(int index)
        {
            // The index refers to the list only, not to the enumeration order that includes the
            // hand item.
            DropItem(items[index]);
        }

        /// <summary>
        /// 取物品。
        /// </summary>
        /// <param name="id">物品编号。</param>
        /// <param name="count">取走数量。</param>
        /// <returns>取走多少个。</returns>
        public int TakeItem(uint id, int count = 1)
        {
            // The local shadows the field; FindAll returns a new list, so removing from this.items
            // inside the loop does not disturb the iteration.
            var items = this.items.FindAll(i => i.id == id);
            int result = 0;
            if (items == null) return 0;
            foreach(var i in items)
            {
                if (result >= count) break;
                // Removed immediately, without raising DropItemEvent.
                this.items.Remove(i);
                result++;
            }

            if(result < count)
            {
                // The hand item counts as one more unit: with two matching listed items, a
                // matching hand item and a count of 4, the result is 3.
                if(HandItem?.id == id)
                {
                    HandItem = null;
                    result++;
                }
            }

            return result; 
        }

        /// <summary>
        /// 将背包中的物品丢到手里。
        /// </summary>
        /// <param name="index">背包中物品的序号。</param>
        public void PutInHand(int index)
        {
            PutInHand(items[index]);
        }

        public void PutInHand(Item item)
        {
            // Does nothing unless the item was in the list.
            if(items.Remove(item))
            {
                if (HandItem)
                {
                    // The previous hand item goes back to the end of the list before being
                    // replaced.
                    items.Add(HandItem);
                }
                HandItem = item;
            }
        }

        /// <summary>
        /// Yields every listed item and then the hand item, if there is one.
        /// </summary>
        public IEnumerator<Item> GetEnumerator()
        {
            foreach(var i in items)
            {
                yield return i;
            }
            if (handItem)
                yield return handItem;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var i in items)
            {
                yield return i;
            }
            if (handItem)
                yield return handItem;
        }

        public bool Remove(Item tgr)
        {
            // The deleted check keeps an item from being queued twice within the same frame.
            if (items.Contains(tgr) && !deleted.Contains(tgr))
            {
                // Returns true right away, although the item is still listed and enumerated until
                // LateUpdate.
                _Remove(tgr);
                return true;
            }
            else
            {
                if(HandItem == tgr)
                {
                    HandItem = null;
                    return true;
                }

                return false;
            }
        }

        private void _Remove(Item tgr)
        {
            deleted.Enqueue(tgr);
        }

        /// <summary>
        /// Applies the queued removals after the frame's Update calls.
        /// </summary>
        private void LateUpdate()
        {
            while(deleted.Count > 0)
            {
                items.Remove(deleted.Dequeue());
            }
        }
    }
}
