/*
 * Fills the LED brightness page's three text lines from localized strings, upper-casing the first
 * two, and refills them on each language change while the page is shown.
 */
namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for LedBrightnessView.xaml
	/// </summary>
	public partial class LedBrightnessView
	{
		public LedBrightnessView()
		{
			InitializeComponent();
			// Runs before listening begins, so the text is set even if the language never changes.
			ApplyLocalization();
			PageEvents.ListenWhileShown(this, Event_LanguageChanged, null);
		}

		private void ApplyLocalization()
		{
			TextBlock_Line1.Text = Pr0fileEditorForms.Localize.LEDBrightness.ToUpper();
			TextBlock_Line2.Text = Pr0fileEditorForms.Localize.CommonSettings.ToUpper();
			TextBlock_Line3.Text = Pr0fileEditorForms.Localize.LEDBrightnessDescription;
		}

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			ApplyLocalization();
		}
	}
}
