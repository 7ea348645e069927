// Stand-in for the mouse itself: a simulated RAT X3 that holds ten profile slots, their names, the
// active slot, firmware version and type id, answers the feature reports of its profile
// collection, and sends input reports when calibration runs or a button on it is pressed.
namespace SimulatedDevices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Saitek.Devices;

    public class SimulatedMouse : IHidCollection
    {
        public const int SlotCount = 10;
        public const int BlockLength = 542;
        public const int NameLength = 47;

        /// <summary>
        /// The lift height byte value that lets calibration run.
        /// </summary>
        private const byte LIFT_HEIGHT_CALIBRATE = 3;

        private static int plugCount;

        private readonly Dictionary<byte, byte[]> replies = new Dictionary<byte, byte[]>();

        public SimulatedMouse(byte firmwareVersion, byte typeId)
        {
            this.FirmwareVersion = firmwareVersion;
            this.TypeId = typeId;
            for (byte slot = 0; slot < SlotCount; slot++)
            {
                this.Clear(slot);
            }
        }

        public event Action<byte[]> InputReport;

        public byte FirmwareVersion { get; private set; }

        public byte TypeId { get; private set; }

        /// <summary>
        /// In device numbering.
        /// </summary>
        public byte ActiveSlot { get; private set; }

        public byte DpiLevel { get; private set; }

        public byte[][] Blocks { get; } = new byte[SlotCount][];

        /// <summary>
        /// The 47-byte name blocks: a byte count, then UTF-16LE text.
        /// </summary>
        public byte[][] Names { get; } = new byte[SlotCount][];

        public Dictionary<byte, byte[]> Macros { get; } = new Dictionary<byte, byte[]>();

        /// <summary>
        /// Poll rate 1000 Hz, DPI levels 400 to 3200, the default button entries and a static red
        /// light on both zones.
        /// </summary>
        public static byte[] FactoryBlock()
        {
            byte[] block = new byte[BlockLength];
            block[0] = 0x01;
            for (int level = 0; level < 4; level++)
            {
                block[18 + (level * 4)] = (byte)(8 << level);
                block[20 + (level * 4)] = (byte)(8 << level);
            }

            byte[] buttons =
            {
                0x01, 0x01, 0x00, 0x00, 0x00,
                0x01, 0x02, 0x00, 0x00, 0x00,
                0x01, 0x04, 0x00, 0x00, 0x00,
                0x01, 0x08, 0x00, 0x00, 0x00,
                0x01, 0x10, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00,
                0x10, 0x04, 0x04, 0x00, 0x00,
                0x0b, 0x00, 0x00, 0x00, 0x00,
                0x07, 0x00, 0x00, 0x00, 0x00,
                0x08, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x01, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00,
            };
            Array.Copy(buttons, 0, block, 80, buttons.Length);
            foreach (int zone in new[] { 160, 351 })
            {
                block[zone] = 0x01;
                block[zone + 1] = 100;
                block[zone + 2] = 0xff;
            }

            return block;
        }

        /// <summary>
        /// Two's complement of the byte sum.
        /// </summary>
        public static byte CheckSum(byte[] data, int index, int length)
        {
            int sum = 0;
            for (int position = index; position < index + length; position++)
            {
                sum += data[position];
            }

            return (byte)-sum;
        }

        /// <summary>
        /// Attaches the mouse's collections, as plugging in its cable does: the pointer (interface
        /// 0), the keyboard and consumer collections (interface 1, columns 1 and 2) and the profile
        /// collection (interface 1, column 3).
        /// </summary>
        public void PlugIn()
        {
            string link = "hid#vid_12cf&pid_0cf2#" + (++plugCount);
            int[][] collections = { new[] { 0, 0 }, new[] { 1, 1 }, new[] { 1, 2 }, new[] { 1, 3 } };
            foreach (int[] collection in collections)
            {
                HidBus.Attach(new Device(0x12cf, 0x0cf2, collection[0], collection[1], link + "&mi_0" + collection[0] + "&col0" + collection[1]), this);
            }
        }

        /// <summary>
        /// The profile button moves to the next slot and reports it.
        /// </summary>
        public void PressProfileButton()
        {
            this.ActiveSlot = (byte)((this.ActiveSlot + 1) % SlotCount);
            this.Send(0x03, 0xa2, this.ActiveSlot);
        }

        /// <summary>
        /// The DPI button moves to the next of the four levels and reports it.
        /// </summary>
        public void PressDpiButton()
        {
            this.DpiLevel = (byte)((this.DpiLevel + 1) % 4);
            this.Send(0x03, 0xa3, this.DpiLevel);
        }

        /// <summary>
        /// Writes (report 0x04, 0x05, 0x06: 0x00, target, checksum, data) are stored only when the
        /// checksum fits, and the 0x0c status echoes the checksum sent and the one computed.
        /// Commands are report 0x0c. Returns false for a report the mouse does not take.
        /// </summary>
        public bool SetFeature(byte[] report)
        {
            if (report[0] >= 0x04 && report[0] <= 0x06)
            {
                byte[] data = report.Skip(4).ToArray();
                int expectedLength = (report[0] == 0x05) ? BlockLength : NameLength;
                if (report[0] != 0x04 && (report[2] >= SlotCount || data.Length != expectedLength))
                {
                    return false;
                }

                byte checkSum = CheckSum(data, 0, data.Length);
                this.Reply(0x0c, 0xb0, report[0], report[2], report[3], checkSum);
                if (checkSum == report[3] && report[0] == 0x04)
                {
                    this.Macros[report[2]] = data;
                }
                else if (checkSum == report[3])
                {
                    ((report[0] == 0x05) ? this.Blocks : this.Names)[report[2]] = data;
                }

                return true;
            }

            if (report[0] == 0x0c && report.Length >= 4 && report[1] == 0xdf && report[2] == 0xff && report[3] == 0x0f)
            {
                this.Reply(0x0c, 0xb0, 0xc0, 0xff, 0x0f, this.TypeId);
                return true;
            }

            if (report[0] != 0x0c || report.Length < 3 || report[1] != 0xc4)
            {
                return false;
            }

            bool hasSlot = report.Length >= 4 && report[3] < SlotCount;
            switch (report[2])
            {
                case 0x00:
                    // Reload: written data is live at once.
                    return true;
                case 0x06:
                    this.Calibrate();
                    return true;
                case 0x07:
                    if (hasSlot)
                    {
                        this.ActiveSlot = report[3];
                    }

                    return hasSlot;
                case 0x08:
                    this.Reply(0x0c, 0xb0, 0x55, 0xaa, this.FirmwareVersion);
                    return true;
                case 0x0c:
                    if (hasSlot && report.Length >= 5 && report[4] == 0x02)
                    {
                        this.Reply(0x06, this.Names[report[3]], report[3], 0);
                    }
                    else if (hasSlot)
                    {
                        this.Reply(0x05, this.Blocks[report[3]], report[3], 3);
                    }

                    return hasSlot;
                case 0x16:
                    this.Reply(0x0c, 0xb0, 0xc6, this.ActiveSlot);
                    return true;
                case 0x17:
                    if (hasSlot)
                    {
                        this.Clear(report[3]);
                        this.Reply(0x0c, 0xb0, report[3]);
                    }

                    return hasSlot;
            }

            return false;
        }

        /// <summary>
        /// The last reply for that report id; zeros before there is one.
        /// </summary>
        public byte[] GetFeature(byte reportId)
        {
            byte[] reply;
            return this.replies.TryGetValue(reportId, out reply) ? (byte[])reply.Clone() : new byte[64];
        }

        private void Clear(byte slot)
        {
            this.Blocks[slot] = FactoryBlock();
            this.Names[slot] = new byte[NameLength];
        }

        /// <summary>
        /// Reports the start, then success only when the active slot's lift height is set to
        /// calibrate, else failure.
        /// </summary>
        private void Calibrate()
        {
            this.Send(0x03, 0xab, 0x00);
            this.Send(0x03, 0xab, (byte)((this.Blocks[this.ActiveSlot][3] == LIFT_HEIGHT_CALIBRATE) ? 0x01 : 0x02));
        }

        private void Reply(byte reportId, params byte[] reply)
        {
            byte[] padded = new byte[64];
            reply.CopyTo(padded, 0);
            this.replies[reportId] = padded;
        }

        /// <summary>
        /// Report id, 0xb0, slot, checksum, then the data and padding bytes, the checksum
        /// covering both.
        /// </summary>
        private void Reply(byte reportId, byte[] data, byte slot, int padding)
        {
            byte[] reply = new byte[4 + data.Length + padding];
            reply[0] = reportId;
            reply[1] = 0xb0;
            reply[2] = slot;
            data.CopyTo(reply, 4);
            reply[3] = CheckSum(reply, 4, data.Length + padding);
            this.replies[reportId] = reply;
        }

        private void Send(params byte[] report)
        {
            this.InputReport?.Invoke(report);
        }
    }
}
