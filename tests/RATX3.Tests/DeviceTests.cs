/*
 * Tests the RAT X3 interface against a simulated mouse that `PlugIn` attaches to the HID bus. Most
 * tests plug the mouse in first, act through the interface or the settings, then read the mouse's
 * raw slot blocks and names to check which bytes changed. Across the tests, UI slots sit one above
 * the mouse's own slot numbers: UI 4 is device 3. The no-device test skips the plug-in and checks
 * that every call returns a failure value at once instead of waiting on replies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RATX3.Pages.Programming.PMW3389;
using RATX3.ViewModels;
using Saitek.Devices;
using Saitek.Devices.Sensors.PMW3389;
using SimulatedDevices;
using Xunit;

namespace RATX3.Tests
{
    public class DeviceTests : MouseTest
    {
        [Fact]
        public void ConnectOpensOnlyTheProfileCollectionCachesEverySlotAndReadsTheTypeId()
        {
            int typeIdChanges = 0;
            this.X3.TypeIdChanged += (sender, args) => typeIdChanges++;

            this.Mouse.PlugIn();

            Assert.NotNull(this.X3.ProfileDevice);
            Assert.Equal(1, typeIdChanges);
            Assert.Equal(2, this.X3.TypeId);
            // Same vendor and product, but interface 1, column 2 is the consumer collection, so
            // only column 3 may open.
            Assert.False(this.X3.IsDeviceValid(new Device(0x12cf, 0x0cf2, 1, 2, "keyboard")));
            Assert.False(this.X3.IsDeviceValid(new Device(0x12cf, 0x0cf3, 1, 3, "other mouse")));
            for (byte slot = 0; slot < 10; slot++)
            {
                // Byte 7 of a factory block is 0, so still reading 0 after the mouse's own block
                // changes shows the slots were read once at connect and are served from that
                // cache.
                this.Mouse.Blocks[slot][7] = 0x33;
                Assert.Equal(0, this.X3.GetProfileData(slot)[7]);
            }
        }

        [Fact]
        public void ProfileNamesAreWrittenAndReadPerSlot()
        {
            this.Mouse.PlugIn();

            Assert.True(this.X3.SetProfileName(4, "Game"));

            // UI slot 4 is stored in device slot 3, and "Game" is four UTF-16LE characters, so its
            // leading byte count is 8.
            Assert.Equal(8, this.Mouse.Names[3][0]);
            Assert.Equal("Game", this.X3.GetProfileName(4));
            Assert.NotEqual(Guid.Empty, this.X3.GetProfileId(4));
            // Slot 5 still has the all-zero name block written by the mouse's `Clear`.
            Assert.Equal(string.Empty, this.X3.GetProfileName(5));
            Assert.Equal(Guid.Empty, this.X3.GetProfileId(5));
        }

        [Fact]
        public void FirmwareVersionAndTypeIdAreTheMouses()
        {
            this.Mouse.PlugIn();

            byte typeId;
            Assert.True(this.X3.GetTypeId(out typeId));
            Assert.Equal(2, typeId);
            Assert.Equal(0x17, this.X3.GetFirmwareVersion());
        }

        [Fact]
        public void SelectedProfileIsKeptInDeviceNumbering()
        {
            this.Mouse.PlugIn();

            Assert.True(this.X3.SetSelectedProfile(3));

            // Device numbering is one below the UI slot, so UI 3 becomes `ActiveSlot` 2, and
            // `SelectedProfile` adds the one back.
            Assert.Equal(2, this.Mouse.ActiveSlot);
            Assert.Equal(3, this.X3.SelectedProfile);
        }

        [Fact]
        public void LiftHeightIsWrittenToEverySlot()
        {
            this.Mouse.PlugIn();
            this.Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Plus3;

            this.X3.SetLiftHeight();

            // `Plus3` has the value 2, which lands in byte 3 of every block.
            Assert.All(this.Mouse.Blocks, block => Assert.Equal(2, block[3]));
            Assert.Equal(LiftHeight.Distance.Plus3, this.X3.GetCurrentLiftHeight());
        }

        [Fact]
        public void RotationIsWrittenToEverySlotAsASignedByte()
        {
            this.Mouse.PlugIn();
            this.Settings.SensorData.Rotax.Angle = -10;

            this.X3.SetRotax();

            // The angle −10 as a signed byte is 256 − 10 = 246, which is 0xf6.
            Assert.All(this.Mouse.Blocks, block => Assert.Equal(0xf6, block[7]));
            Assert.Equal(-10, this.X3.GetCurrentRotax());
        }

        [Fact]
        public void CalibrationReportsStartThenSuccessOrFailure()
        {
            List<string> events = new List<string>();
            this.X3.CalibrateStarted += (sender, args) => events.Add("started");
            this.X3.CalibrateSucceeded += (sender, args) => events.Add("succeeded");
            this.X3.CalibrateFailed += (sender, args) => events.Add("failed");
            this.Mouse.PlugIn();

            this.Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Calibrate;
            this.X3.SetLiftHeight();
            // `Calibrate` is 3, the lift-height byte that makes the mouse report success (0x01);
            // with `Off` (0) it reports failure (0x02), after a start report each time.
            Assert.True(this.X3.StartCalibrate());
            this.Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Off;
            this.X3.SetLiftHeight();
            Assert.True(this.X3.StartCalibrate());

            Assert.Equal(new[] { "started", "succeeded", "started", "failed" }, events);
        }

        [Fact]
        public void ProfileButtonOnTheMouseSelectsTheUiSlot()
        {
            List<byte> selected = new List<byte>();
            this.X3.ProfileSelected += selected.Add;
            this.Mouse.PlugIn();

            this.Mouse.PressProfileButton();

            // The mouse steps from device slot 0 to 1, and the interface reports that as UI slot
            // 2.
            Assert.Equal(new byte[] { 2 }, selected);
        }

        [Fact]
        public void FactoryResetClearsEverySlotTheCacheAndTheSettings()
        {
            bool fired = false;
            this.X3.FactoryReset += (sender, args) => fired = true;
            this.Mouse.PlugIn();
            this.X3.SetProfileName(4, "Game");
            this.Settings.SensorData.Rotax.Angle = 20;
            this.X3.SetRotax();
            this.Settings.SaveProfileSettings();

            this.X3.ResetToFactoryDefaults();

            Assert.True(fired);
            Assert.Equal(0, this.Settings.SensorData.Rotax.Angle);
            SensorSettings factory = new SensorSettings();
            factory.ResetToDefaults();
            // Builds one settings object and resets it, then compares its block with a newly
            // constructed one; the angle saved as 20 before the reset must not come back.
            Assert.Equal(factory.ToFeatureBlock(), new SensorSettings().ToFeatureBlock());
            Assert.All(this.Mouse.Names, name => Assert.All(name, b => Assert.Equal(0, b)));
            Assert.All(this.Mouse.Blocks, block => Assert.Equal(SimulatedMouse.FactoryBlock(), block));
            this.Mouse.Blocks[0][7] = 0x21;
            // Unlike the read at connect, this edit made directly on the mouse shows through, so
            // after the reset slot 0 is taken from the mouse again.
            Assert.Equal(0x21, this.X3.GetProfileData(0)[7]);
        }

        [Fact]
        public void WithoutADeviceCallsFailAtOnce()
        {
            Stopwatch watch = Stopwatch.StartNew();

            Assert.Equal(0, this.X3.GetFirmwareVersion());
            // 0xff is the selected-profile value when no mouse is connected.
            Assert.Equal(0xff, this.X3.SelectedProfile);
            Assert.Equal(string.Empty, this.X3.GetProfileName(1));
            Assert.False(this.X3.SetProfileName(1, "Game"));
            Assert.False(this.X3.SetSelectedProfile(1));
            Assert.False(this.X3.StartCalibrate());
            Assert.False(this.X3.ReloadData());
            Assert.Null(this.X3.GetProfileData(0));
            Assert.Equal((LiftHeight.Distance)0xff, this.X3.GetCurrentLiftHeight());
            this.X3.SetLiftHeight();
            this.X3.SetRotax();
            this.X3.ResetToFactoryDefaults();

            // A second is the bound for all the calls above, so none of them may wait on a reply.
            Assert.True(watch.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void LiftHeightViewModelAppliesItsValueToEverySlot()
        {
            RatX3Interface instance = RatX3Interface.Instance;
            try
            {
                this.Mouse.PlugIn();
                // `Plus2` has the value 1, which the check below expects in byte 3.
                LiftHeightSettingVm viewModel = new LiftHeightSettingVm { Value = (int)LiftHeight.Distance.Plus2 };
                bool applied = false;
                viewModel.ValueAppliedEvent += (sender, args) => applied = true;

                viewModel.Apply();

                Assert.True(applied);
                Assert.All(this.Mouse.Blocks, block => Assert.Equal(1, block[3]));
            }
            finally
            {
                // Disposed in `finally` so the shared instance does not outlive this test even
                // when an assertion fails.
                instance.Dispose();
            }
        }
    }
}
