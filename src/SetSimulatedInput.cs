/*
 * Sends one SetSimulatedInput command carrying two mask and pin pairs: the input pair in xAxis and
 * yAxis, and the home pair in zAxis and aAxis. SimulateCycleStartPin builds and runs one of these
 * to pulse an input.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetSimulatedInput: Command
	{
		private Int32 homeMask;
		private Int32 homePins;
		private Int32 inputMask;
		private Int32 inputPins;
		
		public int HomeMask
		{
			get { return homeMask; }
			set { homeMask = value; OnPropertyChanged("HomeMask"); }
		}

		public int HomePins
		{
			get { return homePins; }
			set { homePins = value; OnPropertyChanged("HomePins"); }
		}

		public int InputMask
		{
			get { return inputMask; }
			set { inputMask = value; OnPropertyChanged("InputMask"); }
		}

		public int InputPins
		{
			get { return inputPins; }
			set { inputPins = value; OnPropertyChanged("InputPins"); }
		}

		public SetSimulatedInput()
		{
			// Input mask and pins keep the int default of 0, so a new instance sends all four
			// values as 0.
			homeMask = 0;
			homePins = 0;
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetSimulatedInput);
			command.xAxis = InputMask;
			command.yAxis = InputPins;
			command.zAxis = HomeMask;
			command.aAxis = HomePins;
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
