/*
 * Localizes the poll rate page's settings container and three heading lines, and switches between
 * the standard and SE images by model TypeId. Both the language handler and the type handler are
 * registered through PageEvents.ListenWhileShown, and the text is also set once at construction.
 */
namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for PollRateView.xaml
	/// </summary>
	public partial class PollRateView
	{
		public PollRateView()
		{
			InitializeComponent();
			// Sets the text before any event arrives, so the page shows localized strings from the
			// start.
			ApplyLocalization();
			// Type 2 shows the SE image; every other type shows the standard image.
			System.EventHandler typeIdChanged = (sender, args) =>
			{
				if (RatX3Interface.Instance.TypeId == 2)
				{
					w_liftImage.Visibility = System.Windows.Visibility.Hidden;
					w_liftImageSE.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					w_liftImage.Visibility = System.Windows.Visibility.Visible;
					w_liftImageSE.Visibility = System.Windows.Visibility.Hidden;
				}
			};
			PageEvents.ListenWhileShown(this, Event_LanguageChanged, typeIdChanged);
		}

		private void ApplyLocalization()
		{
			w_settingsContainer.SettingDescription = Pr0fileEditorForms.Localize.PollRateDescription; 
			w_settingsContainer.ResetContent = Pr0fileEditorForms.Localize.Reset.ToUpper();
			TextBlock_Line1.Text = Pr0fileEditorForms.Localize.PollRate.ToUpper();
			TextBlock_Line2.Text = Pr0fileEditorForms.Localize.ProfiledSettings.ToUpper();
			TextBlock_Line3.Text = Pr0fileEditorForms.Localize.RollRateDescription;
		}

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			ApplyLocalization();
		}
	}
}
