// Stand-in for UnityEngine.InputSystem's InputAction, written from this project's calls. No device is read: the
// host makes a CallbackContext with the action's value.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object value;
            public CallbackContext(object value) { this.value = value; }

            public TValue ReadValue<TValue>() where TValue : struct
                => value is TValue v ? v : value is IConvertible ? (TValue)Convert.ChangeType(value, typeof(TValue)) : default;
        }
    }
}
