/*
 * Inventory panel rebuilt every frame from an Inventory. List items map to pooled toggles, and a
 * fixed toggle shows the hand item. The focused toggle is switched on, and the toggle that is on
 * decides selectedItem and the label and description texts. One-shot equip and drop flags, set by
 * input callbacks, act on that item and are cleared at the end of Update.
 */
using Regret.Core.ItemManagement;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Regret.Internal.UI
{
	public class InventoryUI : MonoBehaviour
	{
		public Inventory inventory;
		public GameObject template;
		public Transform root;
		public List<InventoryToggle> items;
		public InventoryToggle handItem;
        public ToggleGroup group;
        public Text label;
        public Text description;
		public Core.ItemManagement.Item selectedItem;
        public bool equip;
        public bool drop;

        private void Start()
		{
			items = new List<InventoryToggle>();
		}

        /// <summary>
        /// Focus goes to the hand item toggle each time the panel is enabled.
        /// </summary>
        private void OnEnable()
        {
			EventSystem.current.SetSelectedGameObject(handItem.gameObject);
        }

        private void Update()
		{
			// Cleared first so that, with no toggle on, selectedItem stays null and the texts stay
			// blank.
			selectedItem = null;
			if(label)
            {
				label.text = null;
            }
			if (description)
			{
				description.text = null;
			}
			// The bound is re-read on each pass, so a DropItem or PutInHand inside this loop
			// changes how many passes remain. Example: 5 pooled with 3 items hides toggles 3 and
			// 4; 2 pooled with 4 items creates 2 more.
			for (int i = 0; i < Mathf.Max(items.Count, inventory.items.Count); ++i)
			{

				if (inventory.items.Count <= i)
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

					// Keyboard or gamepad focus switches the focused toggle on.
					if(EventSystem.current.currentSelectedGameObject == toggle.gameObject)
                    {
                        toggle.isOn = true;
                    }

					if (i < inventory.items.Count)
					{
						toggle.label.text = inventory.items[i].label;

						if (toggle.isOn)
						{
							selectedItem = inventory.items[i];

                            if(label)
                            {
								label.text = inventory.items[i].label;
                            }

							if (description)
							{
								description.text = inventory.items[i].description;
							}
							if (drop)
							{
								inventory.DropItem(i);
							}
							if (equip)
							{
								inventory.PutInHand(i);
							}
						}
					}
				}
			}

            handItem.label.text = null;
            if (inventory.HandItem)
			{
				handItem.label.text = inventory.HandItem.label;
			}
            if(EventSystem.current.currentSelectedGameObject == handItem.gameObject)
            {
                handItem.isOn = true;
            }
            // Checked after the list, so an on hand toggle overrides any list selection. Equip
            // does not apply to the hand item.
            if (inventory.HandItem && handItem.isOn)
			{
				selectedItem = inventory.HandItem;

				if (label)
				{
					label.text = inventory.HandItem.label;
				}

				if (description)
				{
					description.text = inventory.HandItem.description;
				}

				if(drop)
				{
					inventory.DropItem(inventory.HandItem);
				}
			}
            equip = drop = false;
		}

        public void OnEquip()
        {
            equip = true;
        }
        public void OnEquip(InputAction.CallbackContext context)
        {
            // True while the bound control reads above zero, so a release callback clears a press
            // that has not yet been used.
            equip = context.ReadValue<float>() > 0;
        }
        public void OnDrop()
        {
            drop = true;
        }
        public void OnDrop(InputAction.CallbackContext context)
        {
            drop = context.ReadValue<float>() > 0;
        }
    }
}
