// Stand-in for the framework's HID layer: device arrival, feature reports and raw input. The
// collections that are plugged in here (the simulated mouse) take the place of the USB stack.
namespace Saitek.Devices
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// One HID collection of a plugged-in device.
    /// </summary>
    public class Device
    {
        public Device(int vid, int pid, int interfaceNumber, int interfaceColumn, string linkName)
        {
            this.Vid = vid;
            this.Pid = pid;
            this.Interface = interfaceNumber;
            this.InterfaceColumn = interfaceColumn;
            this.LinkName = linkName;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        public int Interface { get; private set; }

        public int InterfaceColumn { get; private set; }

        public string LinkName { get; private set; }
    }

    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(Device device)
        {
            this.Device = device;
        }

        public Device Device { get; private set; }
    }

    public class HidDataEventArgs : EventArgs
    {
        public HidDataEventArgs(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// What a plugged-in collection answers: feature reports in both directions, input reports out.
    /// </summary>
    public interface IHidCollection
    {
        event Action<byte[]> InputReport;

        bool SetFeature(byte[] report);

        byte[] GetFeature(byte reportId);
    }

    /// <summary>
    /// The attached collections by link name. Attach announces each one to every listener, as the
    /// system does when a device arrives.
    /// </summary>
    public static class HidBus
    {
        private static readonly Dictionary<string, IHidCollection> collections = new Dictionary<string, IHidCollection>();

        public static event EventHandler<DeviceChangeEventArgs> DeviceAdded;

        public static void Attach(Device device, IHidCollection collection)
        {
            lock (collections)
            {
                collections[device.LinkName] = collection;
            }

            DeviceAdded?.Invoke(null, new DeviceChangeEventArgs(device));
        }

        public static IHidCollection Open(string linkName)
        {
            lock (collections)
            {
                IHidCollection collection;
                if (!collections.TryGetValue(linkName, out collection))
                {
                    throw new IOException("No device is attached at " + linkName + ".");
                }

                return collection;
            }
        }
    }

    /// <summary>
    /// An open collection that takes feature reports.
    /// </summary>
    public class ProfileDevice
    {
        private readonly IHidCollection collection;

        public ProfileDevice(Device device)
        {
            this.collection = HidBus.Open(device.LinkName);
        }

        /// <summary>
        /// Returns 0 when the report was sent. The delay is the time a real device is given before
        /// it is asked for a reply; attached collections answer at once, so it is not waited.
        /// </summary>
        public int SetFeature(byte[] report, int delay = 0)
        {
            return this.collection.SetFeature(report) ? 0 : 1;
        }

        public byte[] GetFeature(byte reportId)
        {
            return this.collection.GetFeature(reportId);
        }
    }

    /// <summary>
    /// Listens to the input reports of one collection.
    /// </summary>
    public class RawInputDevice : IDisposable
    {
        private readonly IHidCollection collection;

        public RawInputDevice(string linkName)
        {
            this.collection = HidBus.Open(linkName);
        }

        public event EventHandler<HidDataEventArgs> HidDataReceived;

        public void StartListenInput()
        {
            this.collection.InputReport += this.Event_InputReport;
        }

        public void Dispose()
        {
            this.collection.InputReport -= this.Event_InputReport;
        }

        private void Event_InputReport(byte[] data)
        {
            this.HidDataReceived?.Invoke(this, new HidDataEventArgs(data));
        }
    }

    /// <summary>
    /// Numbers from the HID usage tables.
    /// </summary>
    public static class WindowsHidPageUsages
    {
        public enum Page : ushort
        {
            Button = 0x09,
        }

        public enum Keyboard : ushort
        {
            A = 0x04,
            LeftControl = 0xe0,
            LeftShift = 0xe1,
            LeftAlt = 0xe2,
            LeftWindows = 0xe3,
            RightControl = 0xe4,
            RightShift = 0xe5,
            RightAlt = 0xe6,
            RightWindows = 0xe7,
        }
    }
}
