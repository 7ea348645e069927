/*
 * Each test writes a small profile XML, loads it against the interface's root tag and sends it to
 * the simulated mouse. It then reads back the bytes the mouse received in its blocks, names and
 * macros, plus the messages the base class captured from the console. Settings are changed through
 * the base class's Settings before sending, so the block also carries sensor, lighting and
 * feature-map data. The Send and Write helpers at the end are shared by every test.
 */
using System;
using System.IO;
using System.Linq;
using Pr0fileEditorForms;
using RATX3.Pages.Programming.PMW3389;
using Saitek.Devices.Settings;
using Saitek.Devices.Sensors.PMW3389;
using Saitek.ProfileControl;
using Saitek.ProfileEditorControl;
using SimulatedDevices;
using Xunit;

namespace RATX3.Tests
{
    /// <summary>
    /// Profiles go to UI slot 3, device slot 2. Back is at entry position 3 (offset 95), Forwards
    /// at 4 (100), precision aim at 6 (110).
    /// </summary>
    public class SendProfileTests : MouseTest
    {
        /// <summary>
        /// Holds one modifier and one other key, with no timeouts. The keyboard test shows it
        /// landing in a single button entry.
        /// </summary>
        private const string CtrlC = @"<Command id='copy' name='Copy'><ButtonPress>
            <Action usage='0xe0' value='1'/><Action usage='6' value='1'/><Action usage='6' value='0'/><Action usage='0xe0' value='0'/>
            </ButtonPress></Command>";

        /// <summary>
        /// The {0} is a command id. Control 0x00090004 lands at offset 95 and 0x00090005 at offset
        /// 100, so entries are five bytes apart: position 6 gives 80 + 6 * 5 = 110.
        /// </summary>
        private const string AssignBack = "<Assign control='0x00090004' band='1' command='{0}'/>";

        public SendProfileTests()
        {
            // The base constructor has already run, so the interface and its settings file exist
            // before the mouse is plugged in.
            this.Mouse.PlugIn();
        }

        [Fact]
        public void SendWritesTheNameAndTheBlockToTheSlot()
        {
            SensorData sensorData = this.Settings.SensorData;
            sensorData.PollRate.Value = PollRate.Hz.Hz500;
            sensorData.AngleSnap.Value = true;
            sensorData.DpiValues.Values[0] = new DpiValue(1600, 1600);
            ((System.Collections.Generic.List<Colour>)this.Settings.ColourZones)[0] = new Colour(1, 2, 3);

            this.Send("Office", string.Empty);

            byte[] block = this.Mouse.Blocks[2];
            Assert.Equal("Office", ProfileStrings.GetString(this.Mouse.Names[2], 1));
            Assert.Equal(new byte[] { 0x02, 0x00, 0x80 }, block.Take(3));
            Assert.Equal(new byte[] { 0x20, 0x00, 0x20, 0x00 }, block.Skip(18).Take(4));
            // Reading this against the lighting theory, 0x01 is the static effect's code and 100
            // the brightness byte, followed by zone 0's colour 1, 2, 3.
            Assert.Equal(new byte[] { 0x01, 100, 1, 2, 3 }, block.Skip(160).Take(5));
            // The message can be read here only because the base class redirected Console.Out into
            // Messages.
            Assert.Contains(Localize.ProfileApplied, this.Messages.ToString());
        }

        [Fact]
        public void SendKeepsTheSettingsForTheNextStart()
        {
            this.Settings.SensorData.Rotax.Angle = -10;
            this.Settings.SensorData.LiftHeight.Value = LiftHeight.Distance.Plus3;
            this.Settings.PrecisionAim.Value = new DpiValue(400, 800);
            this.Settings.LedEffect.Speed = 70000;
            this.Settings.FeatureMap.SetFeatureAssignment(FeatureMapping.Id.DpiStageIncrease, 7);

            this.Send("Office", string.Empty);

            // A new SensorSettings reads the same per-test SettingsFile, so these checks pass only
            // if Send saved the settings.
            SensorSettings next = new SensorSettings();
            Assert.Equal(-10, next.SensorData.Rotax.Angle);
            Assert.Equal(7, next.FeatureMap.GetFeatureAssignment(FeatureMapping.Id.DpiStageIncrease));
            // Comparing whole feature blocks covers the lift height, precision aim and LED speed,
            // which are not checked one by one.
            Assert.Equal(this.Settings.ToFeatureBlock(), next.ToFeatureBlock());
        }

