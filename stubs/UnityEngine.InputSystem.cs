// Stand-in for Unity's Input System, which is not rebuilt here.
namespace UnityEngine.InputSystem;

public class InputAction
{
    /// <summary>What the device reports for this action, -1 to 1; the host part sets it, as a player's keys would.</summary>
    public float Value { get; set; }

    public struct CallbackContext { }
}
