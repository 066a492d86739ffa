/*
 * Sends SetSimulationMode with xAxis set to 1 or 0 from SimulationEnabled, then records the same
 * value in ncPod.simulationMode.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
	[TypeConverter(typeof(CommandConverter))]
	public class SetSimulationMode: Command
	{
		private Boolean simulationEnabled;
		
		public SetSimulationMode()
		{
			simulationEnabled = false;
		}

		public Boolean SimulationEnabled
		{
			get { return simulationEnabled; }
			set { simulationEnabled = value; OnPropertyChanged("SimulationEnabled"); }
		}

		protected override void doRun()
		{
			UsbCommand command = new UsbCommand(UsbCommandEnum.SetSimulationMode);
			command.xAxis =  (simulationEnabled ? 1 : 0);
			ncPod.sendCommand(command);
			// The value is recorded only after sendCommand returns, so if sending throws, the
			// stored mode is left unchanged.
			ncPod.simulationMode = simulationEnabled;
		}

		protected override void ncPod_ConditionsChanged(Object sender, EventArgs e)
		{
			SetIsReady(ApplicationEnabled && ncPod.IsConnectedToMotionController);
		}
	}
}
