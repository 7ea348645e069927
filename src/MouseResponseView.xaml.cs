/*
 * Localizes the DPI page's headings, container texts and four DpiControl instances, and switches
 * between the standard and SE images by model TypeId. The localization runs at construction, again
 * in OnApplyTemplate, and on every language change. The per-control part also reruns on a
 * linked-item change, because each control's on/off label depends on its IsLinked state at the
 * moment the label is set.
 */
using RATX3.ViewModels;
using System.Windows;

namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for MouseResponseView.xaml
	/// </summary>
	public partial class MouseResponseView
	{
		public MouseResponseView()
		{
			InitializeComponent();
			ApplyLocalization();
			// Type 2 shows the SE image and any other type shows the standard image.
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
			// Both handlers are given to PageEvents.ListenWhileShown together: language changes
			// relocalize and type changes swap the images.
			PageEvents.ListenWhileShown(this, Event_LanguageChanged, typeIdChanged);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// ApplyLocalization only assigns text, so running it again after the template step
			// repeats the same assignments.
			ApplyLocalization();
		}

		private void ApplyLocalization()
		{
			w_container.SettingDescription = Pr0fileEditorForms.Localize.DpiControlDescription;
			w_container.ResetContent = Pr0fileEditorForms.Localize.Reset.ToUpper();
			TextBlock_Line1.Text = Pr0fileEditorForms.Localize.MouseResponseDpi.ToUpper();
			TextBlock_Line2.Text = Pr0fileEditorForms.Localize.ProfiledSettings.ToUpper();
			TextBlock_Line3.Text = Pr0fileEditorForms.Localize.DpiControlDescription;
			w_dpiTabs.Header = Pr0fileEditorForms.Localize.DpiLevel.ToUpper();
			
			DpiControlLocalization(w_dpiControlMode1);
			DpiControlLocalization(w_dpiControlMode2);
			DpiControlLocalization(w_dpiControlMode3);
			DpiControlLocalization(w_dpiControlMode4);
		}

		private void DpiControlLocalization(Saitek.WPF_ControlLib.Mice.DpiControl control)
		{
			control.AxesLabel = Pr0fileEditorForms.Localize.Axes.ToUpper();
			control.AxisLabel = Pr0fileEditorForms.Localize.Axis.ToUpper();
			control.LinkAxisLabel = Pr0fileEditorForms.Localize.LinkAxis.ToUpper();
			// "== true" makes both false and null show Off; only a definite true shows On.
			control.IsLinkedLabel = control.IsLinked == true ? Pr0fileEditorForms.Localize.On.ToUpper() : Pr0fileEditorForms.Localize.Off.ToUpper();
		}

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			ApplyLocalization();
		}

		/// <summary>
		/// Only the link label depends on control state, so the four controls are refreshed and the
		/// page headings are left alone.
		/// </summary>
		private void Event_LinkedItemChanged(object sender, RoutedEventArgs e)
		{
			DpiControlLocalization(w_dpiControlMode1);
			DpiControlLocalization(w_dpiControlMode2);
			DpiControlLocalization(w_dpiControlMode3);
			DpiControlLocalization(w_dpiControlMode4);
		}
	}
}
