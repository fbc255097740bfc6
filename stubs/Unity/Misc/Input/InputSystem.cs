// Stand-in for the Input System's static UnityEngine.InputSystem.InputSystem: the virtual devices and device/action change notifications.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Update here only raises onBeforeUpdate then onAfterUpdate; the Input System's Update also
    /// processes queued input events.
    /// </summary>
    public static class InputSystem
    {
        public static event Action<object, InputActionChange> onActionChange;

        public static event Action onBeforeUpdate;

        public static event Action onAfterUpdate;

        public static void Update()
        {
            onBeforeUpdate?.Invoke();
            onAfterUpdate?.Invoke();
        }

        internal static void NotifyActionChange(object actionOrMap, InputActionChange change)
        {
            onActionChange?.Invoke(actionOrMap, change);
        }
    }
}
