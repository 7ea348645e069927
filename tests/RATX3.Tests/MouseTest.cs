using System;
using System.IO;
using RATX3;
using RATX3.Pages.Programming.PMW3389;
using SimulatedDevices;

// The interfaces listen to every mouse that is plugged in, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RATX3.Tests
{
    /// <summary>
    /// A fresh interface with its own settings file, a simulated mouse (firmware 0x17, type 2) and
    /// the messages the interface shows.
    /// </summary>
    public abstract class MouseTest : IDisposable
    {
        protected readonly SimulatedMouse Mouse = new SimulatedMouse(0x17, 2);
        protected readonly StringWriter Messages = new StringWriter();
        protected readonly RatX3Interface X3;
        private readonly TextWriter console = Console.Out;

        protected MouseTest()
        {
            SensorSettings.SettingsFile = Path.Combine(Path.GetTempPath(), "ratx3-" + Guid.NewGuid() + ".txt");
            Console.SetOut(this.Messages);
            this.X3 = new RatX3Interface();
        }

        protected SensorSettings Settings
        {
            get { return (SensorSettings)this.X3.GetSensorSettings(); }
        }

        public void Dispose()
        {
            this.X3.Dispose();
            Console.SetOut(this.console);
            File.Delete(SensorSettings.SettingsFile);
        }
    }
}
