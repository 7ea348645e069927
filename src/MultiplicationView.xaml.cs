using RATX3.ViewModels;
using System.Windows;

namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for MultiplicationView.xaml
	/// </summary>
	public partial class MultiplicationView
	{
		/// <summary>
		/// These labels are set only when the language changes. Until then the XAML defaults are
		/// shown and the DPI label stays empty.
		/// </summary>
		public MultiplicationView()
		{
			InitializeComponent();
			Saitek.ProfileEvents.EventsInstance.Events.LanguageChanged.Register(Event_LanguageChanged);
		}

		public ushort Multiplication
		{
			get { return (ushort)GetValue(MultiplicationProperty); }
			set { SetValue(MultiplicationProperty, value); }
		}

		public static readonly DependencyProperty MultiplicationProperty =
		DependencyProperty.Register("Multiplication", typeof(ushort), typeof(MultiplicationView),
			new FrameworkPropertyMetadata((ushort)1));

		public DpiViewModel MouseResponseSettings
		{
			get { return (DpiViewModel)GetValue(MouseResponseSettingsProperty); }
			set { SetValue(MouseResponseSettingsProperty, value); }
		}

		public static readonly DependencyProperty MouseResponseSettingsProperty =
			DependencyProperty.Register("MouseResponseSettings", typeof(DpiViewModel), typeof(MultiplicationView),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			// These two labels always get fixed English text. Only the DPI label follows the
			// selected language.
			w_currentLabel.Text = "Current";
			w_multipliedLabel.Text = "Multiplied";
			w_dpiModeLabel.Text = Pr0fileEditorForms.Localize.DpiLevel.ToUpper();
		}
	}
}
