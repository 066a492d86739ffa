/*
 * Carries the fields of one device command: a command code, synch and sequence numbers, a velocity
 * and one integer per axis. The named axis properties read and write fixed array slots 0 to 5.
 * Callers such as the SD card code pass block numbers through xAxis.
 */
using System;

namespace TormeNix.ncPod
{
	public class UsbCommand
	{
		//------------------------------------------------------------------
		public UsbCommandEnum commandCode ;
		public uint synch;
		public int velocity;
		/// <summary>
		/// Sized by ncPod.MaxNumberOfAxes, with xAxis through cAxis mapped to slots 0 to 5 in
		/// order.
		/// </summary>
		public int[] axes = new int[ncPod.MaxNumberOfAxes];
		public ushort loc;
		public uint sequenceNumber ;

		//------------------------------------------------------------------
		public UsbCommand( UsbCommandEnum setCommandEnum )
		{
			// The parameterless constructor below leaves commandCode at the enum's zero value.
			this.commandCode = setCommandEnum ;
		}

		//------------------------------------------------------------------
		public UsbCommand()
		{
		}

		//------------------------------------------------------------------
		public
		int xAxis
		{
			set {this.axes[0] = value ;}
			get {return this.axes[0] ;}
		}

		//------------------------------------------------------------------
		public
		int yAxis
		{
			set {this.axes[1] = value ;}
			get {return this.axes[1] ;}
		}

		//------------------------------------------------------------------
		public
		int zAxis
		{
			set {this.axes[2] = value ;}
			get {return this.axes[2] ;}
		}

		//------------------------------------------------------------------
		public
		int aAxis
		{
			set {this.axes[3] = value ;}
			get {return this.axes[3] ;}
		}

		//------------------------------------------------------------------
		public
		int bAxis
		{
			set {this.axes[4] = value ;}
			get {return this.axes[4] ;}
		}

		//------------------------------------------------------------------
		public
		int cAxis
		{
			set {this.axes[5] = value ;}
			get {return this.axes[5] ;}
		}
		
		//------------------------------------------------------------------
		public
		int VelocityInStepsPerSecond
		{
			set
			{
				// Accepts 1 to 74900 inclusive; zero, negative values and anything larger throw
				// before the field changes.
				if (value < 1 || value > 74900)
					throw new ArgumentOutOfRangeException("Steps per second must be between 1 and 74900");
				this.velocity = value ;
			}
			get {return this.velocity ;}
		}

	}
}
