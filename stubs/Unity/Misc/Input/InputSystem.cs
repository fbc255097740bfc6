// Stand-in for the Input System's static UnityEngine.InputSystem.InputSystem: the virtual devices and device/action change notifications.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
        HardReset,
    }

    public static class InputSystem
    {
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        public static event Action<object, InputActionChange> onActionChange;

        public static event Action onBeforeUpdate;

        public static event Action onAfterUpdate;

        public static string version => "1.7.0";

        /// <summary>Project-wide actions; none unless the host sets them.</summary>
        public static InputActionAsset actions { get; set; }

        public static float pollingFrequency { get; set; } = 60f;

        public static ReadOnlyArray<InputDevice> devices
        {
            get
            {
                List<InputDevice> list = new List<InputDevice>(StubInput.ConnectedDevices());
                return new ReadOnlyArray<InputDevice>(list.ToArray());
            }
        }

        public static ReadOnlyArray<InputDevice> disconnectedDevices => new ReadOnlyArray<InputDevice>(new InputDevice[0]);

        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice
        {
            foreach (InputDevice device in StubInput.ConnectedDevices())
            {
                if (device is TDevice typed)
                {
                    return typed;
                }
            }
            return null;
        }

        public static InputDevice GetDevice(string nameOrLayout)
        {
            return StubInput.DeviceForLayout(nameOrLayout ?? "");
        }

        public static InputDevice GetDeviceById(int deviceId)
        {
            foreach (InputDevice device in StubInput.ConnectedDevices())
            {
                if (device.deviceId == deviceId)
                {
                    return device;
                }
            }
            return null;
        }

        public static List<InputControl> FindControls(string path)
        {
            return StubInput.ResolvePath(path);
        }

        public static void EnableDevice(InputDevice device)
        {
            if (device != null)
            {
                device.enabled = true;
            }
        }

        public static void DisableDevice(InputDevice device, bool keepSendingEvents = false)
        {
            if (device != null)
            {
                device.enabled = false;
            }
        }

        public static void Update()
        {
            onBeforeUpdate?.Invoke();
            onAfterUpdate?.Invoke();
        }

        public static void ResetHaptics()
        {
        }

        public static void PauseHaptics()
        {
        }

        public static void ResumeHaptics()
        {
        }

        internal static void NotifyDeviceChange(InputDevice device, InputDeviceChange change)
        {
            onDeviceChange?.Invoke(device, change);
        }

        internal static void NotifyActionChange(object actionOrMap, InputActionChange change)
        {
            onActionChange?.Invoke(actionOrMap, change);
        }
    }
}
