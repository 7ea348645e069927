// Stand-in for the framework's base class of RAT mouse modules: opens the profile collection when
// the mouse arrives, builds the stored profile from a document, and tells the host about profile
// switches and factory resets.
namespace Saitek.RATPro
{
    using System;
    using System.Collections.Generic;
    using Saitek.Devices;
    using Saitek.Devices.Sensors;
    using Saitek.ProfileControl;
    using Saitek.ProfileControl.StoredProfiles;
    using Saitek.ProfileEditorControl;

    public abstract class RatProInterface : IDisposable
    {
        private readonly int programmableSectionCount;

        private readonly List<SupportedSensors> supportedSensors = new List<SupportedSensors>();

        protected RatProInterface(int programmableSectionCount, int profileSlotCount, Guid alias, Guid balias)
        {
            this.programmableSectionCount = programmableSectionCount;
            this.ProfileSlotCount = profileSlotCount;
            HidBus.DeviceAdded += this.Event_OnDeviceAdded;
        }

        /// <summary>
        /// Raised with the UI slot that the mouse switched to.
        /// </summary>
        public event Action<byte> ProfileSelected;

        public event EventHandler FactoryReset;

        public SupportedSensors Sensor { get; protected set; }

        public Dictionary<int, ControlAssignment> ControlAssignments { get; protected set; }

        /// <summary>
        /// The open profile collection, or null before the mouse arrives.
        /// </summary>
        public ProfileDevice ProfileDevice { get; protected set; }

        public int ProfileSlotCount { get; private set; }

        public abstract byte SelectedProfile { get; }

        public abstract string XmlRootTag { get; }

        public abstract ISensorSettings GetSensorSettings(SupportedSensors sensor);

        public abstract string GetProfileName(byte profileSlot);

        public abstract ushort GetFirmwareVersion();

        public abstract bool GetSelectedProfile(out byte profileSlot);

        public abstract bool SetSelectedProfile(byte profileSlot);

        public abstract bool GetTypeId(out byte typeId);

        public abstract bool IsDeviceValid(Device value);

        public abstract void SendProfileToDevice(ProfileDoc profile, ProfileDevice profileDevice, byte profileSlot);

        public abstract void ResetToFactoryDefaults();

        public abstract Guid GetProfileId(byte profileSlot);

        /// <summary>
        /// Does nothing while no device is open.
        /// </summary>
        public void ClearProfile(byte profileSlot)
        {
            if (this.ProfileDevice != null)
            {
                this.ClearProfile(this.ProfileDevice, profileSlot, this.Sensor);
            }
        }

        /// <summary>
        /// Stops listening for arrivals and lets the open device go.
        /// </summary>
        public virtual void Dispose()
        {
            HidBus.DeviceAdded -= this.Event_OnDeviceAdded;
            this.ProfileDevice = null;
        }

        protected abstract void ClearProfile(ProfileDevice device, byte profileSlot, SupportedSensors sensor);

        protected abstract SupportedSensors GetInstalledSensor(ProfileDevice device);

        protected abstract List<byte[]> BuildSettingResetPackets(SupportedSensors sensor);

        protected void AddSupportedSensor(SupportedSensors sensor)
        {
            this.supportedSensors.Add(sensor);
        }

        /// <summary>
        /// Opens the collection that the module accepts, when its sensor is one the module
        /// supports.
        /// </summary>
        protected virtual void Event_OnDeviceAdded(object sender, DeviceChangeEventArgs e)
        {
            if (this.IsDeviceValid(e.Device))
            {
                ProfileDevice device = new ProfileDevice(e.Device);
                if (this.supportedSensors.Contains(this.GetInstalledSensor(device)))
                {
                    this.ProfileDevice = device;
                }
            }
        }

        protected void SelectProfile(byte profileSlot)
        {
            this.ProfileSelected?.Invoke(profileSlot);
        }

        protected void FireFactoryReset()
        {
            this.FactoryReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Section i holds the command that the document assigns to the control
        /// ControlAssignments[i] names; sections without a control stay unassigned.
        /// </summary>
        protected bool GetProfilePackets(ProfileDoc doc, ISensorSettings sensorSettings, byte profileSlot, out Profile profile)
        {
            profile = new Profile(this.programmableSectionCount, doc.Commands);
            for (int index = 0; index < this.programmableSectionCount; index++)
            {
                ControlAssignment control;
                if (this.ControlAssignments.TryGetValue(index, out control))
                {
                    profile.ProgrammableSections[index].Assignment = doc.GetAssignment(control);
                }
            }

            return true;
        }
    }
}
