using System;

namespace TormeNix.ncPod
{
	/// <summary>
	/// Mirrors the controller's step generator on the host so that the velocities sent reproduce
	/// the requested positions exactly, fractional error included.
	/// </summary>
	public class StepCompiler
	{
		//------------------------------------------------------------------
		private const int fractionalRate = 75;

		//------------------------------------------------------------------
		private const int fractionalScale = 32768;

		//------------------------------------------------------------------
		// current error of the step counter (the fractional part of the position)
		short currentFractionalStepCounter;

		//------------------------------------------------------------------
		// the integer part of the step counter (the previous sent step position)
		int currentFullStepCounter;

		//------------------------------------------------------------------
		// the most recently sent velocity in steps per millisecond, in signed 8.8 format
		// velReg is always the number that was added to fractionalStepCounter to get the step to happen
		// so it is whatever the velReg was for the last element of the fractionalRate array
		short velReg;

		//------------------------------------------------------------------
		public void moveTo(double desiredPositionInSteps)
		{
			// The velocity is computed first, then the simulation advances the same counters the
			// controller would, so later calls start from the true stepped position.
			determineVelReg(desiredPositionInSteps);
			simulateOneMillisecond();
		}

		//------------------------------------------------------------------
		public void moveTo(
			int axisNumber,
			MotionStream stream,
			double absoluteVelocityInStepsPerSecond,
			double desiredPositionInSteps)
		{
			double absoluteVelocityInStepsPerMillisecond
				= absoluteVelocityInStepsPerSecond / 1000.0;
			// Only the slot for axisNumber is filled; the other axes stay zero, so this moves one
			// axis alone.
			short[] velRegs = new Int16[axisNumber+1] ;
			// Loops until within one step of the target; each pass covers at most the speed
			// limit's worth of distance in one millisecond.
			while (this.CurrentPositionInSteps <= desiredPositionInSteps-1 ||
				this.CurrentPositionInSteps >= desiredPositionInSteps+1)
			{
				double difference = desiredPositionInSteps - this.CurrentPositionInSteps;
				if (Math.Abs(difference) > absoluteVelocityInStepsPerMillisecond)
					difference = absoluteVelocityInStepsPerMillisecond*Math.Sign(difference);
				this.moveTo(this.CurrentPositionInSteps+difference);
				// Below about 2.3 steps per second one millisecond's distance truncates to a zero
				// velReg, and the target would never be reached.
				if(this.VelReg == 0) { throw new ArgumentOutOfRangeException("absoluteVelocityInStepsPerSecond", absoluteVelocityInStepsPerSecond, "Speed is too low to step"); }
				velRegs[axisNumber] = this.VelReg;
				stream.Move(velRegs);
			}
		}

		//------------------------------------------------------------------
		public short VelReg
		{
			get {return velReg ;}
		}

		//------------------------------------------------------------------
		private double CurrentPositionInSteps
		{
			get 
			{
				// Example: full counter 10 and fractional counter 16384 give position 10.5 steps.
				return this.currentFullStepCounter + this.currentFractionalStepCounter/(double)fractionalScale ;
			}
		}

		//------------------------------------------------------------------
		// velReg is the amount that will be added to fractionalCounter every time simulateOneMillisecond
		// increments it (which it will happen 75 times). So this needs to be the total distance that needs to
		// to covered in one millisecond divided up into 75 parts and scaled by 32768.
		private
		void determineVelReg( double desiredPositionInSteps)
		{
			// the distance to the new pos in steps (includes fractional part)
			double distance = desiredPositionInSteps-this.CurrentPositionInSteps ;
			
			// what happens when you want something to take a tiny fraction of a step?
			// well, it gets scaled up by the fractional scale to be bigger than it was (but it's still tiny)
			double fractionalDistance = distance*fractionalScale ;

			// the scaled distance is split across the 75 servo cycles
			double forFloatExceptionLaterAndForRounding = fractionalDistance/fractionalRate ;

			// this is to protect against float exceptions that happen through conversion
			if (forFloatExceptionLaterAndForRounding < Int16.MinValue)
				this.velReg = Int16.MinValue ;
			else if (forFloatExceptionLaterAndForRounding > Int16.MaxValue)
				this.velReg = Int16.MaxValue ;
			else
				this.velReg = (short)forFloatExceptionLaterAndForRounding ;
		}
	
		//------------------------------------------------------------------
		// this is basically what the motion controller does
		// in essence it increments a counter using velReg 75 times
		// (because there are 75 cycles of the servo loop in a millisecond)
		// and every time the counter overflows, it steps the motor
		private
		void simulateOneMillisecond()
		{
			for (int j = 0; j < fractionalRate; j++)
			{
				this.currentFractionalStepCounter += this.velReg ;
				// Adding a positive velReg that passes 32767 wraps negative, which is the overflow
				// that marks one step.
				if (this.currentFractionalStepCounter < 0)
				{
					// Clearing the sign bit keeps the remainder and drops the overflow. Example:
					// 32700 + 100 wraps to -32736; masking gives 32, and one step is taken.
					this.currentFractionalStepCounter &= 0x7FFF ;
					// then step the motor
					// the if statement ensures that only
					// the step count corresponding to the stepper motor
					// will overflow (because velReg might be in the opposite
					// direction as the direction the motor needs to move)
					if (this.velReg > 0)
						this.currentFullStepCounter++ ;
					else
						this.currentFullStepCounter += -1;

				}
			}
		}
	}
}
