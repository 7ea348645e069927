// Stand-in for the host's WPF control library: plain controls with the properties and events the
// pages use.
namespace Saitek.WPF_ControlLib
{
    using System.Windows.Controls;

    /// <summary>
    /// A settings panel: the content, a description, and Apply and Reset buttons.
    /// </summary>
    public class SettingsContentControl : ContentControl
    {
        public string ApplyContent { get; set; }

        public string SettingDescription { get; set; }

        public string ResetContent { get; set; }
    }

    public class ScrollWheelSlider : Slider
    {
    }
}

namespace Saitek.WPF_ControlLib.Mice
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// One DPI level, with its axes linked or set apart.
    /// </summary>
    public class DpiControl : Control
    {
        public static readonly RoutedEvent IsLinkedChangedEvent =
            EventManager.RegisterRoutedEvent("IsLinkedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DpiControl));

        private bool? isLinked;

        public event RoutedEventHandler IsLinkedChanged
        {
            add { this.AddHandler(IsLinkedChangedEvent, value); }
            remove { this.RemoveHandler(IsLinkedChangedEvent, value); }
        }

        public string AxesLabel { get; set; }

        public string AxisLabel { get; set; }

        public string LinkAxisLabel { get; set; }

        public string IsLinkedLabel { get; set; }

        /// <summary>
        /// Raises IsLinkedChanged when the value changes.
        /// </summary>
        public bool? IsLinked
        {
            get
            {
                return this.isLinked;
            }

            set
            {
                if (this.isLinked != value)
                {
                    this.isLinked = value;
                    this.RaiseEvent(new RoutedEventArgs(IsLinkedChangedEvent, this));
                }
            }
        }
    }
}
