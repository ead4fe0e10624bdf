/*
 * Store panel rebuilt every frame from a StoreAsset. Each sale gets a pooled toggle, and the
 * focused, switched-on entry fills the name, description, remaining-count and price texts. A buy
 * request set by OnBuy sells that entry to the controller. After that, the store's state is
 * checked.
 */
using Cinemachine;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Regret.Core.Controller;
using UnityEngine.EventSystems;
using Regret.Core;
using UnityEngine.InputSystem;

namespace Regret.Internal.UI
{
    public class StoreUI : MonoBehaviour
    {
        public StoreAsset store;
        public PlayerController controller;
        public GameObject template;
        public Transform root;
        public List<InventoryToggle> items;
        public ToggleGroup group;
        public Text label;
        public Text desription;
        public Text count;
        public Text price;
        public bool buy;

        private void Start()
        {
            items = new List<InventoryToggle>();
        }

        private void Update()
        {
            // Texts are blanked before the store check, so with no store the panel shows empty
            // fields and any pending buy is dropped.
            label.text = null;
            desription.text = null;
            count.text = null;
            price.text = null;

            if (!store)
            {
                buy = false;
                return;
            }
            // Same pooling as the inventory panel: surplus toggles are hidden, and missing ones
            // are created and added to the group. Example: 3 pooled with 5 sales creates 2.
            for (int i = 0; i < Mathf.Max(items.Count, store.sales.Count); ++i)
            {

                if (store.sales.Count <= i)
                {
                    items[i].gameObject.SetActive(false);
                }
                else
                {
                    if (items.Count <= i)
                    {
                        items.Add(Instantiate(template, root).GetComponent<InventoryToggle>());
                        group.RegisterToggle(items[items.Count - 1]);
                    }

                    InventoryToggle toggle = items[i];
                    toggle.gameObject.SetActive(true);
                    toggle.label.text = null;

                    if (EventSystem.current.currentSelectedGameObject == toggle.gameObject)
                    {
                        toggle.isOn = true;
                    }

                    if (i < store.sales.Count)
                    {
                        toggle.label.text = store.sales[i].item.label;

                        if (toggle.isOn)
                        {
                            label.text = store.sales[i].item.label;
                            desription.text = store.sales[i].item.description;
                            // Fixed Chinese captions come before the remaining count and the
                            // price.
                            count.text = "剩余可购买:" + store.sales[i].count.ToString();
                            price.text = "价格:" + store.sales[i].price.ToString();

                            if (buy)
                            {
                                store.Sell(i, controller);
                            }
                        }
                    }
                }
            }

            // The buy flag lasts one frame and is used up whether or not any entry was on.
            buy = false;

            store.CheckState();
        }

        public void OnBuy()
        {
            buy = true;
        }
    }
}
