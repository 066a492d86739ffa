/*
 * Sends SetDigitalOutput with a mask in xAxis and the pin values in yAxis, both cut down to bits
 * 0x08 through 0x80.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetOutputPins: Command
	{
		private int mask;
		private int pins;

		public int Mask
		{
			get { return mask; }
			set { mask = value; OnPropertyChanged("Mask"); }
		}

		public int Pins
		{
			get { return pins; }
			set { pins = value; OnPropertyChanged("Pins"); }
		}
		
		public SetOutputPins()
		{
			pins = 0;
			mask = 0;
		}

		public void SetPinsAsMasked(Boolean set)
		{
			// Sets every masked pin high, or clears all pins: mask 0x18 with true gives pins 0x18.
			// Nothing is sent until the command runs.
			pins = (set ? mask : 0);
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetDigitalOutput);
			// 0x08 through 0x80 add up to 0xF8, so mask 0xFF is sent as 0xF8, and the low three
			// bits are never sent.
			command.xAxis = (mask & (0x08+0x10+0x20+0x40+0x80));
			command.yAxis = (pins & (0x08+0x10+0x20+0x40+0x80));
			ncPod.sendCommand(command);
		}
		
		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
