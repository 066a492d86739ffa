/*
 * Sends a single FollowTerrain USB command carrying a Z range in steps and a scaled velocity. The
 * three values are properties that raise PropertyChanged when set, and all start at zero.
 */
using System;
using System.ComponentModel;

namespace TormeNix.ncPod
{
    [TypeConverterAttribute(typeof(CommandConverter))]
    public class FollowTerrain : Command
    {
        public FollowTerrain()
            : base()
        {
			minimumZInSteps = 0;
			maximumZInSteps = 0;
        }

        protected override void doRun()
        {
			// The command's axis slots are reused: X carries the maximum Z, Y the minimum Z and Z
			// the scaled velocity. sendCommand then refreshes status, which may raise
			// ConditionsChanged or PositionsChanged before it returns.
			UsbCommand command = new UsbCommand(UsbCommandEnum.FollowTerrain);
			command.xAxis = maximumZInSteps;
			command.yAxis = minimumZInSteps;
			command.zAxis = velocityParameter(velocityInStepsPerSecond);
			ncPod.sendCommand(command);
        }

        public int MaximumZInSteps
        {
            get
            {
                return maximumZInSteps;
            }
            set
            {
                maximumZInSteps = value;
                OnPropertyChanged("MaximumZInSteps");
            }
        }

        public int MinimumZInSteps
        {
            get
            {
                return minimumZInSteps;
            }
            set
            {
                minimumZInSteps = value;
                OnPropertyChanged("MinimumZInSteps");
            }
        }

		public int VelocityInStepsPerSecond
        {
            get
            {
				return velocityInStepsPerSecond;
            }
            set
            {
				velocityInStepsPerSecond = value;
                OnPropertyChanged("VelocityInStepsPerSecond");
            }
        }

        protected override void ncPod_ConditionsChanged(object sender, EventArgs e)
        {
            SetIsReady(
                ApplicationEnabled &&
                TormeNix.ncPod.ncPod.IsConnectedToMotionController);
        }

        private int velocityParameter(int velocityInStepsPerSecond)
        {
            // Worked case: 7500 steps per second gives 7500 * 32768 / 75000 = 3276.8, which the
            // cast truncates to 3276; the product is formed in double.
            return (int)(velocityInStepsPerSecond * 32768.0 / 75000.0);
        }

        int maximumZInSteps;
        int minimumZInSteps;
        int velocityInStepsPerSecond;
    }
}
