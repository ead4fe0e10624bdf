/*
 * The player character. It turns Input System callbacks into the base controller's movement, jump,
 * sprint and attack flags, and aims interaction with a ray from the screen centre.
 * mouseHigherControl counts open inventory, store and interaction screens: while it is nonzero,
 * the cursor is shown and unlocked and attack input is ignored. Every increment must have a
 * matching decrement. Start stores the static singleton and points the free-look camera at the
 * player. FixedUpdate runs base movement, then inspection and interaction, then the turn amount,
 * then agent syncing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Cinemachine;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using Regret.Core.Controller;
using Regret.Core.TaskSystem;
using UnityEngine.Timeline;
using Fungus;
using Regret.Core.Plot;
using Regret.Core.Store;
using Regret.Internal.UI;

namespace Regret.Core.Controller
{
    [RequireComponent(typeof(Inventory))]
    public class PlayerController : BasicController
    {
        public static PlayerController singleton;

        public LayerMask inspectionMask;
        public float inspectionRange;
        public GameObject inspectionPanel;
        public Text inspectionLabel;
        public GameObject inventoryUI;
        public StoreUI storeUI;
        StoreAsset visitingStore;
        /// <summary>
        /// The setter keeps the cursor counter balanced: replacing one store with another leaves
        /// the count unchanged, opening from none adds one, and closing removes one.
        /// </summary>
        StoreAsset VisitingStore
        {
            get
            {
                return visitingStore;
            }
            set
            {
                if(visitingStore)
                {
                    mouseHigherControl -= 1;
                }
                if(value)
                {
                    mouseHigherControl += 1;
                }
                visitingStore = value;
            }
        }

        public bool lookAround;

        /// <summary>
        /// The cursor is locked only at exactly zero, so an unbalanced open or close leaves it
        /// free.
        /// </summary>
        public int mouseHigherControl;

        [HideInInspector]
        public TaskManager taskManager;

        public TimelineAsset testAsset;

        public IInteractable interactingObject;

        override protected void Start()
        {
            base.Start();

            singleton = this;

            taskManager = GetComponent<TaskManager>();

            CinemachineFreeLook camera = GameObject.FindGameObjectWithTag("Main Observer").GetComponent<CinemachineFreeLook>();
            camera.Follow = camera.LookAt = transform;
        }

        override protected void Update()
        {
            base.Update();
            if (!characterData.isDead)
            {
                // Holding look-around freezes body rotation; otherwise the body eases toward the
                // camera's yaw using turnDelta from the last physics step.
                if(!lookAround)
                    SetRotation(transform.rotation * Quaternion.Euler(0f, turnDelta, 0f));
            }

            Cursor.visible = mouseHigherControl != 0;
            Cursor.lockState = mouseHigherControl != 0 ? CursorLockMode.None : CursorLockMode.Locked;
        }

        override protected void FixedUpdate()
        {
            base.FixedUpdate();
            HandleInspection();
            HandleInteractionProcedure();
            UpdateRotation();
            UpdateAgent();
        }

        public void OnMove(InputAction.CallbackContext context)
        {
            mv = context.ReadValue<Vector2>();
        }

        public void OnJump(InputAction.CallbackContext context)
        {
            // A jump can only start when the feet are within groundedCheckDistance of the ground.
            jump = context.ReadValue<float>() > 0f && groundDistance < groundedCheckDistance;
        }

        public void OnSprint(InputAction.CallbackContext context)
        {
            sprint = context.ReadValue<float>() > 0f;
        }

        public void OnLook(InputAction.CallbackContext context)
        {

        }

        public void OnPick(InputAction.CallbackContext context)
        {
            interact = context.ReadValue<float>() > 0f;
        }

        public void OnAttack(InputAction.CallbackContext context)
        {
            // Attack input is ignored while any cursor-using screen is open.
            attack = context.ReadValue<float>() > 0f && mouseHigherControl == 0;
        }

        public void OnInventory(InputAction.CallbackContext context)
        {
            // Only the press toggles the inventory; the release callback, with value 0, is
            // ignored.
            if(context.ReadValue<float>() > 0f)
            {
                if(inventoryUI.activeSelf)
                {
                    inventoryUI.SetActive(false);
                    mouseHigherControl--;
                }
                else
                {
                    inventoryUI.SetActive(true);
                    mouseHigherControl++;
                }
            }
        }

        public void OnLookAround(InputAction.CallbackContext context)
        {
            lookAround = context.ReadValue<float>() > 0f;
        }

        public void OnAttackPose(InputAction.CallbackContext context)
        {
            // The bound value selects a pose starting at 1; for example, 3 selects pose index 2,
            // and 0 or below selects nothing.
            int index = Mathf.RoundToInt(context.ReadValue<float>());
            if(index > 0)
            {
                attackPoseManager.UsingPose = index - 1;
            }
        }

        void HandleInspection()
        {
            bool find = false;

            // Only objects on inspectionMask and within inspectionRange along the centre-of-screen
            // ray can be inspected.
            if (Physics.Raycast(
                Camera.main.ScreenPointToRay(new Vector3(
                    Screen.width / 2f,
                    Screen.height / 2f,
                    10f
                    )),
                out var hit,
                inspectionRange,
                inspectionMask
            ))
            {
                IInteractable interactionObject = hit.transform.GetComponent<IInteractable>();
                if (interactionObject != null)
                {
                    find = true;
                    inspectionLabel.text = interactionObject.InteractLabel;
                    HandleInteraction(interactionObject);
                }
            }

            // The label panel is hidden on any frame where no interactable is under the crosshair.
            inspectionPanel.SetActive(find);
        }

        void UpdateRotation()
        {
            // May fall outside ±180. For example, a camera yaw of 350 and a body yaw of 10 give
            // 340, which Euler treats as the same turn as -20.
            turnDelta = Camera.main.transform.rotation.eulerAngles.y - transform.rotation.eulerAngles.y;
        }

        void HandleInteraction(IInteractable interactObject)
        {
            // Starts a new interaction only when none is active and the interact key is held, then
            // consumes the key so one press starts one interaction.
            if(interactingObject == null && interact)
            {
                interactingObject = interactObject;
                interactObject.Interact(this);
                mouseHigherControl++;
                interact = false;
            }
        }

        void HandleInteractionProcedure()
        {
            // An interaction ends once the target no longer reports an interacting player, which
            // releases one unit of cursor control.
            if (interactingObject?.InteractingController == null && interactingObject != null)
            {
                interactingObject = null;
                mouseHigherControl--;
            }
        }

        public void VisitStore(StoreAsset store)
        {
            VisitingStore = store;
            storeUI.gameObject.SetActive(true);
            storeUI.store = VisitingStore;
        }

        public void CloseStore()
        {
            VisitingStore = null;
            storeUI.gameObject.SetActive(false);
        }

        void UpdateAgent()
        {
            // Keeps the agent's simulated position on the player without letting it move or rotate
            // the transform.
            agent.updatePosition = agent.updateRotation = false;
            agent.nextPosition = transform.position;
        }

        private void OnGUI()
        {
            GUILayout.Label("MaxHealth: " + characterData.data.MaxHealth);
            GUILayout.Label("Health: " + characterData.data.Health);
            GUILayout.Label("Attack: " + characterData.data.Attack);
            GUILayout.Label("Defense: " + characterData.data.Defense);
        }
    }
}
