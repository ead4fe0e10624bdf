/*
 * A shop asset with a full catalogue in goods and the current offer in sales. GetSales fills sales
 * with random clones of catalogue entries, so selling lowers a clone's count and never the
 * catalogue's. Sell checks stock and the buyer's money, spends money through a Call on the
 * character data, and adds a fresh item to the buyer's inventory by id. CheckState then drops
 * sold-out entries from sales.
 */
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Regret.Core.Store
{
    [CreateAssetMenu(menuName = "Store Asset")]
    public class StoreAsset : ScriptableObject, System.ICloneable
    {
        [System.Serializable]
        public class Good : System.ICloneable
        {
            /// <summary>
            /// Shared by reference between a Good and its clones; only its id is used when selling.
            /// </summary>
            public Item item;
            /// <summary>
            /// Units left; Sell refuses at zero and CheckState removes entries that reach zero.
            /// </summary>
            public int count;

            /// <summary>
            /// 售价。
            /// </summary>
            public long price;

            public object Clone()
            {
                // A shallow copy: count and price are copied, and the same Item reference is kept.
                return new Good()
                {
                    item = item,
                    count = count,
                    price = price
                };
            }
        }

        /// <summary>
        /// 商品总包括的种类。
        /// </summary>
        public List<Good> goods;

        [HideInInspector]
        /// <summary>
        /// 本期销售的种类。
        /// </summary>
        public List<Good> sales;

        /// <summary>
        /// 将选定商品出售给某角色。
        /// </summary>
        /// <param name="index">本期销售商品的序号。</param>
        /// <param name="controller">购买商品的角色控制器。</param>
        public void Sell(int index, BasicController controller)
        {
            // The index refers to sales, not goods.
            Sell(sales[index], controller);
        }

        /// <summary>
        /// 将选定商品出售给某角色。
        /// </summary>
        /// <param name="good">出售的商品。</param>
        /// <param name="controller">购买商品的角色控制器。</param>
        public void Sell(Good good, BasicController controller)
        {
            // When stock is out or money is short, nothing happens and no result is reported.
            if (good.count > 0
                && controller.characterData.data.Money >= good.price)
            {
                // The price is passed to SpendMoney as its decimal text, for example "150".
                controller.characterData.data.Call("SpendMoney", good.price.ToString());
                good.count--;
                // The inventory builds its own copy from the manifest by id, so the Item held by
                // the Good is not handed over.
                controller.inventory.GetItem(good.item.id);
            }
        }

        /// <summary>
        /// 检查商品状态，并删除已售出的商品。
        /// </summary>
        public void CheckState()
        {
            // Sold-out entries are collected first and removed after the loop, because removing
            // from sales during the foreach would break the enumeration.
            var tmp = new Queue<Good>();

            foreach (var s in sales)
            {
                if (s.count == 0) tmp.Enqueue(s);
            }

            while (tmp.Count > 0)
            {
                sales.Remove(tmp.Dequeue());
            }
        }

        public object Clone()
        {
            // Only goods is copied, with each Good cloned; sales is left unset on the new asset.
            var clone = CreateInstance<StoreAsset>();
            var tmp = new List<Good>();
            foreach (var g in goods)
            {
                tmp.Add(g.Clone() as Good);
            }

            clone.goods = tmp;
            return clone;
        }

        /// <summary>
        /// 按销售数量更新本期商店内容。
        /// </summary>
        /// <param name="count">本期销售的种类数量。</param>
        public void GetSales(int count)
        {
            // Draws count entries with replacement, so the same catalogue entry can appear more
            // than once: three goods and a count of 5 give five entries with at least two repeats.
            sales = new List<Good>();
            for (int i = 0; i < count; i++)
            {
                // Random.Range with int arguments excludes the maximum, so the index runs from 0
                // to goods.Count - 1; with an empty goods list and a count above zero, this lookup
                // throws.
                sales.Add(goods[Random.Range(0, goods.Count)].Clone() as Good);
            }
        }
    }
}
