/*
 * Drives one mouse over HID feature reports. It reads and writes per-slot 542-byte profile images,
 * slot names, macros, the selected slot, the firmware version and the type id, and it listens to
 * input reports for slot changes, calibration progress and DPI level. Images are cached per device
 * slot: GetProfileData fills the cache, callers patch the returned copy, SetProfileData writes it
 * back and refreshes the cache, and ReloadData asks the device to apply it. SendProfileToDevice
 * sets the name, uploads the macros, then patches sensor, button, feature and LED fields into the
 * image. Editor slot numbers are shifted by one against device numbers, and the cache and
 * m_selectedProfileSlot use device numbers.
 */
namespace RATX3
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;

	using Saitek.Devices;
	using Saitek.Devices.Sensors;
	using Saitek.Devices.Sensors.PMW3389;
	using Saitek.Devices.Settings;
	using Saitek.ProfileControl;
	using Saitek.ProfileControl.StoredProfiles;

	using RATX3.Pages.Programming.PMW3389;

	using Saitek.ProfileEditorControl;
	using Saitek.RATPro;

    using Saitek.Branding.Mainstream;
    using Pr0fileEditorForms;

    using Action = Saitek.ProfileControl.StoredProfiles.Action;

    /// <summary>
    /// Every profile upload and the lift-height and rotation writers read the single live
    /// m_sensorSettings object, so editing those settings changes the device only when one of those
    /// methods runs.
    /// </summary>
    public class RatX3Interface : RatProInterface, IDisposable
    {
        /// <summary>
        /// Values 0 to 9 index both storedProfile.ProgrammableSections and ControlAssignments, so
        /// renumbering them breaks both lookups. Undefined marks unused record positions in
        /// m_buttonIdMap, and UnSelected marks a feature that has no default button.
        /// </summary>
        public enum ButtonId : byte
        {
            RightMouseButton = 0,
            ScrollWheelClick = 1,
            Back = 2,
            Forwards = 3,
            PrecisionAimButton = 4,
            DPICycleButton = 5,
            ScrollWheelLeft = 6,
            ScrollWheelRight = 7,
            ScrollWheelBack = 8,
            ScrollWheelForwards = 9,
            Undefined = 10,
            UnSelected = 255,
        }

        public const int PROGRAMMABLE_SECTION_COUNT = 10;
        public const int NUMBER_OF_PROFILE_SLOTS = 10;
        /// <summary>
        /// IsDeviceValid accepts only this interface and collection column, so other HID
        /// collections of the same device never become the profile channel or the input listener.
        /// </summary>
        public const byte PROFILE_DEVICE_INTERFACE_NUMBER = 1;
        public const byte PROFILE_DEVICE_INTERFACE_COLUMN = 3;

        public static readonly Guid RATX3_BALIAS = new Guid("47B91614-3E02-4317-A3D0-09A84D561C3A");
        public static readonly Guid RATX3_ALIAS = new Guid("7082C3AD-E63A-4498-9FC2-9D92953F67AC");
        private const string DEVICE_NAME = "RATPROX3";
        private const string XML_ROOT_TAG = "RATPROX3";

        /// <summary>
        /// These codes go in byte 0 of a 5-byte button record. GetProgrammedButtonFunctionCode
        /// picks keyboard or macro, and returns FUNCTIONCODE_INVALID when a button has no usable
        /// command.
        /// </summary>
        private const byte FUNCTIONCODE_MOUSE = 0x01;
        private const byte FUNCTIONCODE_KEYBOARD = 0x02;
        private const byte FUNCTIONCODE_MACRO = 0x06;

        private const byte FUNCTIONCODE_INVALID = 0xff;

        /// <summary>
        /// Button records start at image offset 80 and are 5 bytes each, so position i of
        /// m_buttonIdMap lives at 80 + 5i; position 7, for example, is at 115.
        /// </summary>
        private const int INDEX_BUTTON = 80;
        private const int BUTTON_LENGTH = 5;

        /// <summary>
        /// This is the inclusive upper bound for plain key usages. Keys outside the range from
        /// Keyboard.A to this value, other than modifiers, are dropped from keyboard records and
        /// from macros.
        /// </summary>
        private const ushort USAGE_KEY_LAST = 0x6e;
        /// <summary>
        /// Control ids in the constructor put the usage page in the high 16 bits and the usage in
        /// the low 16, so these two constants combine into 0x00010038 there.
        /// </summary>
        private const ushort USAGE_PAGE_GENERIC_DESKTOP = 0x01;
        private const ushort USAGE_GENERIC_DESKTOP_WHEEL = 0x38;

        /// <summary>
        /// Instance creates this lazily with no locking. The constructor is public, so other
        /// instances can exist, each with its own cache.
        /// </summary>
        private static RatX3Interface instance;

        /// <summary>
        /// These are raised from Event_HidDataReceived when an input report carries calibration
        /// progress. StartCalibrate itself only sends the request and returns.
        /// </summary>
        public event EventHandler CalibrateStarted;
        public event EventHandler CalibrateSucceeded;
        public event EventHandler CalibrateFailed;

        /// <summary>
        /// The TypeId setter raises this on every assignment, even one that repeats the current
        /// value, and passes null event args.
        /// </summary>
        public event EventHandler TypeIdChanged;

        /// <summary>
        /// This is the live settings object that every UpdateProfileDataFor* method reads.
        /// BuildSettingResetPackets builds a separate one so resets never touch it.
        /// </summary>
        private RATX3.Pages.Programming.PMW3389.SensorSettings m_sensorSettings = new RATX3.Pages.Programming.PMW3389.SensorSettings();

        /// <summary>
        /// Input-report listener. It is replaced on each valid device arrival and disposed in
        /// Dispose.
        /// </summary>
        private RawInputDevice m_rawInputDevice;

        /// <summary>
        /// Position i maps to the button record at 80 + 5i, and SendCommandsToDevice uses it in the
        /// macro number. Twelve positions cover offsets 80 to 139. Loops skip positions 0 and 5
        /// (Undefined) but still step past their records, so those bytes keep what the device sent.
        /// The order is not the enum order: ScrollWheelForwards sits at 10 and ScrollWheelBack at
        /// 11.
        /// </summary>
        private ButtonId[] m_buttonIdMap =
        {
            ButtonId.Undefined,
            ButtonId.RightMouseButton,
            ButtonId.ScrollWheelClick,
            ButtonId.Back,
            ButtonId.Forwards,
            ButtonId.Undefined,
            ButtonId.PrecisionAimButton,

            ButtonId.DPICycleButton,
            ButtonId.ScrollWheelLeft,
            ButtonId.ScrollWheelRight,
            ButtonId.ScrollWheelForwards,
            ButtonId.ScrollWheelBack,
        };

        /// <summary>
        /// This cache is indexed by the slot number sent to ReadProfileData, which is the device
        /// numbering. A null entry means not yet read. GetProfileData fills an entry,
        /// SetProfileData refreshes it in place, and ResetToFactoryDefaults drops it.
        /// </summary>
        private List<byte>[] m_profileData = new List<byte>[NUMBER_OF_PROFILE_SLOTS];

        /// <summary>
        /// Holds the device-numbered slot last reported by GetSelectedProfile or set by
        /// SetSelectedProfile. It stays 0 until one of them succeeds. GetCurrentProfileData and the
        /// DPI-level handler index by it.
        /// </summary>
        private byte m_selectedProfileSlot;

        /// <summary>
        /// One entry per device slot. 0xff means no level has been reported yet. Input reports set
        /// the entry for m_selectedProfileSlot, and a factory reset restores 0xff.
        /// </summary>
        private byte[] m_selectedDpiLevel = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };

        private byte m_typeId;


        public RatX3Interface()
            :
            base(PROGRAMMABLE_SECTION_COUNT, NUMBER_OF_PROFILE_SLOTS, RatX3Interface.RATX3_ALIAS, RatX3Interface.RATX3_BALIAS)
        {
            // GetInstalledSensor also always reports this same sensor, so settings pages see only
            // one sensor type.
            this.Sensor = SupportedSensors.PMW3389;
            this.AddSupportedSensor(this.Sensor);

            // The keys are ButtonId values, and UpdateProgrammingPage looks entries up with
            // (int)buttonId. Keys 8 and 9 share the wheel control 0x00010038 and differ only by
            // direction: 8 is Right and 9 is Left.
            this.ControlAssignments = new Dictionary<int, ControlAssignment>()
            {
                { 0, new ControlAssignment(0x00090002, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 1, new ControlAssignment(0x00090003, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 2, new ControlAssignment(0x00090004, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 3, new ControlAssignment(0x00090005, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 4, new ControlAssignment(0x00090006, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 5, new ControlAssignment(0x00090007, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 9, new ControlAssignment(0x00010038, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Directional, SaiNode.Schema.SD.Directional.AxisDirection.Left) },
                { 8, new ControlAssignment(0x00010038, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Directional, SaiNode.Schema.SD.Directional.AxisDirection.Right) },
                { 6, new ControlAssignment(0x00090009, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
                { 7, new ControlAssignment(0x0009000a, 1, SaiNode.Schema.SD.PersistRole.EnumRoleType.Switch) },
            };
        }

        public static RatX3Interface Instance
        {
            get
            {
                // The first access creates the instance. Later calls return the same object,
                // including after Dispose.
                if (instance == null)
                {
                    instance = new RatX3Interface();
                }

                return instance;
            }
        }

        /// <summary>
        /// A value of 2 or 3 makes SendProfileDataToDevice apply programmed commands first and
        /// feature mappings second, then strip clashing commands from the editor. Any other value
        /// reverses that order and leaves the editor alone.
        /// </summary>
        public int ButtonFor { get; set; }

        public byte TypeId
        {
            get { return this.m_typeId; }
            set
            {
                this.m_typeId = value;
                if (this.TypeIdChanged != null)
                {
                    this.TypeIdChanged(this, null);
                }
            }
        }

        public override byte SelectedProfile
        {
            // Each read queries the device and, as a side effect, updates m_selectedProfileSlot.
            // It returns 0xff when the query fails, because GetSelectedProfile presets that value.
            get
            {
                byte profileSlot = 0;
                this.GetSelectedProfile(out profileSlot);
                return profileSlot;
            }
        }

        public override string XmlRootTag
        {
            get { return RatX3Interface.XML_ROOT_TAG; }
        }

        /// <summary>
        /// The sensor argument is ignored, because only one settings object exists.
        /// </summary>
        public override ISensorSettings GetSensorSettings(SupportedSensors sensor)
        {
            return this.GetSensorSettings();
        }

        public ISensorSettings GetSensorSettings()
        {
            return this.m_sensorSettings;
        }

        public Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance GetCurrentLiftHeight()
        {
            // 0xff is returned when no image can be had for the current slot. Fetching the image
            // may itself read from the device on a cache miss.
            Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance liftHeight = (Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance)0xff;
            byte[] profileData = this.GetCurrentProfileData();
            if (profileData != null)
            {
                // Offset 3 is the same byte that UpdateProfileDataForLiftOffHeight writes during
                // SetLiftHeight.
                liftHeight = Saitek.Devices.Sensors.PMW3389.LiftHeight.Deserialize(profileData, 3);
            }

            return liftHeight;
        }

        public void SetLiftHeight()
        {
            // The current lift height is written into every slot, and each slot is written and
            // reloaded on its own. Slots whose image cannot be read are skipped silently, and each
            // failing slot shows its own message, so up to 10 boxes can appear.
            for (byte profileSlot = 0; profileSlot < RatX3Interface.NUMBER_OF_PROFILE_SLOTS; profileSlot++)
            {
                byte[] profileData = this.GetProfileData(profileSlot);
                if (profileData != null)
                {
                    // The byte changes only when the setting is 0 to 3. Otherwise the image is
                    // written back unchanged.
                    this.UpdateProfileDataForLiftOffHeight(profileData, 3);
                    if (this.SetProfileData(profileSlot, profileData))
                    {
                        if (!this.ReloadData())
                        {
                            MessageBox.Show("SetLiftHeight", Localize.ProfileNotReloaded);
                        }
                    }
                    else
                    {
                        MessageBox.Show("SetLiftHeight", Localize.ProfileNotApplied);
                    }
                }
            }
        }

        public int GetCurrentRotax()
        {
            int rotax = 0;
            byte[] profileData = this.GetCurrentProfileData();
            if (profileData != null)
            {
                // Byte 7 is signed. 0xFB reads as -5, which mirrors UpdateProfileDataForRotax
                // storing -5 as 0xFB.
                rotax = (sbyte)profileData[7];
            }

            return rotax;
        }

        public void SetRotax()
        {
            // Same per-slot write-and-reload loop as SetLiftHeight, applied to the rotation byte
            // at offset 7.
            for (byte profileSlot = 0; profileSlot < RatX3Interface.NUMBER_OF_PROFILE_SLOTS; profileSlot++)
            {
                byte[] profileData = this.GetProfileData(profileSlot);
                if (profileData != null)
                {
                    this.UpdateProfileDataForRotax(profileData, 7);
                    if (this.SetProfileData(profileSlot, profileData))
                    {
                        if (!this.ReloadData())
                        {
                            MessageBox.Show("SetRotax", Localize.ProfileNotReloaded);
                        }
                    }
                    else
                    {
                        MessageBox.Show("SetRotax", Localize.ProfileNotApplied);
                    }
                }
            }
        }

        public override string GetProfileName(byte profileSlot)
        {
            string name = string.Empty;

            try
            {
                // Editor slot to device slot: 1 becomes 0, and 0 becomes 9. The catch message
                // below therefore shows the device number.
                profileSlot = RatX3Interface.ConvertProfileSlotToDevice(profileSlot);
                if (this.ProfileDevice != null)
                {
                    byte[] setProfileNameRequest =
                    {
                        0x0c, 0xc4, 0x0c, profileSlot, 0x02
                    };
                    if (this.ProfileDevice.SetFeature(setProfileNameRequest, 200) == 0)
                    {
                        // Up to 100 polls with 200 ms pauses, about 20 seconds at worst, before
                        // giving up with an empty name.
                        for (int index = 0; index < 100; index++)
                        {
                            byte[] profileName = this.ProfileDevice.GetFeature(0x06);
                            // A reply is taken only if it echoes report id 0x06, the 0xb0 marker
                            // and this slot. Anything else is treated as unrelated, and polling
                            // goes on.
                            if (profileName[0] == 0x06 && profileName[1] == 0xb0 && profileName[2] == profileSlot)
                            {
                                // Byte 3 is the checksum of the 47-byte name block at bytes 4 to
                                // 50. This is the layout SetProfileName sends: byte 4 holds the
                                // length in chars × 2, and the string starts at byte 5.
                                if ((profileName[3] == RatX3Interface.GetCheckSum(profileName, 4, 47)))
                                {
                                    // These two checksum values are treated as an unnamed slot.
                                    // The empty result makes GetProfileId return Guid.Empty.
                                    if (profileName[3] == 0x2f || profileName[3] == 0)
                                    {
                                        break;
                                    }
                                    name = ProfileStrings.GetString(profileName, 5);
                                    break;
                                }
                            }

                            Thread.Sleep(200);
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, string.Format(Localize.ProfileNameNotRetrieveException, profileSlot));
            }

            return name;
        }

        public override ushort GetFirmwareVersion()
        {
            ushort firmwareVersion = 0;
            try
            {
                if (this.ProfileDevice != null)
                {
                    byte[] getFirmwareVersionRequest =
                    {
                        0x0c, 0xc4, 0x08
                    };
                    // The request is sent with a 50 ms argument, then the reply is polled up to 20
                    // times at 50 ms intervals.
                    if (this.ProfileDevice.SetFeature(getFirmwareVersionRequest, 50) == 0)
                    {
                        for (int index = 0; index < 20; index++)
                        {
                            byte[] firmware = this.ProfileDevice.GetFeature(0x0c);
                            // The reply must begin b0 55 aa. Only the single byte 3 becomes the
                            // version, so the result never exceeds 255, and it stays 0 on any
                            // failure.
                            if (firmware[0] == 0xb0 && firmware[1] == 0x55 && firmware[2] == 0xaa)
                            {
                                firmwareVersion = firmware[3];
                                break;
                            }

                            Thread.Sleep(50);
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.FirmwareVersionNotRetrieveException);
            }

            return firmwareVersion;
        }

        public override bool GetSelectedProfile(out byte profileSlot)
        {
            bool success = false;
            profileSlot = 0xff;

            try
            {
                if (this.ProfileDevice != null)
                {
                    byte[] reportData =
                    {
                        0x0c, 0xc4, 0x16
                    };
                    if (this.ProfileDevice.SetFeature(reportData, 50) == 0)
                    {
                        // The loop ends on the first matching reply. It sleeps only after a
                        // mismatch.
                        for (int index = 0; index < 20 && !success; index++)
                        {
                            byte[] selectedProfile = this.ProfileDevice.GetFeature(0x0c);
                            if (selectedProfile[0] == 0xb0 && selectedProfile[1] == 0xc6)
                            {
                                // The caller gets editor numbering (device 0 becomes 1, device 9
                                // becomes 0). The field keeps the raw device number, because the
                                // cache and the DPI array are device-indexed.
                                profileSlot = RatX3Interface.ConvertProfileSlotFromDevice(selectedProfile[2]);
                                this.m_selectedProfileSlot = selectedProfile[2];
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.SelectedProfileNotRetrieveException);
            }

            return success;
        }

        public override bool SetSelectedProfile(byte profileSlot)
        {
            bool success = false;
            try
            {
                profileSlot = RatX3Interface.ConvertProfileSlotToDevice(profileSlot);
                if (this.ProfileDevice != null)
                {
                    byte[] setSelectedProfileRequest =
                    {
                        0x0c, 0xc4, 0x07, profileSlot
                    };

                    // No acknowledgement is polled. Success only means SetFeature returned 0, and
                    // the stored slot is the device number.
                    if (this.ProfileDevice.SetFeature(setSelectedProfileRequest) == 0)
                    {
                        this.m_selectedProfileSlot = profileSlot;
                        success = true;
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.SelectedProfileNotSetException);
            }

            return success;
        }

        public bool SetProfileName(byte profileSlot, string profileName)
        {
            bool success = false;
            try
            {
                profileSlot = RatX3Interface.ConvertProfileSlotToDevice(profileSlot);
                if (this.ProfileDevice != null)
                {
                    // Byte 0 of the block holds the name length times 2 ("Aim" gives 6), and the
                    // string starts at byte 1. Unused bytes stay 0, so the checksum covers a fixed
                    // 47 bytes.
                    byte[] stringBlock = new byte[47];
                    stringBlock[0] = (byte)(profileName.Length * 2);
                    ProfileStrings.SetString(stringBlock, 1, profileName);
                                        
                    // The report is 0x06, 0x00, device slot, block checksum, then the 47-byte
                    // block: 51 bytes in all.
                    List<byte> setProfileNameRequest = new List<byte>();
                    setProfileNameRequest.Add(0x06);
                    setProfileNameRequest.Add(0x00);
                    setProfileNameRequest.Add(profileSlot);
                    setProfileNameRequest.Add(RatX3Interface.GetCheckSum(stringBlock, 0, 47));
                    setProfileNameRequest.AddRange(stringBlock);

                    if (this.ProfileDevice.SetFeature(setProfileNameRequest.ToArray(), 300) == 0)
                    {
                        for (int index = 0; index < 5 && !success; index++)
                        {
                            byte[] setProfileNameResponse = this.ProfileDevice.GetFeature(0x0c);
                            // The acknowledgement echoes 0xb0, report id 0x06 and the slot, with
                            // bytes 3 and 4 equal. The reply is polled up to 5 times at 300 ms.
                            if (setProfileNameResponse[0] == 0xb0 && setProfileNameResponse[1] == 0x06 && setProfileNameResponse[2] == profileSlot && setProfileNameResponse[3] == setProfileNameResponse[4])
                            {
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.ProfileNameNotSetException);
            }
            return success;
        }

        public byte[] GetProfileData(byte profileSlot)
        {
            byte[] profileData = null;
            // ToArray hands out a copy, so a caller's edits do not reach the cache until
            // SetProfileData succeeds. The slot is used as given, so callers must pass device
            // numbers.
            if (this.m_profileData[profileSlot] != null)
            {
                profileData = this.m_profileData[profileSlot].ToArray();
            }
            else if (this.ReadProfileData(profileSlot, out profileData))
            {
                this.m_profileData[profileSlot] = new List<byte>();
                this.m_profileData[profileSlot].AddRange(profileData);
            }
            return profileData;
        }

        /// <summary>
        /// While false, PrintBuffers returns at once, so SetProfileData logs nothing.
        /// </summary>
        private bool debugCheckAndPrint = false;

        public void PrintBuffer(string header, byte[] buffer)
        {
            // XOR of all bytes, labelled CRC. It is not the additive GetCheckSum value used on the
            // wire: {0x01, 0x03} gives 0x02 here but 0xFC there.
            byte localCRC = 0;
            foreach (byte b in buffer)
            {
                localCRC = System.Convert.ToByte(localCRC ^ b);
            }
            string hexOutput = String.Join(",", buffer.Select(b => String.Format("0x{0:X2}", b)).ToArray());
            System.Diagnostics.Trace.WriteLine(String.Format("{0}:{1} CRC:{2}", header, hexOutput, localCRC));
        }

        public void PrintBuffers(byte[] buffer)
        {
            if (!debugCheckAndPrint) return;

            int n = buffer.Count();
            int i = 0;
            System.Diagnostics.Trace.WriteLine("\r\nPrintBuffers\r\n----------------------------------------------------------\r\n");
            while (n > 0)
            {
                // Logs lines of up to 16 bytes. A 542-byte image gives 33 full lines and one of
                // 14, labelled by hex offset from 00 to 210.
                int k = Math.Min(16, n);
                PrintBuffer(String.Format("\t{0:X2} ", i), buffer.Skip(i).Take(k).ToArray());
                i += k;
                n -= k;
            }
        }
        public bool SetProfileData(byte profileSlot, byte[] profileData)
        {
            bool success = false;
            PrintBuffers(profileData);
            if (this.WriteProfileData(profileSlot, profileData))
            {
                // The slot's cache entry must already exist, because it is cleared in place;
                // GetProfileData for that slot must run first. The cache changes only after the
                // device acknowledges the write, so a failed write leaves the old image cached.
                this.m_profileData[profileSlot].Clear();
                this.m_profileData[profileSlot].AddRange(profileData);
                success = true;
            }

            return success;
        }

        public byte[] GetCurrentProfileData()
        {
            // Uses device slot 0 until the selected slot has been queried or set.
            return this.GetProfileData(this.m_selectedProfileSlot);
        }

        public bool ReloadData()
        {
            bool success = false;

            try
            {
                byte[] reloadDataRequest =
                {
                    0x0c, 0xc4, 0x00
                };

                // A single request with no reply polled. It follows every successful image write
                // and every acknowledged clear.
                if (this.ProfileDevice != null && this.ProfileDevice.SetFeature(reloadDataRequest) == 0)
                {
                    success = true;
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.DataNotReloadException);
            }

            return success;
        }

        public bool SetMacroData(byte macroNumber, byte[] macroData)
        {
            bool success = false;
            try
            {
                if (this.ProfileDevice != null)
                {
                    // The report is 0x04, 0x00, macro number, checksum of the macro bytes, then
                    // the bytes. An empty macro gives checksum 0, and the acknowledgement echoes
                    // 0x04 the same way as profile writes.
                    List<byte> setMacroDataRequest = new List<byte>();
                    setMacroDataRequest.Add(0x04);
                    setMacroDataRequest.Add(0x00);
                    setMacroDataRequest.Add(macroNumber);
                    setMacroDataRequest.Add(RatX3Interface.GetCheckSum(macroData, 0, macroData.Length));
                    setMacroDataRequest.AddRange(macroData);

                    if (this.ProfileDevice.SetFeature(setMacroDataRequest.ToArray(), 300) == 0)
                    {
                        for (int index = 0; index < 5 && !success; index++)
                        {
                            byte[] setMacroDataResponse = this.ProfileDevice.GetFeature(0x0c);
                            if (setMacroDataResponse[0] == 0xb0 && setMacroDataResponse[1] == 0x04 && setMacroDataResponse[2] == macroNumber && setMacroDataResponse[3] == setMacroDataResponse[4])
                            {
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, string.Format(Localize.MacroDataNotSetException, macroNumber));
            }

            return success;
        }

        public bool StartCalibrate()
        {
            bool success = false;
            try
            {
                // The result of calibration is not read here. It arrives later in input reports,
                // which Event_HidDataReceived turns into the Calibrate events.
                byte[] startCalibrateRequest =
                {
                    0x0c, 0xc4, 0x06, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00
                };

                if (this.ProfileDevice != null && this.ProfileDevice.SetFeature(startCalibrateRequest) == 0)
                {
                    success = true;
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.CalibrationNotStartException);
            }

            return success;
        }

        protected override void ClearProfile(ProfileDevice device, byte profileSlot, SupportedSensors sensor)
        {
            try
            {
                // The slot is converted to device numbering, so the reply check below compares
                // against the device number.
                profileSlot = RatX3Interface.ConvertProfileSlotToDevice(profileSlot);
                byte[] clearProfileRequest =
                {
                    0x0c, 0xc4, 0x17, profileSlot
                };
                if (device.SetFeature(clearProfileRequest, 100) == 0)
                {
                    for (int index = 0; index < 10; index++)
                    {
                        byte[] clearProfileResponse = device.GetFeature(0x0c);
                        // The reply must start 0xb0 followed by the device slot, and only then is
                        // a reload sent. After 10 polls at 100 ms the method returns quietly, with
                        // nothing reloaded.
                        if (clearProfileResponse[0] == 0xb0 && clearProfileResponse[1] == profileSlot)
                        {
                            this.ReloadData();
                            break;
                        }

                        Thread.Sleep(100);
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.ProfileClearingException);
            }
        }

        /// <summary>
        /// Returns the two's complement of the byte sum, so the data bytes plus the checksum add to
        /// 0 modulo 256. For example, 0x10 and 0x20 sum to 0x30, giving 255 − 48 + 1 = 0xD0, and
        /// 0x30 + 0xD0 = 0x100.
        /// </summary>
        private static byte GetCheckSum(byte[] report, int index, int length)
        {
            byte checkSum = 0;
            for (int position = index; position < index + length; position++)
            {
                // The byte addition wraps modulo 256 in the default unchecked context.
                checkSum += report[position];
            }

            // A zero sum keeps 0, because 256 would not fit in a byte.
            if (checkSum != 0)
            {
                checkSum = Convert.ToByte(255 - checkSum + 1);
            }

            return checkSum;
        }

        private bool ReadProfileData(byte profileSlot, out byte[] profileData)
        {
            bool success = false;
            profileData = null;
            try
            {
                if (this.ProfileDevice != null)
                {
                    // The slot goes out unconverted, so callers such as GetProfileData must
                    // already hold device numbering.
                    byte[] readProfileDataRequest =
                    {
                        0x0c, 0xc4, 0x0c, profileSlot
                    };
                    if (this.ProfileDevice.SetFeature(readProfileDataRequest, 100) == 0)
                    {
                        for (int index = 0; index < 10 && !success; index++)
                        {
                            byte[] readProfileDataResponse = this.ProfileDevice.GetFeature(0x05);
                            // The reply must echo report 0x05, 0xb0 and the slot. Byte 3 must
                            // equal the checksum of the 545 bytes at 4 to 548 and must not be 0,
                            // so a zero checksum is refused even when it matches.
                            if (readProfileDataResponse[0] == 0x05 && readProfileDataResponse[1] == 0xb0 && readProfileDataResponse[2] == profileSlot && readProfileDataResponse[3] == RatX3Interface.GetCheckSum(readProfileDataResponse, 4, 545) && readProfileDataResponse[3] != 0)
                            {
                                // Only the first 542 of the checked bytes become the image that
                                // all offsets in this class refer to.
                                profileData = new byte[542];
                                Array.Copy(readProfileDataResponse, 4, profileData, 0, 542);
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(100);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.ProfileDataReadingException);
            }

            return success;
        }

        private bool WriteProfileData(byte profileSlot, byte[] profileData)
        {
            bool success = false;
            try
            {
                if (this.ProfileDevice != null)
                {
                    // The report is 0x05, 0x00, slot, checksum of the whole image, then the image:
                    // 546 bytes for a 542-byte image.
                    List<byte> writeProfileDataRequest = new List<byte>();
                    writeProfileDataRequest.Add(0x05);
                    writeProfileDataRequest.Add(0x00);
                    writeProfileDataRequest.Add(profileSlot);
                    writeProfileDataRequest.Add(RatX3Interface.GetCheckSum(profileData, 0, profileData.Length));
                    writeProfileDataRequest.AddRange(profileData);

                    if (this.ProfileDevice.SetFeature(writeProfileDataRequest.ToArray(), 300) == 0)
                    {
                        for (int index = 0; index < 5 && !success; index++)
                        {
                            byte[] writeProfileDataResponse = this.ProfileDevice.GetFeature(0x0c);
                            // Same acknowledgement rule as SetProfileName, with report id 0x05
                            // echoed in byte 1.
                            if (writeProfileDataResponse[0] == 0xb0 && writeProfileDataResponse[1] == 0x05 && writeProfileDataResponse[2] == profileSlot && writeProfileDataResponse[3] == writeProfileDataResponse[4])
                            {
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(300);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, string.Format(Localize.ProfileDataSlotWritingException, profileSlot));
            }

            return success;
        }

        public override bool GetTypeId(out byte typeId)
        {
            bool success = false;
            typeId = 0xff;

            try
            {
                if (this.ProfileDevice != null)
                {
                    byte[] getTypeIdRequest =
                    {
                        0x0c, 0xdf, 0xff, 0x0f
                    };
                    if (this.ProfileDevice.SetFeature(getTypeIdRequest, 50) == 0)
                    {
                        for (int index = 0; index < 20 && !success; index++)
                        {
                            byte[] getTypeIdResponse = this.ProfileDevice.GetFeature(0x0c);
                            // The reply must echo b0 c0 ff 0f, and the type id is byte 4. On
                            // failure the out value stays 0xff.
                            if (getTypeIdResponse[0] == 0xb0 && getTypeIdResponse[1] == 0xc0 && getTypeIdResponse[2] == 0xff && getTypeIdResponse[3] == 0x0f)
                            {
                                typeId = getTypeIdResponse[4];
                                success = true;
                            }
                            else
                            {
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
            }
            catch
            {
                    MessageBox.Show(string.Empty, Localize.SelectedProfileNotRetrieveException);
            }

            return success;
        }

        public override bool IsDeviceValid(Device value)
        {
            // Matching VID and PID is not enough. The interface number and collection column must
            // also match the profile-channel constants.
            if (value.Vid == 0x12cf && value.Pid == 0x0cf2 && value.Interface == RatX3Interface.PROFILE_DEVICE_INTERFACE_NUMBER && value.InterfaceColumn == RatX3Interface.PROFILE_DEVICE_INTERFACE_COLUMN)
            {
                return true;
            }

            return false;
        }

        public override void SendProfileToDevice(ProfileDoc profile, ProfileDevice profileDevice, byte profileSlot)
        {
            // Order: settings are saved first, then the stored profile is built, then the name is
            // set. If setting the name fails, no macros or image are sent for that slot.
            this.m_sensorSettings.SaveProfileSettings();
            Profile storedProfile = this.GetStoredProfile(profile, this.m_sensorSettings, profileSlot);
            if (this.SetProfileName(profileSlot, profile.CurrentProfile.Name))
            {
                // Macros are uploaded before the image is patched and written. Both steps take the
                // editor slot, and each converts it to device numbering itself.
                this.SendCommandsToDevice(profileSlot, storedProfile);
                this.SendProfileDataToDevice(profileSlot, storedProfile);
            }
            else
            {
                MessageBox.Show("SendProfileToDevice", Localize.ProfileNameNotSet);
            }

        }

        public override void ResetToFactoryDefaults()
        {
            this.m_sensorSettings.ResetToDefaults();
            this.m_sensorSettings.SaveProfileSettings();
            this.FireFactoryReset();

            // Every slot is cleared on the device, its cached image is dropped so the next
            // GetProfileData rereads it, and its DPI level is forgotten.
            for (byte index = 0; index < this.ProfileSlotCount; index++)
            {
                this.ClearProfile(index);
                if (this.m_profileData[index] != null)
                {
                    this.m_profileData[index].Clear();
                    this.m_profileData[index] = null;
                }

                this.m_selectedDpiLevel[index] = 0xff;
            }


                // This message shows whatever the clears returned, since ClearProfile shows its
                // own failure messages.
                MessageBox.Show(string.Empty, Localize.FactoryDefaultReset);
        }

        public override Guid GetProfileId(byte profileSlot)
        {
            string name = this.GetProfileName(profileSlot);
            // An empty name, or one containing "error" in any case, gives Guid.Empty. Otherwise a
            // fresh random Guid is returned each call, so two calls for the same slot never match.
            if (name != string.Empty && !name.ToLower().Contains("error"))
            {
                return Guid.NewGuid();
            }
            return Guid.Empty;
        }

        public override void Dispose()
        {
            // The listener is disposed and nulled before base disposal, so a second Dispose skips
            // it.
            if (m_rawInputDevice != null)
            {
                m_rawInputDevice.Dispose();
                m_rawInputDevice = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Only the profile interface starts the input listener, in place of the one of an earlier
        /// arrival, and fills the cache for all 10 device slots. Failures are swallowed, and slots
        /// still uncached are read again on first use.
        /// </summary>
        protected override void Event_OnDeviceAdded(object sender, DeviceChangeEventArgs e)
        {
            base.Event_OnDeviceAdded(sender, e);

            if (this.IsDeviceValid(e.Device))
            {
                try
                {
                    if (this.m_rawInputDevice != null)
                    {
                        // The handler is removed before disposal, so a late report from the old
                        // listener cannot reach Event_HidDataReceived.
                        this.m_rawInputDevice.HidDataReceived -= this.Event_HidDataReceived;
                        this.m_rawInputDevice.Dispose();
                    }

                    this.m_rawInputDevice = new RawInputDevice(e.Device.LinkName);
                    this.m_rawInputDevice.HidDataReceived += this.Event_HidDataReceived;
                    this.m_rawInputDevice.StartListenInput();

                    // Slots 0 to 9 are passed straight through as device slot numbers. Slots
                    // already cached are not reread.
                    for (int profileSlot = 0; profileSlot < RatX3Interface.NUMBER_OF_PROFILE_SLOTS; profileSlot++)
                    {
                        this.GetProfileData((byte)profileSlot);
                    }

                    byte typeId;
                    // TypeId, and so TypeIdChanged, is set only when the query succeeds.
                    if (this.GetTypeId(out typeId))
                    {
                        this.TypeId = typeId;
                    }
                }
                catch
                {
                }
            }
        }

        protected void Event_HidDataReceived(object sender, HidDataEventArgs e)
        {
            // Three independent checks. Byte 0 is 0x03, byte 1 selects the handling, and byte 2
            // carries the value.
            if (e.Data[0] == 0x03 && e.Data[1] == 0xa2)
            {
                // The device slot is converted to editor numbering before selection: 0 becomes 1,
                // and 9 becomes 0.
                this.SelectProfile(RatX3Interface.ConvertProfileSlotFromDevice(e.Data[2]));
            }

            if (e.Data[0] == 0x03 && e.Data[1] == 0xab)
            {
                // Values other than 0, 1 and 2 are ignored.
                switch (e.Data[2])
                {
                    case 0: if (this.CalibrateStarted != null) this.CalibrateStarted(this, null); break;
                    case 1: if (this.CalibrateSucceeded != null) this.CalibrateSucceeded(this, null); break;
                    case 2: if (this.CalibrateFailed != null) this.CalibrateFailed(this, null); break;
                }
            }

            if (e.Data[0] == 0x03 && e.Data[1] == 0xa3)
            {
                // The level is filed under the last known selected slot, not under a slot named in
                // the report.
                this.m_selectedDpiLevel[this.m_selectedProfileSlot] = e.Data[2];
            }
        }

        protected override SupportedSensors GetInstalledSensor(ProfileDevice device)
        {
            return SupportedSensors.PMW3389;
        }

        protected override List<byte[]> BuildSettingResetPackets(SupportedSensors ignore)
        {
            // A fresh object is used, so building reset packets leaves the live m_sensorSettings
            // untouched. The sensor argument is ignored.
            RATX3.Pages.Programming.PMW3389.SensorSettings sensorSettings = new RATX3.Pages.Programming.PMW3389.SensorSettings();
            sensorSettings.ResetToDefaults();
            return sensorSettings.ToFeatureBlock();
        }

        private Profile GetStoredProfile(ProfileDoc profile, ISensorSettings sensorSettings, byte profileSlot)
        {
            Profile storedProfile = null;
            // Only the stored profile produced through the out parameter is kept. Whatever else
            // GetProfilePackets produces is not used here.
            this.GetProfilePackets(profile, sensorSettings, profileSlot, out storedProfile);
            return storedProfile;
        }

        private void UpdateProfileDataForPollRate(byte[] profileData, int index)
        {
            // The byte is cleared first so that exactly one rate code remains. For example, 500 Hz
            // gives 0x02. 2000 Hz assigns 0xc0 outright, and a rate not listed leaves 0.
            profileData[index] = 0;
            switch (this.m_sensorSettings.SensorData.PollRate.Value)
            {
                case PollRate.Hz.Hz125:
                    profileData[index] |= 0x08;
                    break;
                case PollRate.Hz.Hz250:
                    profileData[index] |= 0x04;
                    break;
                case PollRate.Hz.Hz500:
                    profileData[index] |= 0x02;
                    break;
                case PollRate.Hz.Hz1000:
                    profileData[index] |= 0x01;
                    break;
                case PollRate.Hz.Hz2000:
                    profileData[index] = 0xc0;
                    break;
                case PollRate.Hz.Hz3000:
                    profileData[index] |= 0x10;
                    break;
            }
        }

        private void SendProfileDataToDevice(byte profileSlot, Profile storedProfile)
        {
            // The slot becomes device numbering to match the cache and the write; for example,
            // editor slot 3 becomes device 2.
            profileSlot = RatX3Interface.ConvertProfileSlotToDevice(profileSlot);

            byte[] profileData = this.GetProfileData(profileSlot);
            if (profileData != null)
            {
                // Offset 0 holds the poll rate, 2 the angle snap, 18 onward the DPI stages, 80
                // onward the buttons and 160 onward the LEDs. Bytes not patched here, including
                // lift height at 3 and rotation at 7, keep what the device sent.
                this.UpdateProfileDataForPollRate(profileData, 0);
                this.UpdateProfileDataForAngleSnap(profileData, 2);
                this.UpdateProfileDataForDpi(profileData, 17);

                // Every defined button record returns to its default before reassignment, so
                // assignments removed in the editor do not linger.
                this.ResetProfileDataForButton(profileData, INDEX_BUTTON);

                // Both passes write the same records, and the later pass wins. If Back holds a
                // keyboard command and is also mapped to DPI cycling, the feature byte at 95
                // replaces the keyboard code here. UpdateProgrammingPage then removes the command
                // from that control.
                if (ButtonFor == 2 || ButtonFor == 3)
                {
                    List<ButtonId> assignedProgrammingButtonIds =
                       this.UpdateProfileDataForButton(profileData, INDEX_BUTTON, storedProfile);

                    List<ButtonId> assignedFeatureMappingButtonIds =
                        this.UpdateProfileDataForFeatureMapping(profileData, INDEX_BUTTON);

                    this.UpdateProgrammingPage(assignedProgrammingButtonIds, assignedFeatureMappingButtonIds);
                }
                else
                {
                    // Here the programmed pass runs last, so a keyboard record overwrites all 5
                    // bytes of a feature mapping. A macro record replaces only byte 0.
                    List<ButtonId> assignedFeatureMappingButtonIds =
                        this.UpdateProfileDataForFeatureMapping(profileData, INDEX_BUTTON);

                    List<ButtonId> assignedProgrammingButtonIds =
                       this.UpdateProfileDataForButton(profileData, INDEX_BUTTON, storedProfile);

                    this.UpdateProfileSettingPage(assignedProgrammingButtonIds, assignedFeatureMappingButtonIds);
                }

                // Offset 0xa0 (160) starts two 191-byte zone records that end at 541, the last
                // byte of the image.
                this.UpdateProfileDataForLed(profileData, 0xa0);

                if (this.SetProfileData(profileSlot, profileData))
                {
                    if (this.ReloadData())
                    {
                        MessageBox.Show(string.Empty, Localize.ProfileApplied);
                    }
                    else
                    {
                        MessageBox.Show("SendProfileToDevice", Localize.ProfileNotReloaded);
                    }
                }
                else
                {
                    MessageBox.Show("SendProfileToDevice", Localize.ProfileNotApplied);
                }
            }
            else
            {
                MessageBox.Show("SendProfileToDevice", Localize.ProfileDataNotGet);
            }
        }

        private void SendCommandsToDevice(byte profileSlot, Profile storedProfile)
        {
            // Each non-empty action block becomes one macro segment tagged with this byte.
            Dictionary<ActionBlock.Type, byte> eventTypeByteMap = new Dictionary<ActionBlock.Type, byte>()
            {
                { ActionBlock.Type.ButtonPress, 0x05 },
                { ActionBlock.Type.ButtonRelease, 0x07 },
                { ActionBlock.Type.WheelScroll, 0x01 },
            };

            // The map position decides the macro number below, so positions must stay in step with
            // the button records.
            for (int buttonIdMapIndex = 0; buttonIdMapIndex < this.m_buttonIdMap.Length; buttonIdMapIndex++)
            {
                ButtonId buttonId = this.m_buttonIdMap[buttonIdMapIndex];
                if (buttonId != ButtonId.Undefined)
                {
                    // Only buttons classed as macro upload data. Keyboard buttons live entirely in
                    // their image record.
                    byte functionCode = this.GetProgrammedButtonFunctionCode(buttonId, storedProfile);
                    if (functionCode == FUNCTIONCODE_MACRO)
                    {
                        ProgrammableSection section = storedProfile.ProgrammableSections[(byte)buttonId];
                        if (section.IsAssigned)
                        {
                            foreach (Command command in storedProfile.Commands)
                            {
                                if (object.Equals(command.Id, section.Assignment))
                                {
                                    // The name occupies a fixed 50-byte field repeated in every
                                    // segment. Unused bytes stay 0.
                                    byte[] cmdName = new byte[50];
                                    ProfileStrings.SetString(cmdName, 0, command.Name);

                                    List<byte> macroData = new List<byte>();
                                    foreach (ActionBlock.Type actionBlockType in eventTypeByteMap.Keys)
                                    {
                                        ActionBlock actionBlock = command.GetActionBlock(actionBlockType);
                                        if (actionBlock != null && actionBlock.Count != 0)
                                        {
                                            List<byte> macroEvents = new List<byte>();
                                            foreach (Action action in actionBlock.Children)
                                            {
                                                switch (action.EndPoint)
                                                {
                                                    case Action.EndPointType.Device:
                                                        // A delay becomes 0x01 followed by the timeout, low
                                                        // byte first: 300 gives 01 2C 01. A timeout of 65536
                                                        // or more makes Convert.ToByte throw, and nothing in
                                                        // this method catches it.
                                                        if (action.Timeout != 0)
                                                        {
                                                            macroEvents.Add(0x01);
                                                            macroEvents.Add(Convert.ToByte(action.Timeout & 0xff));
                                                            macroEvents.Add(Convert.ToByte(action.Timeout >> 8));
                                                        }
                                                        switch (action.Usage)
                                                        {
                                                            case (ushort)WindowsHidPageUsages.Keyboard.LeftControl:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.LeftShift:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.LeftAlt:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.LeftWindows:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.RightControl:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.RightShift:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.RightAlt:
                                                            case (ushort)WindowsHidPageUsages.Keyboard.RightWindows:
                                                                // Modifiers are coded by offset from LeftControl:
                                                                // press is 0x70 + offset and release is 0xf0 +
                                                                // offset. LeftShift (offset 1) gives 0x71 or 0xF1,
                                                                // and RightWindows (offset 7) gives 0x77 or 0xF7.
                                                                macroEvents.Add((action.Value == 1) ? (byte)(0x70 + (action.Usage - (ushort)WindowsHidPageUsages.Keyboard.LeftControl)) : (byte)(0xf0 + (action.Usage - (ushort)WindowsHidPageUsages.Keyboard.LeftControl)));
                                                                break;
                                                            default:
                                                                // A key usage u becomes u on press and u | 0x80 on
                                                                // release, so 0x10 gives 0x10 or 0x90. Usages
                                                                // outside the range are dropped without an event.
                                                                if (action.Usage >= (ushort)WindowsHidPageUsages.Keyboard.A && action.Usage <= USAGE_KEY_LAST)
                                                                {
                                                                    macroEvents.Add((action.Value == 1) ? (byte)action.Usage : (byte)(action.Usage | 0x80));
                                                                }
                                                                break;
                                                        }
                                                        break;
                                                    case Action.EndPointType.Client:
                                                        if (action.Timeout != 0)
                                                        {
                                                            macroEvents.Add(0x01);
                                                            macroEvents.Add(Convert.ToByte(action.Timeout & 0xff));
                                                            macroEvents.Add(Convert.ToByte(action.Timeout >> 8));
                                                        }

                                                        switch (action.Page)
                                                        {
                                                            case USAGE_PAGE_GENERIC_DESKTOP:
                                                                switch (action.Usage)
                                                                {
                                                                    case USAGE_GENERIC_DESKTOP_WHEEL:
                                                                        switch (action.Value)
                                                                        {
                                                                            // A wheel value of 1 gives 0xfe, and 255 (the byte
                                                                            // form of −1) gives 0x7e. Any other wheel value adds
                                                                            // no event.
                                                                            case 1: macroEvents.Add(0xfe); break;
                                                                            case 255: macroEvents.Add(0x7e); break;
                                                                        }
                                                                        break;
                                                                }
                                                                break;
                                                            case (ushort)WindowsHidPageUsages.Page.Button:
                                                                // Button usage n gives 0x77 + n on press and 0xf7 +
                                                                // n on release: button 1 gives 0x78 or 0xF8, and
                                                                // button 3 gives 0x7A or 0xFA.
                                                                macroEvents.Add((action.Value == 1) ? (byte)(0x78 + (action.Usage - 1)) : (byte)(0xf8 + (action.Usage - 1)));
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                        break;
                                                    case Action.EndPointType.Joystick:
                                                        // A joystick action becomes a fixed 8-byte event
                                                        // carrying the usage low byte first in bytes 1 and
                                                        // 2. Its value and timeout are not encoded.
                                                        macroEvents.Add(0x03);
                                                        macroEvents.Add((byte)(action.Usage & 0xff));
                                                        macroEvents.Add((byte)(action.Usage >> 8));
                                                        macroEvents.Add(0x00);
                                                        macroEvents.Add(0x03);
                                                        macroEvents.Add(0x00);
                                                        macroEvents.Add(0x00);
                                                        macroEvents.Add(0x00);
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }

                                            // With PlayBack set, the press block is tagged with
                                            // the release type byte, 0x07 instead of 0x05.
                                            if (command.PlayBack && actionBlockType == ActionBlock.Type.ButtonPress)
                                            {
                                                macroData.Add(eventTypeByteMap[ActionBlock.Type.ButtonRelease]);
                                            }
                                            else
                                            {
                                                macroData.Add(eventTypeByteMap[actionBlockType]);
                                            }

                                            // Segment header: type, 0x00, 0x03, the event byte
                                            // count low byte first, name length × 2, then the
                                            // 50-byte name; the events follow. The count is in
                                            // bytes, not actions: one modifier press with a 300 ms
                                            // delay counts 4.
                                            macroData.Add(0x00);
                                            macroData.Add(0x03);
                                            macroData.Add(Convert.ToByte(macroEvents.Count & 0xff));
                                            macroData.Add(Convert.ToByte(macroEvents.Count >> 8));
                                            macroData.Add(Convert.ToByte(command.Name.Length * 2));
                                            macroData.AddRange(cmdName);
                                            macroData.AddRange(macroEvents);
                                        }
                                    }

                                    // Macro number = map position + device slot × 12. Editor slot
                                    // 1 (device 0) with Back at position 3 gives 3. Editor slot 0
                                    // (device 9) gives 3 + 108 = 111, and the highest possible is
                                    // 11 + 108 = 119.
                                    this.SetMacroData(Convert.ToByte(buttonIdMapIndex + (RatX3Interface.ConvertProfileSlotToDevice(profileSlot) * this.m_buttonIdMap.Length)), macroData.ToArray());
                                }
                            }   
                        }
                    }
                }
            }
        }

        private void UpdateProfileDataForAngleSnap(byte[] profileData, int index)
        {
            // The whole byte is overwritten: 0x80 when angle snap is on, otherwise 0.
            profileData[index] = (byte)((this.m_sensorSettings.SensorData.AngleSnap.Value) ? (1 << 7) : 0x00);
        }

        private void UpdateProfileDataForLiftOffHeight(byte[] profileData, int index)
        {
            int liftHeight = (int)this.m_sensorSettings.SensorData.LiftHeight.Value;
            // Values outside 0 to 3 leave the byte as it was.
            if (liftHeight >= 0 && liftHeight <= 3)
            {
                profileData[index] = (byte)liftHeight;
            }
        }

        private void UpdateProfileDataForDpi(byte[] profileData, int index)
        {
            // The pre-increment skips byte 17, so stages start at 18. Each stage takes 4 bytes:
            // Y/50 then X/50, each low byte first. 1600 gives 20 00, 16000 gives 320 and so 40 01,
            // and 1625 truncates to 32. The number of stages written equals the number of
            // DpiValues.
            index++;
            foreach (DpiValue dpiValue in this.m_sensorSettings.SensorData.DpiValues.Values)
            {
                profileData[index++] = Convert.ToByte((dpiValue.YAxis / 50) & 0xff);
                profileData[index++] = Convert.ToByte((dpiValue.YAxis / 50) >> 8);
                profileData[index++] = Convert.ToByte((dpiValue.XAxis / 50) & 0xff);
                profileData[index++] = Convert.ToByte((dpiValue.XAxis / 50) >> 8);
            }
        }

        private List<ButtonId> UpdateProfileDataForButton(byte[] profileData, int index, Profile storedProfile)
        {
            List<ButtonId> assignedButtonIds = new List<ButtonId>();

            // Undefined positions still advance the index by one record, keeping index equal to 80
            // + 5 × position.
            foreach (ButtonId buttonId in this.m_buttonIdMap)
            {
                if (buttonId != ButtonId.Undefined)
                {
                    byte functionCode = this.GetProgrammedButtonFunctionCode(buttonId, storedProfile);
                    switch (functionCode)
                    {
                        // A keyboard assignment writes all 5 bytes of the record.
                        case FUNCTIONCODE_KEYBOARD:
                            this.UpdateProfileDataForButtonKeyboard(profileData, index, buttonId, storedProfile);
                            assignedButtonIds.Add(buttonId);
                            break;

                        case FUNCTIONCODE_MACRO:
                            // A macro assignment changes only byte 0, so bytes 1 to 4 keep the
                            // defaults from ResetProfileDataForButton.
                            profileData[index] = functionCode;
                            assignedButtonIds.Add(buttonId);
                            break;
                    }
                }

                index += BUTTON_LENGTH;
            }

            // Buttons classed as invalid are neither written nor listed, so their records keep
            // their defaults.
            return assignedButtonIds;
        }

        private void UpdateProfileDataForButtonKeyboard(byte[] profileData, int index, ButtonId buttonId, Profile storedProfile)
        {
            byte modifier = 0;
            byte[] key = new byte[3];

            ProgrammableSection section = storedProfile.ProgrammableSections[(byte)buttonId];
            if (section.IsAssigned)
            {
                foreach (Command command in storedProfile.Commands)
                {
                    if (object.Equals(command.Id, section.Assignment))
                    {
                        ActionBlock actionBlock = command.GetActionBlock(ActionBlock.Type.ButtonPress);
                        if (actionBlock != null && actionBlock.Count != 0 && actionBlock.Children.Count != 0)
                        {
                            // The first action per usage is kept, so a press and release of the
                            // same key count once.
                            List<Action> children = actionBlock.Children.GroupBy(a => a.Usage).Select(g => g.First()).ToList();
                            int keysPressedCount = 0;
                            foreach (Action action in children)
                            {
                                if (action.Usage >= (ushort)WindowsHidPageUsages.Keyboard.LeftControl && action.Usage <= (ushort)WindowsHidPageUsages.Keyboard.RightWindows)
                                {
                                    // The modifier bit is the offset from LeftControl: Ctrl plus
                                    // Shift gives 0x03, and RightAlt (offset 6) gives 0x40.
                                    modifier |= (byte)(1 << (action.Usage - (ushort)WindowsHidPageUsages.Keyboard.LeftControl));
                                }
                                else if (action.Usage >= (ushort)WindowsHidPageUsages.Keyboard.A && action.Usage <= USAGE_KEY_LAST)
                                {
                                    // Key slots fill in action order. The keyCountMax check in
                                    // GetProgrammedButtonFunctionCode keeps this to 3 or fewer
                                    // before the method is reached.
                                    key[keysPressedCount++] = (byte)action.Usage;
                                }
                            }
                        }
                    }
                }
            }

            // If no command matches, the record is still written as 0x02 with a zero modifier and
            // zero keys.
            profileData[index++] = FUNCTIONCODE_KEYBOARD;
            profileData[index++] = modifier;
            profileData[index++] = key[0];
            profileData[index++] = key[1];
            profileData[index++] = key[2];
        }

        private void UpdateProfileDataForLed(byte[] profileData, int index)
        {
            int zoneIndex = 0;
            // Only two entries, so a third colour zone would index past this array.
            int[] effectZoneMap = { 0, 1 };
            // In every named effect case the record is 191 bytes: zone 0 runs from 160 to 350, and
            // zone 1 from 351 to 541.
            foreach(Colour color in ((List<Colour>) this.m_sensorSettings.ColourZones)){
                int colourZoneIndex = effectZoneMap[zoneIndex];

                switch (this.m_sensorSettings.LedEffect.CurrentEffectType)
                {
                    case LedEffect.EffectType.Static:
                        // Code byte, brightness and RGB make 5 bytes, and 186 padding bytes
                        // complete the 191.
                        profileData[index++] = 0x01;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].B;
                        index += 186;
                        break;

                    case LedEffect.EffectType.Breathing:
                        profileData[index++] = 0x02;
                        index += 4;
                        // Speed is divided by 1000 and written low byte first, so 3000 gives 03
                        // 00. The layout totals 1 + 4 + 2 + 4 + 1 + 1 + 3 + 175 = 191.
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / 1000) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / 1000) >> 8);
                        index += 4;
                        profileData[index++] = 0x01;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex].B;
                        index += 175;
                        break;

                    case LedEffect.EffectType.Pulse:
                        profileData[index++] = 0x03;
                        index += 51;
                        // Speed is divided by 7, so 700 gives 100, written as 64 00. Brightness is
                        // then written ten times, each followed by 3 skipped bytes, for 1 + 51 + 2
                        // + 1 + 40 + 96 = 191.
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / 7) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / 7) >> 8);
                        index++;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        index += 3;
                        index += 96;
                        break;

                    case LedEffect.EffectType.Color:
                        profileData[index++] = 0x05;
                        index += 141;
                        // Speed is divided by the zone count and written twice: 1000 with 2 zones
                        // gives 500, so F4 01 F4 01. Colours 0 and 1 are always read, so this case
                        // needs at least two zones.
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) >> 8);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) >> 8);
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones).Count;
                        index += 4;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[0].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[0].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[0].B;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[1].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[1].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[1].B;                        
                        index += 32;
                        break;

                    case LedEffect.EffectType.Wave:
                        // Same code byte and layout as Color, but the colour pair rotates with the
                        // zone: zone 0 gets colours 0 and 1, and zone 1 gets 1 and 0, modulo the
                        // zone count.
                        profileData[index++] = 0x05;
                        index += 141;
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) >> 8);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) & 0xff);
                        profileData[index++] = (byte)((this.m_sensorSettings.LedEffect.Speed / ((List<Colour>)this.m_sensorSettings.ColourZones).Count) >> 8);
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones).Count;
                        index += 4;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[colourZoneIndex % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].B;
                        profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[(colourZoneIndex + 1) % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].R;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[(colourZoneIndex + 1) % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].G;
                        profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[(colourZoneIndex + 1) % ((List<Colour>)this.m_sensorSettings.ColourZones).Count].B;
                        index += 32;
                        break;

                    default:
                        // Any other effect writes a single 0 byte for the zone.
                        profileData[index++] = 0x00;
                        break;
                }

            zoneIndex += 1;
            }
        }

        private void UpdateProfileDataForRotax(byte[] profileData, int index)
        {
            // The low byte of the angle is stored in two's complement, so −5 becomes 0xFB, which
            // GetCurrentRotax reads back as −5.
            profileData[index] = (byte)this.m_sensorSettings.SensorData.Rotax.Angle;
        }

        private List<ButtonId> UpdateProfileDataForFeatureMapping(byte[] profileData, int index)
        {
            List<ButtonId> assignedButtonIds = new List<ButtonId>();
            // Feature selections index this list, which puts Forwards before Back and
            // ScrollWheelForwards before ScrollWheelBack. GetFeatureAssignment must return 0 to 9
            // or 0xff, or the lookup below throws.
            ButtonId[] featureButtonIdMap =
            {
                ButtonId.RightMouseButton,
                ButtonId.ScrollWheelClick,
                ButtonId.Back,
                ButtonId.Forwards,
                ButtonId.PrecisionAimButton,
                ButtonId.DPICycleButton,
                ButtonId.ScrollWheelLeft,
                ButtonId.ScrollWheelRight,
                ButtonId.ScrollWheelForwards,
                ButtonId.ScrollWheelBack,
            };

            // Four features are handled, each with the function byte written into its button's
            // record.
            Dictionary<FeatureMapping.Id, byte> featureFunctionIdByteMap = new Dictionary<FeatureMapping.Id, byte>()
            {
                { FeatureMapping.Id.DpiCycling, 0x0b },
                { FeatureMapping.Id.DpiStageIncrease, 0x0a },
                { FeatureMapping.Id.DpiStageDecrease, 0x09 },
                { FeatureMapping.Id.PrecisionAim, 0x10 },
            };

            foreach (FeatureMapping.Id featureId in featureFunctionIdByteMap.Keys)
            {
                // Each feature restarts the walk at the first record, offset 80.
                int featureButtonIndex = index;
                byte selectedDeviceButtonIndex = this.m_sensorSettings.FeatureMap.GetFeatureAssignment(featureId);
                if (selectedDeviceButtonIndex != 0xff)
                {
                    // Positions are walked in step with the records until the chosen button is
                    // found. For example, selection 5 is DPICycleButton, which sits at position 7,
                    // so offset 115 gets 0x0b. No other position can match.
                    foreach (ButtonId buttonId in this.m_buttonIdMap)
                    {
                        if (buttonId == featureButtonIdMap[selectedDeviceButtonIndex])
                        {
                            profileData[featureButtonIndex] = featureFunctionIdByteMap[featureId];
                            if (featureId == FeatureMapping.Id.PrecisionAim)
                            {
                                // The precision DPI goes into bytes 1 to 4 of the record as Y/50
                                // then X/50, each low byte first: 400 gives 08 00.
                                ushort yAxis = this.m_sensorSettings.PrecisionAim.Value.YAxis;
                                profileData[featureButtonIndex + 1] = Convert.ToByte((yAxis / 50) & 0xff);
                                profileData[featureButtonIndex + 2] = Convert.ToByte((yAxis / 50) >> 8);

                                ushort xAxis = this.m_sensorSettings.PrecisionAim.Value.XAxis;
                                profileData[featureButtonIndex + 3] = Convert.ToByte((xAxis / 50) & 0xff);
                                profileData[featureButtonIndex + 4] = Convert.ToByte((xAxis / 50) >> 8);
                            }

                            assignedButtonIds.Add(buttonId);
                        }

                        featureButtonIndex += BUTTON_LENGTH;
                    }
                }
                else
                {
                    // With no assignment, the feature's default button gets FUNCTIONCODE_INVALID
                    // in byte 0, replacing the default written by ResetProfileDataForButton. The
                    // two stage features have no default button, so nothing is written for them.
                    Dictionary<FeatureMapping.Id, ButtonId> featureDefaultButtonIdMap = new Dictionary<FeatureMapping.Id, ButtonId>()
                    {
                        { FeatureMapping.Id.DpiCycling, ButtonId.DPICycleButton },
                        { FeatureMapping.Id.DpiStageIncrease, ButtonId.UnSelected },
                        { FeatureMapping.Id.DpiStageDecrease, ButtonId.UnSelected },
                        { FeatureMapping.Id.PrecisionAim, ButtonId.PrecisionAimButton },
                    };
                    ButtonId featureButtonId = featureDefaultButtonIdMap[featureId];
                    if (featureButtonId != ButtonId.UnSelected)
                    {
                        int featureButtonAddr = getButtonAddr((int)featureButtonId);
                        profileData[featureButtonAddr] = FUNCTIONCODE_INVALID;
                    }

                }
            }

            return assignedButtonIds;
        }

        private int getButtonAddr(int buttonId)
        {
            // Converts a ButtonId value to its record offset, adding one more from 4 upward to
            // step over position 5. PrecisionAimButton (4) becomes 6, giving 110, and
            // DPICycleButton (5) becomes 7, giving 115; both match m_buttonIdMap.
            buttonId = buttonId + 1;
            if (buttonId >= 4)
            {
                buttonId += 1;
            }

            return RatX3Interface.INDEX_BUTTON + (buttonId * RatX3Interface.BUTTON_LENGTH);
        }

        private void ResetProfileDataForButton(byte[] profileData, int index)
        {
            Dictionary<ButtonId, byte[]> functionCodeByteMap = new Dictionary<ButtonId, byte[]>()
            {
                { ButtonId.RightMouseButton, new byte[] { 0x01, 0x02, 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelClick, new byte[] { 0x01, 0x04, 0x00, 0x00, 0x00 } },
                { ButtonId.Back, new byte[] { 0x01, 0x08, 0x00, 0x00, 0x00 } },
                { ButtonId.Forwards, new byte[] { 0x01, 0x10, 0x00, 0x00, 0x00 } },
                { ButtonId.PrecisionAimButton, new byte[] { 0x10, 0x04, 0x04, 0x00, 0x00 } },
                { ButtonId.DPICycleButton, new byte[] { 0x0b, 0x00, 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelLeft, new byte[] { 0x07, 0x00, 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelRight, new byte[] { 0x08, 0x00, 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelForwards, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00 } },
                { ButtonId.ScrollWheelBack, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00 } },
            };

            // Every defined position gets its fixed default record. Positions 0 and 5 keep the
            // bytes read from the device.
            foreach (ButtonId buttonId in this.m_buttonIdMap)
            {
                if (buttonId != ButtonId.Undefined)
                {
                    Array.Copy(functionCodeByteMap[buttonId], 0, profileData, index, BUTTON_LENGTH);
                }

                index += BUTTON_LENGTH;
            }
        }

        private static byte ConvertProfileSlotFromDevice(byte profileSlot)
        {
            // Device to editor numbering: 0 becomes 1, 8 becomes 9, and 9 wraps to 0.
            // ConvertProfileSlotToDevice is its inverse.
            return (byte)((profileSlot + 1) % RatX3Interface.NUMBER_OF_PROFILE_SLOTS);
        }

        private static byte ConvertProfileSlotToDevice(byte profileSlot)
        {
            // Adding 9 before the modulo keeps editor slot 0 from going negative, so it becomes 9,
            // and 1 becomes 0. The sum is computed as an int, so no byte overflow occurs.
            return (byte)((profileSlot + RatX3Interface.NUMBER_OF_PROFILE_SLOTS - 1) % RatX3Interface.NUMBER_OF_PROFILE_SLOTS);
        }

        private void UpdateProfileDataForLedTest(byte[] profileData, int index)
        {
            // Writes one Static-style 191-byte record per colour zone, with no two-zone limit.
            for (int zoneIndex = 0; zoneIndex < ((List<Colour>)this.m_sensorSettings.ColourZones).Count; zoneIndex++)
            {
                profileData[index++] = 0x01;
                profileData[index++] = (byte)this.m_sensorSettings.LedEffect.Brightness;
                profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[zoneIndex].R;
                profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[zoneIndex].G;
                profileData[index++] = (byte)((List<Colour>)this.m_sensorSettings.ColourZones)[zoneIndex].B;
                index += 186;
            }
        }

        private void UpdateProgrammingPage(
            List<ButtonId> assignedProgrammingButtonIds,
            List<ButtonId> assignedFeatureMappingButtonIds)
        {
            // A button in both lists had its record taken by the feature mapping, because features
            // ran last. Its command is removed from the editor control found through
            // ControlAssignments by ButtonId value.
            foreach (ButtonId buttonId in assignedProgrammingButtonIds.AsQueryable().Intersect(assignedFeatureMappingButtonIds))
            {
                ProfileOperations.RemoveCommandFromControl(this.ControlAssignments[(int)buttonId].Id, (uint)this.ControlAssignments[(int)buttonId].Band);
            }
        }

        private void UpdateProfileSettingPage(
            List<ButtonId> assignedProgrammingButtonIds,
            List<ButtonId> assignedFeatureMappingButtonIds)
        {
            foreach (ButtonId buttonId in assignedProgrammingButtonIds.AsQueryable().Intersect(assignedFeatureMappingButtonIds))
            {
            }
        }

        private byte GetProgrammedButtonFunctionCode(ButtonId buttonId, Profile storedProfile)
        {
            // Stays invalid when the section is unassigned, when no command id matches, or when
            // the press block is missing or empty.
            byte functionCode = FUNCTIONCODE_INVALID;
            ProgrammableSection section = storedProfile.ProgrammableSections[(byte)buttonId];
            if (section.IsAssigned)
            {
                foreach (Command command in storedProfile.Commands)
                {
                    if (object.Equals(command.Id, section.Assignment))
                    {
                        ActionBlock actionBlock = command.GetActionBlock(ActionBlock.Type.ButtonPress);
                        if (actionBlock == null || actionBlock.Count == 0 || actionBlock.Children.Count == 0)
                        {
                            break;
                        }

                        // Actions are deduplicated by usage, so a press and release of one key
                        // count as a single action.
                        List<Action> actions = actionBlock.Children.GroupBy(a => a.Usage).Select(g => g.First()).ToList();

                        int deviceActionCount = actions.Count(a => a.EndPoint == Action.EndPointType.Device);

                        // Timeouts are counted over all children, not the deduplicated list, so
                        // any delay anywhere forces a macro.
                        int deviceActionWithTimeoutCount = actionBlock.Children.Count(a => a.Timeout != 0);

                        const int modifierCountMax = 4;
                        const int keyCountMax = 3;
                        // Any action whose endpoint is not Device makes the command a macro.
                        if (deviceActionCount == actions.Count)
                        {
                            int modifierCount = actions.Count(a => a.Usage >= (ushort)WindowsHidPageUsages.Keyboard.LeftControl && a.Usage <= (ushort)WindowsHidPageUsages.Keyboard.RightWindows);
                            int keyCount = actions.Count(a => a.Usage >= (ushort)WindowsHidPageUsages.Keyboard.A && a.Usage <= USAGE_KEY_LAST);
                            // Ctrl+C recorded as Ctrl down, C down, C up, Ctrl up gives 4 children
                            // and 2 unique actions (1 modifier, 1 key), and 2 × 2 ≥ 4, so it is a
                            // keyboard record. Pressing C three times gives 6 children and 1
                            // unique key, and 1 × 2 < 6, so it is a macro.
                            if (modifierCount <= modifierCountMax && keyCount <= keyCountMax && deviceActionWithTimeoutCount == 0 && (modifierCount + keyCount) * 2 >= actionBlock.Children.Count)
                            {
                                functionCode = FUNCTIONCODE_KEYBOARD;
                            }
                            else
                            {
                                functionCode = FUNCTIONCODE_MACRO;
                            }
                        }
                        else
                        {
                            functionCode = FUNCTIONCODE_MACRO;
                        }

                        // Only the first command with a matching id decides the code.
                        break;
                    }
                }
            }

            return functionCode;
        }

        private void PR(string message){}

    }
}
