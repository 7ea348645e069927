/*
 * Shows a DPI multiplication panel with two bindable dependency properties: a ushort multiplier
 * that defaults to 1 and the DpiViewModel it applies to. The language handler is called directly
 * at construction to set the labels, then registered with PageEvents.ListenWhileShown.
 */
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
		/// These labels are set at construction and again when the language changes.
		/// </summary>
		public MultiplicationView()
		{
			InitializeComponent();
			// The handler ignores its argument, so passing null is enough to set the labels now.
			Event_LanguageChanged(null);
			PageEvents.ListenWhileShown(this, Event_LanguageChanged, null);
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
			// "Current" and "Multiplied" are fixed English text, so only the DPI level label
			// changes with the language.
			w_currentLabel.Text = "Current";
			w_multipliedLabel.Text = "Multiplied";
			w_dpiModeLabel.Text = Pr0fileEditorForms.Localize.DpiLevel.ToUpper();
		}
	}
}
