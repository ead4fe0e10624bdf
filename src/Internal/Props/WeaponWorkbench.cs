/*
 * Workbench where the player slots talismans into a weapon. Interact takes over the camera and
 * shows the panel bound to the player's inventory. Update mirrors the bound weapon's slots into a
 * pool of slot toggles. Inspect and Take follow the inventory selection and whichever toggle is
 * on: they bind or release the weapon and move talismans between the inventory and the slots. Exit
 * restores the camera and drops the binding.
 */
using Cinemachine;
using Regret.Core;
using Regret.Core.Controller;
using Regret.Core.EffectManagement;
using Regret.Internal.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Talisman = Regret.Internal.Item.Talisman;
using Weapon = Regret.Internal.Item.Weapon;

namespace Regret.Internal.Props
{
    public class WeaponWorkbench : MonoBehaviour, IInteractable
    {
        public string label;
        public CinemachineVirtualCamera vcam;
        public GameObject root;
        public InventoryToggle weaponUI;
        public Transform slotRoot;
        /// <summary>
        /// Pool of slot toggles, grown in Update and never shrunk. Index i mirrors slot i of the
        /// bound weapon.
        /// </summary>
        private List<InventoryToggle> items;
        public GameObject slotTemplate;
        public InventoryUI inventoryUI;
        public ToggleGroup putGroup;

        [HideInInspector]
        public Weapon bindedWeapon;

        public string InteractLabel
        {
            get
            {
                return label;
            }
        }

        public PlayerController InteractingController { get; set; }

        private void Start()
        {
            items = new List<InventoryToggle>();
        }

        private void Update()
        {
            if(InteractingController)
            {
                if(bindedWeapon)
                {
                    weaponUI.label.text = bindedWeapon.label;
                    // Runs to the larger of the pool size and the slot count. Missing toggles are
                    // created and extras past the slot count are hidden. Example: 2 pooled with 4
                    // slots creates 2; 4 pooled with 2 slots hides the last 2.
                    for (int i = 0; i < Mathf.Max(items.Count, bindedWeapon.slots.Length); ++i)
                    {
                        if (i >= items.Count)
                        {
                            InventoryToggle toggle = Instantiate(slotTemplate, slotRoot).GetComponent<InventoryToggle>();
                            items.Add(toggle);
                            putGroup.RegisterToggle(toggle);
                        }
                        if (i < bindedWeapon.slots.Length)
                        {
                            items[i].gameObject.SetActive(true);
                            // Empty slots, and slotted items without an effect talisman, leave the
                            // label null.
                            items[i].label.text = bindedWeapon.slots[i].talisman?.talisman?.label;
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    weaponUI.label.text = "";
                    foreach(var i in items)
                    {
                        i.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void Interact(PlayerController controller)
        {
            InteractingController = controller;
            // Priority 100 plus top-of-subqueue placement lets this camera win over others of
            // equal priority. Exit drops it back to 1.
            vcam.Priority = 100;
            vcam.MoveToTopOfPrioritySubqueue();
            root.SetActive(true);
            inventoryUI.inventory = controller.inventory;
            EventSystem.current.SetSelectedGameObject(weaponUI.gameObject);
        }

        public void Exit()
        {
            vcam.Priority = 1;
            InteractingController = null;
            root.SetActive(false);
            bindedWeapon = null;
        }

        private void OnGUI()
        {
            // The immediate-mode exit button is drawn only while someone is interacting.
            if(InteractingController)
            {
                if(GUILayout.Button("Exit Workbench"))
                {
                    Exit();
                }
            }
        }

        public void Inspect()
        {
            // Nothing happens without an inventory selection. In weapon mode a selection that is
            // not a weapon is ignored, and in slot mode a selection that is not a talisman is
            // ignored.
            if(inventoryUI.selectedItem)
            {
                if(weaponUI.isOn)
                {
                    if(inventoryUI.selectedItem is Weapon)
                    {
                        bindedWeapon = inventoryUI.selectedItem as Weapon;
                    }
                }
                else
                {
                    // Slot mode needs a weapon bound by an earlier Inspect. It also relies on
                    // Update having grown the pool to at least the slot count.
                    if(bindedWeapon)
                    {
                        for(int i = 0; i < bindedWeapon.slots.Length; ++i)
                        {
                            if(items[i].gameObject.activeSelf && items[i].isOn)
                            {
                                if(inventoryUI.selectedItem is Talisman)
                                {
                                    if(bindedWeapon.slots[i].talisman)
                                    {
                                        // A talisman already in the slot goes back to the player's
                                        // inventory before it is replaced.
                                        InteractingController.inventory.GetItem(bindedWeapon.slots[i].talisman);
                                    }
                                    // Writing through the array index changes the stored struct in
                                    // the weapon's slots, so the change stays on the item.
                                    bindedWeapon.slots[i].talisman = inventoryUI.selectedItem as Talisman;
                                    InteractingController.inventory.Remove(inventoryUI.selectedItem);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Take()
        {
            // Weapon mode releases the binding without touching the slots. Slot mode returns the
            // talisman in each selected slot to the inventory and empties that slot.
            if(weaponUI.isOn)
            {
                bindedWeapon = null;
            }
            else
            {
                if(bindedWeapon)
                {
                    for(int i = 0; i < bindedWeapon.slots.Length; ++i)
                    {
                        if(items[i].gameObject.activeSelf && items[i].isOn)
                        {
                            if(bindedWeapon.slots[i].talisman)
                            {
                                InteractingController.inventory.GetItem(bindedWeapon.slots[i].talisman);
                                bindedWeapon.slots[i].talisman = null;
                            }
                        }
                    }
                }
            }
        }
    }
}
