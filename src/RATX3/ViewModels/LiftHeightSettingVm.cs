namespace RATX3.ViewModels
{
	using System;

	using RATX3.Pages.Programming.PMW3389;
	using Saitek.Devices.Sensors.PMW3389;

	/// <summary>
	/// The lift height page's value and its Apply step.
	/// </summary>
	public class LiftHeightSettingVm
	{
		public event EventHandler ValueAppliedEvent;

		/// <summary>
		/// The lift distance, as the number of a LiftHeight.Distance.
		/// </summary>
		public int Value { get; set; }

		/// <summary>
		/// Puts the value into the interface's sensor settings, writes it to every slot of the
		/// mouse, then raises ValueAppliedEvent.
		/// </summary>
		public void Apply()
		{
			SensorSettings sensorSettings = (SensorSettings)RatX3Interface.Instance.GetSensorSettings();
			sensorSettings.SensorData.LiftHeight.Value = (LiftHeight.Distance)this.Value;
			RatX3Interface.Instance.SetLiftHeight();
			if (this.ValueAppliedEvent != null)
			{
				this.ValueAppliedEvent(this, EventArgs.Empty);
			}
		}
	}
}
