/*
 * Drives the device's SD card over USB. Each operation sends a command whose first axis value
 * carries a block number, then moves one data block through the data endpoint. Storing starts with
 * StartWritingAt, which resets the stream counters and writes a text header block before any
 * motion data follows, and StopStoring ends it. Single blocks can also be written or read
 * directly. The self-test writes a short program and reads block 1 back to compare it.
 */
using System.Threading;

namespace TormeNix.ncPod
{
////////////////////////////////////////////////////////////////////////////////
//	
//	SD Card Class
//	    Handles Read/Write from the on board disk drive
//
////////////////////////////////////////////////////////////////////////////////

	public class SdCardFile : MotionStream
	{
		//------------------------------------------------------------------
		internal override void writeReadTest()
		{
			// Runs the round trip twice, with writeNullProgram given 1 and then 2; the first
			// mismatch throws.
			writeReadCompare( 1 ) ;
			writeReadCompare( 2 ) ;
		}

		//------------------------------------------------------------------
		private void writeReadCompare( int numberOfCommands )
		{
			int blockNumber = 1 ;
			ncPod.writeNullProgram( numberOfCommands ) ;
			// The motion buffer's bytes after writeNullProgram are the expected block contents,
			// and the clone keeps that copy fixed while the card is read back.
			byte[] compareByteArray = (byte[])ncPod.SdCardFile.motionBuffer.ByteArray.Clone() ;
			byte[] readByteArray = ncPod.SdCardFile.NewBuffer() ;
			ncPod.sleep( 200 ) ;
			ncPod.SdCardFile.ReadBlock( blockNumber, readByteArray ) ;
			// The comparison covers the whole block of DataBlockSize bytes, so trailing bytes must
			// match too, and the first differing byte throws.
			for ( int i = 0 ; i < readByteArray.Length ; i++)
			{
				if ( readByteArray[i] != compareByteArray[i] )
				{
					throw new System.ApplicationException( "SD card is read-only or not working" ) ;
				}
			}
		}


		//------------------------------------------------------------------
		internal override void Close()
		{
			StopStoring() ;
			ncPod.Log.add( "SdCardFile.blockNumberStatus " + ncPod.SdCardFile.blockNumberStatus ) ;
		}

		//------------------------------------------------------------------
		internal override void Open()
		{
			StartWritingAt( 0 ) ;
			ncPod.Log.add( "SdCardFile.blockNumberStatus " + ncPod.SdCardFile.blockNumberStatus ) ;
		}

		//------------------------------------------------------------------
		public
		void				LatchRequest()
		{
			ncPod.sendSimpleCommand( UsbCommandEnum.SdLatchCard ) ;
		}

		//------------------------------------------------------------------
		public
		void				StartRunningAt( int blockNumber )
		{
			UsbCommand command = new UsbCommand( UsbCommandEnum.SdRun ) ;
			// The card is sent one block past the given number, whereas StartWritingAt sends its
			// number unchanged and then writes the header block there first.
			command.xAxis = blockNumber + 1 ;
			ncPod.sendCommand( command ) ;
		}

		//------------------------------------------------------------------
		public
		void				StartWritingAt( int blockNumber )
		{
			// Resetting the stream pointer, synch and block counter before SdStartStore keeps the new
			// program from continuing the previous program's numbering.
			motionBuffer.streamPointer = 0 ;
			synch = 0 ;
			blockNumberStatus = 0 ;

			UsbCommand command = new UsbCommand( UsbCommandEnum.SdStartStore ) ;
			command.xAxis = blockNumber ;
			ncPod.sendCommand( command ) ;
			// The 100 ms pause sits between the start command and the first data write, the same
			// order WriteBlock uses.
			Thread.Sleep( 100 ) ;

			writeHeader() ;
		}

		//------------------------------------------------------------------
		public
		void				StopStoring()
		{
			ncPod.sendSimpleCommand( UsbCommandEnum.SdStopStore ) ;
			// SdStopStore always goes before WriteSafetyBlock.
			ncPod.sendSimpleCommand( UsbCommandEnum.WriteSafetyBlock ) ;
		}

		//------------------------------------------------------------------
		public override void WriteEndOfFile()
		{
			// At least one EndOfFile command is always added, and the loop keeps adding more until
			// motionBuffer.Empty is true.
			addSixAxisCommand( SdCommandEnum.EndOfFile, null ) ;
			while( !motionBuffer.Empty )
			{
				addSixAxisCommand( SdCommandEnum.EndOfFile, null ) ;
			}
		}

		//------------------------------------------------------------------
		private
		static
		void				writeHeader()
		{
			// Builds one zeroed block of DataBlockSize bytes with the 30-character format line at
			// its start, one byte per character. It writes that block straight to the data
			// endpoint, not through the motion buffer.
			byte[] byteArray = new byte[ ncPod.DataBlockSize ] ;
			for ( int i = 0 ; i < byteArray.Length ; i++ )
			{
				byteArray[i] = 0 ;
			}

			for ( int i = 0 ; i < "ncPOD file format version 1.0\n".Length ; i++)
			{
				byteArray[i] = (byte)"ncPOD file format version 1.0\n"[i] ;
			}
			ncPod.dataEndpoint.write( byteArray ) ;
		}

		//------------------------------------------------------------------
		public byte[] NewBuffer()
		{
			return new byte [ ncPod.DataBlockSize ] ;
		}

        //------------------------------------------------------------------
		public
		void				WriteBlock( int blockNumber, byte[] byteArray )
		{
			// Writes one block outside a storing session: start at the block, pause, send the
			// data, then stop storing. Unlike StopStoring, this sends no safety block.
			UsbCommand command = new UsbCommand( UsbCommandEnum.SdStartStore ) ;
			command.xAxis = blockNumber ;
			ncPod.sendCommand( command ) ;
			Thread.Sleep( 100 ) ;

			ncPod.dataEndpoint.write( byteArray ) ;
			ncPod.sendSimpleCommand( UsbCommandEnum.SdStopStore );
		}

        //------------------------------------------------------------------ 
		public
		void				ReadBlock( int blockNumber, byte[] byteArray )
		{
			// byteArray must be sized for one block, as NewBuffer provides, and the read fills it
			// in place.
			UsbCommand command = new UsbCommand( UsbCommandEnum.SdReadBlock ) ;
			command.xAxis = blockNumber ;
			ncPod.sendCommand( command ) ;

			ncPod.dataEndpoint.read( byteArray ) ;
		}
	}
}
