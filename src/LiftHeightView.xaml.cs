/*
 * Links a lift-height picker (w_liftHeight) to a LiftHeightSettingVm DataContext and tracks its
 * calibration state. A picker change is written to the view model as an int. A new DataContext is
 * read back into the picker and resets the state to NotReady. The state then follows the view
 * model's applied event and the device's calibration start, success and failure events. The
 * constructor subscribes directly to the shared language, calibration and type-id events. The
 * calibration handlers post their updates to the picker's dispatcher so the control is changed on
 * its UI thread whatever thread raises the event.
 */
using Saitek.Branding.Mainstream;
using System;

namespace RATX3.Views
{
	/// <summary>
	/// Interaction logic for LiftHeightView.xaml
	/// </summary>
	public partial class LiftHeightView
	{
		public LiftHeightView()
		{
			InitializeComponent();
			Saitek.ProfileEvents.EventsInstance.Events.LanguageChanged.Register(Event_LanguageChanged);
			w_liftHeight.ValueChangeEvent += W_liftHeight_ValueChangeEvent;
			ApplyLocalization();
			// The view model arrives through DataContext, so hooking it and loading its value wait
			// for this event rather than the constructor.
			this.DataContextChanged += LiftHeightView_DataContextChanged;
			RatX3Interface.Instance.CalibrateStarted += Event_CalibrateStarted;
			RatX3Interface.Instance.CalibrateSucceeded += Event_CalibrateSucceeded;
			RatX3Interface.Instance.CalibrateFailed += Event_CalibrateFailed;

			// Model type 2 shows the SE image and every other value shows the standard one; the
			// images change only when this event fires.
			RatX3Interface.Instance.TypeIdChanged += (sender, args) =>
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
		}

		private void LiftHeightView_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// The "as" cast yields null for a null or differently typed DataContext, and such a
			// context is ignored.
			var liftVm = DataContext as ViewModels.LiftHeightSettingVm;
			if (liftVm != null)
			{
				liftVm.ValueAppliedEvent += Vm_ValueAppliedEvent;
				// The view model stores the distance as an int, so it is narrowed to ushort before
				// becoming a Distance; W_liftHeight_ValueChangeEvent does the reverse (int) cast.
				w_liftHeight.Value = (Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance)(ushort)liftVm.Value;
				// A fresh context always starts NotReady, even when its value is Calibrate; Ready
				// comes only from an apply or a successful calibration.
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.NotReady);
			}
		}

		void Vm_ValueAppliedEvent(object sender, System.EventArgs e)
		{
			// After an apply, the state is Ready only when the applied distance is Calibrate;
			// every other distance gives NotReady.
			if (w_liftHeight.Value == Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance.Calibrate)
			{
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.Ready);
			}
			else
			{
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.NotReady);
			}
		}

		void W_liftHeight_ValueChangeEvent(Saitek.Devices.Sensors.PMW3389.LiftHeight.Distance val)
		{
			var vm = DataContext as ViewModels.LiftHeightSettingVm;
			if (vm != null)
			{
				// Without a LiftHeightSettingVm context the picker's choice is not stored
				// anywhere.
				vm.Value = (int)val;
			}
		}

		private void ApplyLocalization()
		{
			TextBlock_Line1.Text = Pr0fileEditorForms.Localize.LiftOffHeight.ToUpper();
			TextBlock_Line2.Text = Pr0fileEditorForms.Localize.CommonSettings.ToUpper();
			TextBlock_Line3.Text = Pr0fileEditorForms.Localize.CommonSettingsDescription;
			w_container.ApplyContent = Pr0fileEditorForms.Localize.Apply.ToUpper();
			// The description's placeholders are filled in order with the localized "Off" and the
			// literal strings "+2" and "+3".
			w_container.SettingDescription = string.Format(Pr0fileEditorForms.Localize.LiftOffHeightDescription, Pr0fileEditorForms.Localize.Off, "+2", "+3");
			w_container.ResetContent = Pr0fileEditorForms.Localize.Reset.ToUpper();
		}

		private void Event_LanguageChanged(Saitek.CustomArgs.NoArgs argument)
		{
			ApplyLocalization();
		}

		private void Event_CalibrateStarted(object sender, System.EventArgs e)
		{
			// BeginInvoke queues the update at Normal priority and returns at once, without
			// waiting for it to run.
			w_liftHeight.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.Calibrating);
			}));
		}

		private void Event_CalibrateSucceeded(object sender, System.EventArgs e)
		{
			w_liftHeight.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.Ready);
			}));
		}

		private void Event_CalibrateFailed(object sender, System.EventArgs e)
		{
			w_liftHeight.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
			{
				w_liftHeight.SetCALIBRATState(LiftHeight_PMW3389.CALIBRATState.NotReady);
			}));
		}
	}
}
