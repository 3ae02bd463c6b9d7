// Stand-in for the game's input, which is not rebuilt here: an axis reads its action's value.
using UnityEngine.InputSystem;

namespace Sons.Input;

public static class InputSystem
{
    public static class Actions
    {
        /// <summary>Move forward/back.</summary>
        public static readonly InputAction Vertical = new();
    }

    public static float GetAxis(InputAction action) => action.Value;
}
