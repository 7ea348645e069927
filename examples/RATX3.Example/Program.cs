// Example host: does the part of the profile editor that loads this module. It creates the
// interface, plugs in the simulated mouse, shows what the interface reports, and runs each job from
// a command typed on standard input.
namespace RATX3.Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using RATX3.Pages.Programming.PMW3389;
    using RATX3.ViewModels;
    using Saitek.Devices.Sensors.PMW3389;
    using Saitek.Devices.Settings;
    using Saitek.ProfileEditorControl;
    using SimulatedDevices;

    /// <summary>
    /// Reads commands from standard input, one per line, against the RatX3Interface instance and a
    /// simulated mouse. Run dispatches each command word and Set handles the "set" subcommands,
    /// whose message says a profile must be sent to write them.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The keys are the command words Main accepts, and any other word is rejected before Run
        /// is called. A value is printed when that command's arguments do not fit. "quit" is
        /// handled by the read loop and has no entry.
        /// </summary>
        private static readonly Dictionary<string, string> Usages = new Dictionary<string, string>
        {
            { "names", "names" },
            { "name", "name <slot 0-9> <text>" },
            { "select", "select [<slot 0-9>]" },
            { "lift", "lift [Off|Plus2|Plus3|Calibrate]" },
            { "rotax", "rotax [<angle>]" },
            { "calibrate", "calibrate" },
            { "set", "set dpi <dpi or XxY> x4 | pollrate 125|250|500|1000|2000|3000 | anglesnap on|off | effect Static|Breathing|Pulse|Color|Wave | brightness <n> | speed <n> | colours <RRGGBB> <RRGGBB> | feature DpiCycling|DpiStageIncrease|DpiStageDecrease|PrecisionAim <button 0-9|none> | precisionaim <dpi or XxY> | buttonfor <n>" },
            { "send", "send <slot 0-9> <profile file>" },
            { "dump", "dump <slot 0-9>" },
            { "reset", "reset" },
            { "press", "press profile|dpi" },
        };

        private static RatX3Interface x3;

        private static SimulatedMouse mouse;

        public static void Main()
        {
            x3 = RatX3Interface.Instance;
            x3.TypeIdChanged += (sender, args) => Console.WriteLine("event: type id is " + x3.TypeId);
            x3.CalibrateStarted += (sender, args) => Console.WriteLine("event: calibration started");
            x3.CalibrateSucceeded += (sender, args) => Console.WriteLine("event: calibration succeeded");
            x3.CalibrateFailed += (sender, args) => Console.WriteLine("event: calibration failed");
            x3.ProfileSelected += slot => Console.WriteLine("event: the mouse switched to profile slot " + slot);
            x3.FactoryReset += (sender, args) => Console.WriteLine("event: factory reset");

            mouse = new SimulatedMouse(0x12, 1);
            mouse.PlugIn();
            Console.WriteLine("firmware version {0}, type id {1}, selected slot {2}", x3.GetFirmwareVersion(), x3.TypeId, x3.SelectedProfile);
            Console.WriteLine("commands: " + string.Join(", ", Usages.Keys) + ", quit");

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Only spaces separate words, and runs of them give no empty words, so "name  2
                // Work" gives three words; a tab stays inside a word.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                try
                {
                    // The short-circuit keeps Run from seeing unknown words. An unknown word
                    // prints the whole command list; a known word whose arguments Run rejected
                    // prints just its own usage.
                    if (!Usages.ContainsKey(words[0]) || !Run(words))
                    {
                        Console.WriteLine("usage: " + (Usages.ContainsKey(words[0]) ? Usages[words[0]] : string.Join(", ", Usages.Keys) + ", quit"));
                    }
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    // Argument parse failures land here. "dump" with no slot indexes past words,
                    // "dump 12" makes Slot throw FormatException, "set brightness 300" overflows a
                    // byte, and an unknown enum name makes Enum.Parse throw ArgumentException.
                    Console.WriteLine("usage: " + Usages[words[0]]);
                }
                catch (Exception e) when (e is System.IO.IOException || e is System.IO.InvalidDataException || e is System.Xml.XmlException || e is UnauthorizedAccessException)
                {
                    // Errors from loading a profile file, such as a missing file or malformed XML,
                    // print their message and the loop goes on.
                    Console.WriteLine(e.Message);
                }
            }

            x3.Dispose();
        }

        /// <summary>
        /// Runs one command; false when its arguments do not fit.
        /// </summary>
        private static bool Run(string[] words)
        {
            SensorSettings settings = (SensorSettings)x3.GetSensorSettings();
            switch (words[0])
            {
                case "names":
                    for (byte slot = 0; slot < RatX3Interface.NUMBER_OF_PROFILE_SLOTS; slot++)
                    {
                        Console.WriteLine("slot {0}: {1}", slot, x3.GetProfileName(slot));
                    }

                    return true;
                case "name":
                    // This needs a slot and at least one word of name. The words after the slot
                    // are joined with single spaces, so "name 2 My   Game" stores "My Game".
                    return words.Length >= 3 && Report(x3.SetProfileName(Slot(words[1]), string.Join(" ", words.Skip(2))));
                case "select":
                    return words.Length == 1 ? Print("selected slot " + x3.SelectedProfile) : Report(x3.SetSelectedProfile(Slot(words[1])));
                case "lift":
                    if (words.Length == 1)
                    {
                        return Print("lift height " + x3.GetCurrentLiftHeight());
                    }

                    // The match ignores case, so "plus2" finds Plus2. Enum.Parse also takes a
                    // plain number such as "7", which IsDefined then turns away unless a member
                    // has that value.
                    object distance = Enum.Parse(typeof(LiftHeight.Distance), words[1], true);
                    if (!Enum.IsDefined(typeof(LiftHeight.Distance), distance))
                    {
                        return false;
                    }

                    // The value goes through LiftHeightSettingVm's Apply, with Value holding the
                    // enum's number. The handler prints once Apply has raised ValueAppliedEvent.
                    LiftHeightSettingVm liftHeight = new LiftHeightSettingVm { Value = Convert.ToInt32(distance) };
                    liftHeight.ValueAppliedEvent += (sender, args) => Console.WriteLine("lift height applied");
                    liftHeight.Apply();
                    return true;
                case "rotax":
                    if (words.Length == 1)
                    {
                        return Print("rotation " + x3.GetCurrentRotax());
                    }

                    settings.SensorData.Rotax.Angle = int.Parse(words[1]);
                    x3.SetRotax();
                    return Print("rotation set");
                case "calibrate":
                    return Report(x3.StartCalibrate());
                case "set":
                    return words.Length >= 3 && Set(settings, words[1], words.Skip(2).ToArray());
                case "send":
                    if (words.Length < 3)
                    {
                        return false;
                    }

                    // The path is the rest of the line joined by single spaces. The file is loaded
                    // before the slot is checked.
                    ProfileDoc profile = ProfileDoc.Load(string.Join(" ", words.Skip(2)), x3.XmlRootTag);
                    x3.SendProfileToDevice(profile, x3.ProfileDevice, Slot(words[1]));
                    return true;
                case "dump":
                    // The mouse numbers its slots one below the UI: UI slot 0 is its slot 9.
                    byte[] block = mouse.Blocks[(Slot(words[1]) + 9) % 10];
                    for (int index = 0; index < block.Length; index += 16)
                    {
                        // Each row shows the offset, right-aligned in three places, then up to 16
                        // bytes in hex separated by spaces. A 40-byte block gives rows at 0, 16
                        // and 32, and the last row holds 8 bytes.
                        Console.WriteLine("{0,3}: {1}", index, BitConverter.ToString(block, index, Math.Min(16, block.Length - index)).Replace('-', ' '));
                    }

                    return true;
                case "reset":
                    x3.ResetToFactoryDefaults();
                    return true;
                case "press":
                    if (words.Length < 2 || (words[1] != "profile" && words[1] != "dpi"))
                    {
                        return false;
                    }

                    if (words[1] == "profile")
                    {
                        mouse.PressProfileButton();
                    }
                    else
                    {
                        mouse.PressDpiButton();
                        Console.WriteLine("the mouse is at DPI level " + mouse.DpiLevel);
                    }

                    return true;
            }

            return false;
        }

        private static bool Set(SensorSettings settings, string setting, string[] values)
        {
            switch (setting)
            {
                case "dpi":
                    // Exactly four levels are required, each "1600" for both axes or "800x1600"
                    // for X and Y.
                    if (values.Length != 4)
                    {
                        return false;
                    }

                    settings.SensorData.DpiValues.Values.Clear();
                    settings.SensorData.DpiValues.Values.AddRange(values.Select(Dpi));
                    break;
                case "pollrate":
                    // The number is turned into a member name, so "1000" becomes "Hz1000" and
                    // "01000" does too after int.Parse. A rate with no such member makes
                    // Enum.Parse throw ArgumentException, which Main shows as the usage.
                    settings.SensorData.PollRate.Value = (PollRate.Hz)Enum.Parse(typeof(PollRate.Hz), "Hz" + int.Parse(values[0]));
                    break;
                case "anglesnap":
                    if (values[0] != "on" && values[0] != "off")
                    {
                        return false;
                    }

                    settings.SensorData.AngleSnap.Value = values[0] == "on";
                    break;
                case "effect":
                    settings.LedEffect.CurrentEffectType = (LedEffect.EffectType)Enum.Parse(typeof(LedEffect.EffectType), values[0], true);
                    break;
                case "brightness":
                    settings.LedEffect.Brightness = byte.Parse(values[0]);
                    break;
                case "speed":
                    settings.LedEffect.Speed = ushort.Parse(values[0]);
                    break;
                case "colours":
                    // The cast works because SensorSettings keeps its zones in a List<Colour>, so
                    // replacing an element changes the settings themselves.
                    List<Colour> zones = (List<Colour>)settings.ColourZones;
                    for (int zone = 0; zone < zones.Count; zone++)
                    {
                        // Each zone takes one RRGGBB value in hex digits, with no 0x or # in
                        // front. A zone with no value throws IndexOutOfRangeException, and extra
                        // values are ignored.
                        int rgb = int.Parse(values[zone], NumberStyles.HexNumber);
                        // Each cast keeps the low byte of its shift, so "FF8000" gives R 0xFF, G
                        // 0x80 and B 0x00.
                        zones[zone] = new Colour((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                    }

                    break;
                case "feature":
                    // Button numbers 0-9 pass, and "none" maps to 0xff. Because byte.Parse("255")
                    // also gives 0xff, "255" acts like "none". The button is checked before the
                    // feature name is parsed.
                    byte button = values[1] == "none" ? (byte)0xff : byte.Parse(values[1]);
                    if (button > 9 && button != 0xff)
                    {
                        return false;
                    }

                    settings.FeatureMap.SetFeatureAssignment((FeatureMapping.Id)Enum.Parse(typeof(FeatureMapping.Id), values[0], true), button);
                    break;
                case "precisionaim":
                    settings.PrecisionAim.Value = Dpi(values[0]);
                    break;
                case "buttonfor":
                    x3.ButtonFor = int.Parse(values[0]);
                    break;
                default:
                    return false;
            }

            return Print(setting + " set; send a profile to write it");
        }

        /// <summary>
        /// "1600" for both axes, or "800x1600" for X and Y.
        /// </summary>
        private static DpiValue Dpi(string text)
        {
            // Only lower-case 'x' splits the axes. "1600" gives one part used for both axes, and
            // "800x1600" gives X 800 and Y 1600. "800X1600" reaches ushort.Parse whole and throws
            // FormatException.
            string[] axes = text.Split('x');
            return new DpiValue(ushort.Parse(axes[0]), ushort.Parse(axes[axes.Length - 1]));
        }

        private static byte Slot(string text)
        {
            // byte.Parse throws OverflowException above 255 or below 0, and a slot at or past
            // NUMBER_OF_PROFILE_SLOTS throws FormatException. Main turns both into the usage line.
            byte slot = byte.Parse(text);
            if (slot >= RatX3Interface.NUMBER_OF_PROFILE_SLOTS)
            {
                throw new FormatException();
            }

            return slot;
        }

        /// <summary>
        /// This returns true even when the device call failed, so a failure prints "failed" instead
        /// of the command's usage.
        /// </summary>
        private static bool Report(bool success)
        {
            return Print(success ? "done" : "failed");
        }

        private static bool Print(string text)
        {
            Console.WriteLine(text);
            return true;
        }
    }
}
