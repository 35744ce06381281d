// Stand-in for InControl's InputManager: the attached gamepads, the last one used, and attach/detach events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static readonly List<InputDevice> devices = new List<InputDevice>();
        private static InputDevice activeDevice;

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        static InputManager()
        {
            Devices = new ReadOnlyCollection<InputDevice>(devices);
            Engine.FrameEnded += CommitFrame;
            Engine.WorldReset += Reset;
        }

        /// <summary>The attached devices, in attach order.</summary>
        public static ReadOnlyCollection<InputDevice> Devices { get; }

        /// <summary>The attached device whose controls changed last; the first attached before any input; InputDevice.Null when none is attached.</summary>
        public static InputDevice ActiveDevice
        {
            get { return activeDevice ?? (devices.Count > 0 ? devices[0] : InputDevice.Null); }
        }

        /// <summary>Adds a device (the host and the tests plug gamepads in with it) and raises OnDeviceAttached.</summary>
        public static void AttachDevice(InputDevice device)
        {
            if (devices.Contains(device))
                return;
            devices.Add(device);
            OnDeviceAttached?.Invoke(device);
        }

        /// <summary>Removes a device and raises OnDeviceDetached.</summary>
        public static void DetachDevice(InputDevice device)
        {
            if (!devices.Remove(device))
                return;
            if (activeDevice == device)
                activeDevice = null;
            OnDeviceDetached?.Invoke(device);
        }

        internal static void DeviceChanged(InputDevice device)
        {
            if (devices.Contains(device))
                activeDevice = device;
        }

        // At the end of each frame the values of that frame become the previous ones, so WasPressed
        // and WasReleased hold for exactly the frame the state changed in.
        private static void CommitFrame()
        {
            foreach (var device in devices)
                device.Commit();
        }

        private static void Reset()
        {
            devices.Clear();
            activeDevice = null;
            OnDeviceAttached = null;
            OnDeviceDetached = null;
        }
    }
}