        [Fact]
        public void KeyboardCommandBecomesAKeyboardEntryAndRevertsWhenUnassigned()
        {
            this.Send("Office", CtrlC + string.Format(AssignBack, "copy"));
            Assert.Equal(new byte[] { 0x02, 0x01, 0x06, 0x00, 0x00 }, this.Mouse.Blocks[2].Skip(95).Take(5));

            // Same command, but with no Assign, so the Back entry no longer holds the keyboard
            // bytes.
            this.Send("Office", CtrlC);
            Assert.Equal(new byte[] { 0x01, 0x08, 0x00, 0x00, 0x00 }, this.Mouse.Blocks[2].Skip(95).Take(5));
        }

        [Fact]
        public void DelayOrTooManyKeysMakeAMacroUploadedUnderTheButtonsNumber()
        {
            // "hello" has a 50 timeout on its release, and "abcd" holds four keys at once. Each of
            // these needs a macro.
            this.Send("Office", @"<Command id='hello' name='Hello'><ButtonPress>
                <Action usage='0x0b' value='1'/><Action usage='0x0b' value='0' timeout='50'/></ButtonPress></Command>
                <Command id='abcd' name='Abcd'><ButtonPress>
                <Action usage='4' value='1'/><Action usage='5' value='1'/><Action usage='6' value='1'/><Action usage='7' value='1'/></ButtonPress></Command>
                <Assign control='0x00090004' band='1' command='hello'/><Assign control='0x00090005' band='1' command='abcd'/>");

            Assert.Equal(new byte[] { 0x06, 0x08 }, this.Mouse.Blocks[2].Skip(95).Take(2));
            Assert.Equal(new byte[] { 0x06, 0x10 }, this.Mouse.Blocks[2].Skip(100).Take(2));
            byte[] name = new byte[50];
            ProfileStrings.SetString(name, 0, "Hello");
            // The macro is a six-byte header, a 50-byte name, then the actions. The release shows
            // as 0x8b, which is 0x0b with the top bit set, and the 50 from the timeout sits
            // between press and release.
            byte[] expected = new byte[] { 0x05, 0x00, 0x03, 5, 0, 10 }.Concat(name).Concat(new byte[] { 0x0b, 0x01, 50, 0x00, 0x8b }).ToArray();
            Assert.Equal(expected, this.Mouse.Macros[27]);
            // 56 skips the six-byte header plus the 50-byte name, leaving the four pressed usages
            // in order.
            Assert.Equal(new byte[] { 0x04, 0x05, 0x06, 0x07 }, this.Mouse.Macros[28].Skip(56));
        }

        [Fact]
        public void FeatureMappingLosesToProgrammingUnlessButtonForIsTwo()
        {
            this.Settings.FeatureMap.SetFeatureAssignment(FeatureMapping.Id.DpiCycling, 2);
            this.Settings.PrecisionAim.Value = new DpiValue(400, 800);
            string profile = CtrlC + string.Format(AssignBack, "copy");

            ProfileDoc doc = this.Send("Office", profile);
            // With ButtonFor at its default, the programmed copy command keeps the Back entry even
            // though DpiCycling is mapped there.
            Assert.Equal(0x02, this.Mouse.Blocks[2][95]);
            Assert.Equal(new byte[] { 0x10, 16, 0, 8, 0 }, this.Mouse.Blocks[2].Skip(110).Take(5));

            this.X3.ButtonFor = 2;
            // The same doc is resent without reloading, so the test can then see that sending
            // removed Back's assignment from it.
            this.X3.SendProfileToDevice(doc, this.X3.ProfileDevice, 3);
            Assert.Equal(0x0b, this.Mouse.Blocks[2][95]);
            Assert.Null(doc.GetAssignment(this.X3.ControlAssignments[(int)RatX3Interface.ButtonId.Back]));

            // ButtonFor is still 2 here, so the feature mapping's 0xff reaches the precision aim
            // entry.
            this.Settings.FeatureMap.SetFeatureAssignment(FeatureMapping.Id.PrecisionAim, 0xff);
            this.Send("Office", profile);
            Assert.Equal(0xff, this.Mouse.Blocks[2][110]);
        }

        [Theory]
        [InlineData(LedEffect.EffectType.Static, 0x01, 161, "32-01-02-03")]
        [InlineData(LedEffect.EffectType.Breathing, 0x02, 165, "03-00-00-00-00-00-01-32-01-02-03")]
        [InlineData(LedEffect.EffectType.Pulse, 0x03, 212, "F4-01-00-32-00-00-00-32")]
        [InlineData(LedEffect.EffectType.Color, 0x05, 302, "D6-06-D6-06-02-00-00-00-00-32-01-02-03-32-04-05-06")]
        [InlineData(LedEffect.EffectType.Wave, 0x05, 311 + 191, "32-04-05-06-32-01-02-03")]
        public void EachLightingEffectWritesItsRecordForBothZones(LedEffect.EffectType effect, byte code, int index, string bytes)
        {
            this.Settings.LedEffect.CurrentEffectType = effect;
            this.Settings.LedEffect.Brightness = 50;
            this.Settings.LedEffect.Speed = 3500;
            ((System.Collections.Generic.List<Colour>)this.Settings.ColourZones)[0] = new Colour(1, 2, 3);
            ((System.Collections.Generic.List<Colour>)this.Settings.ColourZones)[1] = new Colour(4, 5, 6);

            this.Send("Office", string.Empty);

            byte[] block = this.Mouse.Blocks[2];
            // The two zones' records start 191 bytes apart (160 and 351), and both carry the
            // effect code.
            Assert.Equal(new[] { code, code }, new[] { block[160], block[351] });
            // BitConverter gives uppercase hex pairs joined by hyphens, so the count of pairs is
            // the number of bytes compared. 0x32 is the brightness 50. D6-06 is 0x06D6, which is
            // 1750, half the speed 3500.
            Assert.Equal(bytes, BitConverter.ToString(block, index, bytes.Split('-').Length));
        }

        [Fact]
        public void ANameTooLongForItsBlockSendsNothing()
        {
            // 24 characters is too long for the name block, so nothing is sent.
            this.Send(new string('x', 24), CtrlC + string.Format(AssignBack, "copy"));

            Assert.Equal(SimulatedMouse.FactoryBlock(), this.Mouse.Blocks[2]);
            Assert.All(this.Mouse.Names[2], b => Assert.Equal(0, b));
            Assert.Contains(Localize.ProfileNameNotSet, this.Messages.ToString());
        }

        [Fact]
        public void AFileOfAnotherDeviceIsRefused()
        {
            string path = this.Write("<OTHERMOUSE name='x'/>");

            // The root tag does not match, so Load throws, and the message names the expected
            // root.
            InvalidDataException refused = Assert.Throws<InvalidDataException>(() => ProfileDoc.Load(path, this.X3.XmlRootTag));
            Assert.Contains("RATPROX3", refused.Message);
        }

        private ProfileDoc Send(string name, string content)
        {
            // The name goes into a single-quoted attribute, and the content is placed inside the
            // root unchanged.
            ProfileDoc doc = ProfileDoc.Load(this.Write(string.Format("<RATPROX3 name='{0}'>{1}</RATPROX3>", name, content)), this.X3.XmlRootTag);
            this.X3.SendProfileToDevice(doc, this.X3.ProfileDevice, 3);
            return doc;
        }

        private string Write(string xml)
        {
            // A GUID keeps each written profile separate from earlier runs.
            string path = Path.Combine(Path.GetTempPath(), "ratx3-profile-" + Guid.NewGuid() + ".xml");
            File.WriteAllText(path, xml);
            return path;
        }
    }
}
