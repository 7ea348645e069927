namespace RATX3.Pages.Programming.PMW3389
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using Saitek.Devices.Sensors;
	using Saitek.Devices.Sensors.PMW3389;
	using Saitek.Devices.Settings;

	/// <summary>
	/// The live settings of the PMW3389 mouse that RatX3Interface encodes into the profile block.
	/// A new instance starts from the values SaveProfileSettings kept last, or from the factory
	/// values when none were kept.
	/// </summary>
	public class SensorSettings : ISensorSettings
	{
		private List<Colour> m_colourZones;

		public SensorSettings()
		{
			this.ResetToDefaults();
			if (File.Exists(SensorSettings.SettingsFile))
			{
				this.FromFeatureBlock(File.ReadAllLines(SensorSettings.SettingsFile).Select(line => line.Split('-').Select(hex => Convert.ToByte(hex, 16)).ToArray()).ToList());
			}
		}

		/// <summary>
		/// Where SaveProfileSettings keeps the values: one feature block a line, in hex.
		/// </summary>
		public static string SettingsFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RATX3", "SensorSettings.txt");

		/// <summary>
		/// Two zones, as RatX3Interface writes two lighting records.
		/// </summary>
		public IEnumerable<Colour> ColourZones
		{
			get { return this.m_colourZones; }
		}

		public LedEffect LedEffect { get; private set; }

		public SensorData SensorData { get; private set; }

		public Setting<DpiValue> PrecisionAim { get; private set; }

		public FeatureMapping FeatureMap { get; private set; }

		/// <summary>
		/// The factory values. The feature buttons are indexes into RatX3Interface's feature button
		/// list: DPI cycling on the DPI cycle button (5), precision aim on its button (4).
		/// </summary>
		public void ResetToDefaults()
		{
			this.m_colourZones = new List<Colour> { new Colour(0xff, 0, 0), new Colour(0xff, 0, 0) };
			this.LedEffect = new LedEffect { CurrentEffectType = LedEffect.EffectType.Static, Brightness = 100, Speed = 3000 };
			this.SensorData = new SensorData();
			this.SensorData.PollRate.Value = PollRate.Hz.Hz1000;
			this.SensorData.LiftHeight.Value = LiftHeight.Distance.Off;
			foreach (ushort dpi in new ushort[] { 400, 800, 1600, 3200 })
			{
				this.SensorData.DpiValues.Values.Add(new DpiValue(dpi, dpi));
			}

			this.PrecisionAim = new Setting<DpiValue> { Value = new DpiValue(200, 200) };
			this.FeatureMap = new FeatureMapping();
			this.FeatureMap.SetFeatureAssignment(FeatureMapping.Id.DpiCycling, 5);
			this.FeatureMap.SetFeatureAssignment(FeatureMapping.Id.PrecisionAim, 4);
		}

		/// <summary>
		/// Keeps the current values, so that the next SensorSettings starts from them.
		/// </summary>
		public void SaveProfileSettings()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SensorSettings.SettingsFile)));
			File.WriteAllLines(SensorSettings.SettingsFile, this.ToFeatureBlock().Select(block => BitConverter.ToString(block)));
		}

		/// <summary>
		/// The values as blocks: sensor (poll rate, angle snap, lift height, rotation), DPI levels
		/// and precision aim (X then Y, 16 bits little-endian each), lighting (effect, brightness,
		/// speed in 32 bits, then R, G, B a zone) and the feature buttons in FeatureMapping.Id
		/// order.
		/// </summary>
		public List<byte[]> ToFeatureBlock()
		{
			List<byte> lighting = new List<byte> { (byte)this.LedEffect.CurrentEffectType, (byte)this.LedEffect.Brightness };
			lighting.AddRange(BitConverter.GetBytes(this.LedEffect.Speed));
			lighting.AddRange(this.m_colourZones.SelectMany(colour => new[] { colour.R, colour.G, colour.B }));
			return new List<byte[]>
			{
				new[] { (byte)this.SensorData.PollRate.Value, (byte)(this.SensorData.AngleSnap.Value ? 1 : 0), (byte)this.SensorData.LiftHeight.Value, (byte)this.SensorData.Rotax.Angle },
				this.SensorData.DpiValues.Values.SelectMany(SensorSettings.ToBytes).ToArray(),
				SensorSettings.ToBytes(this.PrecisionAim.Value),
				lighting.ToArray(),
				Enum.GetValues(typeof(FeatureMapping.Id)).Cast<FeatureMapping.Id>().Select(this.FeatureMap.GetFeatureAssignment).ToArray(),
			};
		}

		private static byte[] ToBytes(DpiValue dpiValue)
		{
			return BitConverter.GetBytes(dpiValue.XAxis).Concat(BitConverter.GetBytes(dpiValue.YAxis)).ToArray();
		}

		private static DpiValue ToDpiValue(byte[] block, int index)
		{
			return new DpiValue(BitConverter.ToUInt16(block, index), BitConverter.ToUInt16(block, index + 2));
		}

		/// <summary>
		/// The reverse of ToFeatureBlock.
		/// </summary>
		private void FromFeatureBlock(List<byte[]> blocks)
		{
			this.SensorData.PollRate.Value = (PollRate.Hz)blocks[0][0];
			this.SensorData.AngleSnap.Value = blocks[0][1] != 0;
			this.SensorData.LiftHeight.Value = (LiftHeight.Distance)blocks[0][2];
			this.SensorData.Rotax.Angle = (sbyte)blocks[0][3];
			this.SensorData.DpiValues.Values.Clear();
			for (int index = 0; index < blocks[1].Length; index += 4)
			{
				this.SensorData.DpiValues.Values.Add(SensorSettings.ToDpiValue(blocks[1], index));
			}

			this.PrecisionAim.Value = SensorSettings.ToDpiValue(blocks[2], 0);
			this.LedEffect.CurrentEffectType = (LedEffect.EffectType)blocks[3][0];
			this.LedEffect.Brightness = blocks[3][1];
			this.LedEffect.Speed = BitConverter.ToInt32(blocks[3], 2);
			this.m_colourZones.Clear();
			for (int index = 6; index < blocks[3].Length; index += 3)
			{
				this.m_colourZones.Add(new Colour(blocks[3][index], blocks[3][index + 1], blocks[3][index + 2]));
			}

			for (int index = 0; index < blocks[4].Length; index++)
			{
				this.FeatureMap.SetFeatureAssignment((FeatureMapping.Id)index, blocks[4][index]);
			}
		}
	}

	/// <summary>
	/// The sensor's own settings.
	/// </summary>
	public class SensorData
	{
		public PollRate PollRate { get; } = new PollRate();

		public Setting<bool> AngleSnap { get; } = new Setting<bool>();

		public LiftHeight LiftHeight { get; } = new LiftHeight();

		public Rotax Rotax { get; } = new Rotax();

		public DpiValues DpiValues { get; } = new DpiValues();
	}

	public class Setting<T>
	{
		public T Value { get; set; }
	}

	/// <summary>
	/// The sensor's rotation in degrees, negative counter-clockwise.
	/// </summary>
	public class Rotax
	{
		public int Angle { get; set; }
	}

	/// <summary>
	/// One value a DPI level, four levels.
	/// </summary>
	public class DpiValues
	{
		public List<DpiValue> Values { get; } = new List<DpiValue>();
	}
}
