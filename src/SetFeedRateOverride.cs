/*
 * Sends a feed rate override of 25 to 100 percent, rescaled to 0 to 100 over that range, and logs
 * both the requested percentage and the one it converts back to. The setter rejects values outside
 * the range. The command is enabled only while no motion stream is in progress.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetFeedRateOverride: Command
	{
		private const int minimum = 25;
		private int percentFrom25To100;
		
		public SetFeedRateOverride()
		{
			percentFrom25To100 = minimum;
		}

		public int PercentFrom25To100
		{
			get { return percentFrom25To100; }
			set
			{
				if(value < minimum) { throw new ArgumentOutOfRangeException("Must be at least 25 percent"); }
				if(value > 100) { throw new ArgumentOutOfRangeException("Cannot exceed 100 percent"); }

				percentFrom25To100 = value;
				OnPropertyChanged("PercentFrom25To100");
			}
		}

		protected override void doRun()
		{
			// Maps 25..100 onto 0..100 and truncates: 50 gives 33.33, which is sent as 33; 33
			// converts back to 49.75, which is logged as 49.
			int oneToThreeDigitPercent = (int)((percentFrom25To100 - minimum) / 75.0 * 100.0);
			int incrementalPercent = (int)((oneToThreeDigitPercent/100.0)*75.0 + minimum);
			ncPod.Log.add(String.Format("feedRateOverride {0} commanded {1}", percentFrom25To100, incrementalPercent));

			UsbCommand command = new UsbCommand(UsbCommandEnum.SetFeedRateOverride);
			command.velocity = oneToThreeDigitPercent;
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController && ! ncPod.IsMotionStreamInProgress);
		}
	}
}
