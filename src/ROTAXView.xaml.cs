using System;

namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for ROTAXView.xaml
	/// </summary>
	public partial class ROTAXView
	{
		/// <summary>
		/// The page starts in the current language's strings and with the default image, and is
		/// updated, while it is shown, only by the two handlers below.
		/// </summary>
		public ROTAXView()
		{
			InitializeComponent();

			ApplyLocalization();

			// Model type 2 shows the SE image and every other value shows the standard one. The
			// XAML starts the SE image hidden, so the standard image shows until the page is shown.
			EventHandler typeIdChanged = (sender, args) =>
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
			TextBlock_Line1.Text = Pr0fileEditorForms.Localize.Rotax.ToUpper();
			TextBlock_Line2.Text = Pr0fileEditorForms.Localize.CommonSettings.ToUpper();
			TextBlock_Line3.Text = Pr0fileEditorForms.Localize.Rotax_Description;
		}

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			ApplyLocalization();
		}
	}
}
