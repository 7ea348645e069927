// Stand-in for what the host program gives its modules: message boxes (printed, as there is no
// window here), the English text of the localized strings, and the language-changed event.
namespace Saitek.Branding.Mainstream
{
    using System;

    public static class MessageBox
    {
        public static void Show(string caption, string text)
        {
            Console.WriteLine(string.IsNullOrEmpty(caption) ? text : caption + ": " + text);
        }
    }
}

namespace Saitek.CustomArgs
{
    public class NoArgs
    {
    }
}

namespace Saitek.ProfileEvents
{
    using System;
    using System.Collections.Generic;
    using Saitek.CustomArgs;

    public class ProfileEvent<T>
    {
        private readonly List<Action<T>> handlers = new List<Action<T>>();

        public void Register(Action<T> handler)
        {
            this.handlers.Add(handler);
        }

        public void Unregister(Action<T> handler)
        {
            this.handlers.Remove(handler);
        }

        public void Raise(T argument)
        {
            foreach (Action<T> handler in this.handlers.ToArray())
            {
                handler(argument);
            }
        }
    }

    public class EventsInstance
    {
        public static readonly EventsInstance Events = new EventsInstance();

        /// <summary>
        /// The host raises it after the user picks another language.
        /// </summary>
        public readonly ProfileEvent<NoArgs> LanguageChanged = new ProfileEvent<NoArgs>();
    }
}

namespace Pr0fileEditorForms
{
    public static class Localize
    {
        public const string Apply = "Apply";
        public const string Axes = "Axes";
        public const string Axis = "Axis";
        public const string CalibrationNotStartException = "Calibration could not be started.";
        public const string CommonSettings = "Common settings";
        public const string CommonSettingsDescription = "These settings apply to every profile slot of the mouse.";
        public const string DataNotReloadException = "The mouse could not reload its data.";
        public const string DpiControlDescription = "Set the sensitivity of each DPI level, for both axes together or each axis on its own.";
        public const string DpiLevel = "DPI level";
        public const string FactoryDefaultReset = "The mouse is back to its factory defaults.";
        public const string FirmwareVersionNotRetrieveException = "The firmware version could not be read.";
        public const string LEDBrightness = "LED brightness";
        public const string LEDBrightnessDescription = "Set how bright the lights of the mouse are.";
        public const string LiftOffHeight = "Lift-off height";
        public const string LiftOffHeightDescription = "Choose how high the mouse can be lifted before it stops tracking: {0}, {1} or {2}, or calibrate it to your surface.";
        public const string LinkAxis = "Link axis";
        public const string MacroDataNotSetException = "Macro {0} could not be written.";
        public const string MouseResponseDpi = "Mouse response (DPI)";
        public const string Off = "Off";
        public const string On = "On";
        public const string PollRate = "Poll rate";
        public const string PollRateDescription = "Choose how often the mouse reports its position.";
        public const string ProfileApplied = "The profile has been applied.";
        public const string ProfileClearingException = "The profile slot could not be cleared.";
        public const string ProfileDataNotGet = "The profile data could not be read from the mouse.";
        public const string ProfileDataReadingException = "Reading the profile data failed.";
        public const string ProfileDataSlotWritingException = "The profile data of slot {0} could not be written.";
        public const string ProfiledSettings = "Profiled settings";
        public const string ProfileNameNotRetrieveException = "The name of profile slot {0} could not be read.";
        public const string ProfileNameNotSet = "The profile name could not be written, so the profile was not sent.";
        public const string ProfileNameNotSetException = "Writing the profile name failed.";
        public const string ProfileNotApplied = "The profile could not be applied.";
        public const string ProfileNotReloaded = "The mouse did not reload the profile.";
        public const string Reset = "Reset";
        public const string RollRateDescription = "A higher poll rate gives smoother tracking and uses more processor time.";
        public const string Rotax = "Rotax";
        public const string Rotax_Description = "Turn the sensor's axes to match the way you hold the mouse.";
        public const string SelectedProfileNotRetrieveException = "The selected profile could not be read.";
        public const string SelectedProfileNotSetException = "The profile could not be selected.";
    }
}
