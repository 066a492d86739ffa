/*
 * Sends the general and jog accelerations together in one SetIndependentAcceleration command. Each
 * value is first scaled by accelerationParameter; the general one goes in xAxis and the jog one in
 * loc.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetAcceleration: Command
	{
		private int jogAccelerationInStepsPerSecondPerSecond;
		private int generalAccelerationInStepsPerSecondPerSecond;

		public int JogAccelerationInStepsPerSecondPerSecond
		{
			get { return jogAccelerationInStepsPerSecondPerSecond; }
			set
			{
				jogAccelerationInStepsPerSecondPerSecond = value;
				OnPropertyChanged("JogAccelerationInStepsPerSecondPerSecond");
			}
		}

		public int GeneralAccelerationInStepsPerSecondPerSecond
		{
			get { return generalAccelerationInStepsPerSecondPerSecond; }
			set
			{
				generalAccelerationInStepsPerSecondPerSecond = value;
				OnPropertyChanged("GeneralAccelerationInStepsPerSecondPerSecond");
			}
		}

		public SetAcceleration()
		{
			// Both values default to 0, which scales to a parameter of 0.
			generalAccelerationInStepsPerSecondPerSecond = 0;
			jogAccelerationInStepsPerSecondPerSecond = 0;
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetIndependentAcceleration);
			command.xAxis = accelerationParameter(generalAccelerationInStepsPerSecondPerSecond);
			// The jog parameter is narrowed to ushort to fit loc.
			command.loc = (ushort)accelerationParameter(jogAccelerationInStepsPerSecondPerSecond);
			ncPod.sendCommand(command);
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}

		private int accelerationParameter(int accelerationInStepsPerSecondPerSecond)
		{
			// Multiplies by 32768, divides by 75000 and then by 1000, and truncates. 75000 gives
			// 32.768, which is sent as 32, and any value below 2289 gives 0.
			return (int)(accelerationInStepsPerSecondPerSecond * 32768.0 / 75000.0 / 1000.0);
		}
	}
}
