// Stand-in for the host's Mainstream branding controls: plain controls with the properties and
// events the pages use.
namespace Saitek.Branding.Mainstream
{
    using System;
    using System.Windows.Controls;
    using Saitek.Devices.Sensors.PMW3389;

    /// <summary>
    /// The lift height picker of the PMW3389, with the state of its calibrate button.
    /// </summary>
    public class LiftHeight_PMW3389 : Control
    {
        private LiftHeight.Distance value;

        private CALIBRATState state;

        public enum CALIBRATState
        {
            NotReady,
            Ready,
            Calibrating,
        }

        public event Action<LiftHeight.Distance> ValueChangeEvent;

        /// <summary>
        /// Raises ValueChangeEvent when the value changes.
        /// </summary>
        public LiftHeight.Distance Value
        {
            get
            {
                return this.value;
            }

            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    this.ValueChangeEvent?.Invoke(value);
                }
            }
        }

        public void SetCALIBRATState(CALIBRATState calibrateState)
        {
            this.state = calibrateState;
        }
    }
}

namespace Saitek.Branding.Mainstream.Components.DpiTabControl
{
    using System.Windows.Controls;

    /// <summary>
    /// The tabs of the DPI levels under one header.
    /// </summary>
    public class DpiTabControl : HeaderedContentControl
    {
    }
}
