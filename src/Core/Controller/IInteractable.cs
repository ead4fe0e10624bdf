/*
 * Contract for things a player can use: a label to show, the player using it now, and the call
 * that starts the interaction.
 */
namespace Regret.Core.Controller
{
    public interface IInteractable
    {
        string InteractLabel { get; }
        PlayerController InteractingController { get; }
        void Interact(PlayerController controller);
    }
}
