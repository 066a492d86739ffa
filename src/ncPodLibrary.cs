/*
 * Drives a USB motion controller through a native driver and builds its motion command stream.
 * UsbDevice opens the connection and hands out UsbEndpoint objects, which check buffer sizes and
 * split bulk transfers into 64-byte blocks on USB 1.1. Every native call goes through UsbDriver's
 * single lock. MotionStream encodes commands big-endian into a ReversedBuffer and writes each
 * block to ncPod.dataEndpoint once it fills, and DripFeed adds start and padding-flush steps.
 * AxisDefinition and MachineDefinition hold editable machine limits and convert millimetres to
 * steps, and Log keeps a ring of recent messages with nested context headings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace TormeNix.ncPod {
    #region Usb

    /// <summary>
    /// Owns one native handle; open must precede any endpoint transfer, and close releases
    /// interface 0 before closing the handle.
    /// </summary>
    class UsbDevice
    {        
        /// <summary>
        /// The flag is per instance, so usb_init runs once for each UsbDevice that is opened.
        /// </summary>
        bool has_usb_init_been_called = false;

        internal IntPtr handle = IntPtr.Zero;
        internal bool IsUsb_1_1;
        internal bool WriteEnabled;

        /// <summary>
        /// Open means the native handle is non-zero; open and the endpoint precondition checks both
        /// rely on this.
        /// </summary>
        internal bool IsOpen
        {
            get { lock (this) { return handle != IntPtr.Zero; } }
        }

        internal void open()
        {
            // A second open is refused rather than overwriting the live handle.
            if (IsOpen) { throw new ApplicationException("UsbDevice.open already open"); }
            
            if (!has_usb_init_been_called) {
                ncPod.Log.add("UsbDriver.usb_init");
                UsbDriver.lock_usb_init();
                has_usb_init_been_called = true;
            }

            ncPod.Log.add("UsbDriver.usb_open");
            DateTime startTime = DateTime.Now;
            // The elapsed time of this call is logged with the result, and a zero handle is
            // treated as failure below.
            handle = UsbDriver.lock_usb_open(IntPtr.Zero);
            ncPod.Log.add(string.Format("open: {0} {1}", IsOpen, (DateTime.Now - startTime).ToString()));
            if (!IsOpen) {
                throw new ApplicationException("Cannot open ncPod - check power and cable");
            }

            // Writes are only allowed after a successful open; UsbEndpoint.write checks this flag.
            WriteEnabled = true;
        }

        internal void close()
        {
            ncPod.Log.add("UsbDevice.close");
            // Closing an already closed device only logs.
            if (handle != IntPtr.Zero) {
                // The nested finally blocks close the handle and zero it even if releasing or
                // closing throws, so IsOpen ends false either way.
                try {
                    UsbDriver.lock_usb_release_interface(handle, 0);
                } finally {
                    try {
                        UsbDriver.lock_usb_close(handle);
                    } finally {
                        handle = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Each call makes a fresh endpoint bound to this device; bufferSize becomes the exact
        /// length every read or write buffer must have.
        /// </summary>
        internal UsbEndpoint endpoint(int endpointNumber, int bufferSize)
        {
            return new UsbEndpoint(this, endpointNumber, bufferSize);
        }
    }

    /// <summary>
    /// Bulk transfers on one endpoint with a fixed buffer length and one-second timeouts.
    /// </summary>
    class UsbEndpoint
    {
        const int Usb_1_1_Block_Size = 64;
        const int readTimeoutInMilliseconds = 1000;
        const int writeTimeoutInMilliseconds = 1000;

        UsbDevice device;
        int endpointNumber;
        int bufferSize;
        /// <summary>
        /// A scratch block reused for every 64-byte chunk, so one endpoint must not run two split
        /// transfers at once.
        /// </summary>
        byte[] usb_1_1_buffer = new byte[Usb_1_1_Block_Size];

        internal UsbEndpoint(UsbDevice setDevice, int setEndpointNumber, int setBufferSize)
        {
            device = setDevice;
            endpointNumber = setEndpointNumber;
            bufferSize = setBufferSize;
        }
        
        internal int BufferSize
        {
            get { return bufferSize; }
        }
        
        internal void read(byte[] byteArray)
        {
            checkReadOrWritePreconditions(byteArray);

            // On USB 1.1 a buffer longer than 64 bytes is read as successive 64-byte transfers
            // copied in order; a 256-byte buffer takes four reads filling offsets 0, 64, 128 and
            // 192.
            if (device.IsUsb_1_1 && byteArray.Length > Usb_1_1_Block_Size)
            {
                int blockNumber = 0;
                while (blockNumber < byteArray.Length)
                {
                    checkRead(usb_1_1_buffer);
                    for (int i = 0; i < usb_1_1_buffer.Length; i++) { byteArray[blockNumber + i] = usb_1_1_buffer[i]; }
                    blockNumber += usb_1_1_buffer.Length;
                }
            }
            else { checkRead(byteArray); }
        }

        private void checkRead(byte[] buffer)
        {
            // Adding 0x80 sets the USB direction bit, addressing the IN endpoint with the same
            // number as the OUT endpoint used by checkWrite.
            checkReadOrWriteStatus(UsbDriver.lock_usb_bulk_read(device.handle, endpointNumber + 0x80, buffer, buffer.Length, readTimeoutInMilliseconds), buffer, "usb_bulk_read");
        }


        internal void write(byte[] buffer)
        {
            checkReadOrWritePreconditions(buffer);

            if (!device.WriteEnabled) 
            { throw new InvalidOperationException("Device is not write enabled"); }

            // Mirrors read: each 64-byte slice is copied into the scratch block and written before
            // the next one.
            if (device.IsUsb_1_1 && buffer.Length > Usb_1_1_Block_Size)
            {
                int blockNumber = 0;
                while (blockNumber < buffer.Length)
                {
                    for (int i = 0; i < usb_1_1_buffer.Length; i++) { usb_1_1_buffer[i] = buffer[blockNumber + i]; }
                    checkWrite(usb_1_1_buffer);
                    blockNumber += usb_1_1_buffer.Length;
                }
            }
            else { checkWrite(buffer); }
        }

        private void checkWrite(byte[] buffer) 
        {
            checkReadOrWriteStatus(UsbDriver.lock_usb_bulk_write(device.handle, endpointNumber, buffer, buffer.Length, writeTimeoutInMilliseconds), buffer, "usb_bulk_write");
        }

        private void checkReadOrWritePreconditions(byte[] buffer)
        {
            if (!device.IsOpen) { throw new ApplicationException("ncPod Connection Is Not Open"); }
            // Buffers must match the endpoint's length exactly; shorter or longer arrays are
            // rejected before any transfer.
            if (buffer.Length != bufferSize) { throw new ArgumentOutOfRangeException("byteArray", buffer.Length, string.Format("UsbDevice: buffer size must be {0}", BufferSize)); }
        }

        private void checkReadOrWriteStatus(int status, byte[] buffer, string functionName)
        {
            // The status is the byte count the driver reports; any short count or negative status
            // raises an error carrying the driver's last error text.
            if (status != buffer.Length) 
            { 
                string error = UsbDriver.lock_usb_strerror();
                throw new InvalidOperationException(string.Format("USB Library: {0} endpoint {1} bytes {2}: {3}", functionName, endpointNumber, status, error));
            }
        }
    }
    #endregion


    #region Reversed bytearray

    /// <summary>
    /// A fixed-size byte array filled and read through one cursor, with multi-byte values stored
    /// most significant byte first. There are no bounds checks beyond the array's own, so
    /// overrunning the end throws IndexOutOfRangeException.
    /// </summary>
    public class ReversedBuffer
    {
        internal byte[] byteArray;
        /// <summary>
        /// The next byte position for both adding and getting; callers reset it to 0 to reuse the
        /// array.
        /// </summary>
        internal int streamPointer;

        internal ReversedBuffer(int length) 
        {
            byteArray = new byte[length];
            streamPointer = 0;
        }

        internal byte[] ByteArray
        {
            get { return byteArray; }
        }

        /// <summary>
        /// Empty and Full compare only the cursor, so after a reset a block counts as empty
        /// whatever bytes it still holds.
        /// </summary>
        internal bool Empty { get { return streamPointer == 0; } }
        internal bool Full { get { return streamPointer == byteArray.Length; } }

        #region Writting

        internal void addByte(byte value)
        {
            byteArray[streamPointer] = value;
            streamPointer += 1;
        }

        internal void addShort(short value)
        {
            // Example: 0x1234 is stored as 0x12 then 0x34.
            byteArray[streamPointer + 1] = (byte)value;
            byteArray[streamPointer] = (byte)(value >> 8);
            streamPointer += 2;
        }

        internal void addUshort(ushort value)
        {
            // The cast keeps the bit pattern, so 0xFFFF is stored as FF FF.
            this.addShort((short)value);
        }

        internal void add3Bytes(uint value)
        {
            // Only the low 24 bits are stored; for 0x01ABCDEF the bytes are AB CD EF.
            byteArray[streamPointer + 2] = (byte)value;
            byteArray[streamPointer + 1] = (byte)(value >> 8);
            byteArray[streamPointer] = (byte)(value >> 16);
            streamPointer += 3;

        }

        internal void addInt(int value)
        {
            byteArray[streamPointer + 3] = (byte)value;
            byteArray[streamPointer + 2] = (byte)(value >> 8);
            byteArray[streamPointer + 1] = (byte)(value >> 16);
            byteArray[streamPointer] = (byte)(value >> 24);
            streamPointer +=4;

        }

        internal void addUint(uint value)
        {
            addInt((int)value);
        }
        #endregion

        #region Reading
        internal byte getByte()
        {
            byte value = byteArray[streamPointer];
            streamPointer += 1;
            return value; 

        }

        internal short getShort()
        {
            // Casting the high byte to sbyte sign-extends it: FF FE gives -256 + 254 = -2.
            int value = byteArray[streamPointer + 1] + ((sbyte)byteArray[streamPointer] << 8);
            streamPointer += 2;
            return (short)value;
        }

        internal ushort getUshort()
        {
            return (ushort)getShort();
        }

        internal int getInt()
        {
            // Only the top byte is sign-extended; the lower three are added as unsigned values.
            int value = byteArray[streamPointer + 3] + (byteArray[streamPointer + 2] << 8) + (byteArray[streamPointer + 1] << 16) + ((sbyte)byteArray[streamPointer] << 24);
            streamPointer += 4;
            return value;

        }

        internal uint getUInt()
        {
            return (uint) getInt();
        }
        #endregion
    }
    #endregion

    #region UsbDriver Wrapper

    /// <summary>
    /// Every native call runs under the one static Lock, so calls from different devices and
    /// threads never overlap inside the driver.
    /// </summary>
    static class UsbDriver
    {
        const string dll = "ncpod.dll";

        [DllImport(dll, SetLastError = false)]
        static extern void usb_init();

        [DllImport(dll, SetLastError = false)]
        static extern IntPtr usb_open(IntPtr handle);

        [DllImport(dll, SetLastError = false)]
        static extern int usb_bulk_read(IntPtr handle, int endpointNumber, byte[] buffer, int size, int timeout);

        [DllImport(dll, SetLastError = false)]
        static extern int usb_bulk_write(IntPtr handle, int endpointNumber, byte[] buffer, int size, int timeout);

        [DllImport(dll, SetLastError = false)]
        static extern int usb_release_interface(IntPtr handle, int interfaceNumber);

        [DllImport(dll, SetLastError = false)]
        static extern int usb_close(IntPtr handle);

        [DllImport(dll, SetLastError = false)]
        static extern IntPtr usb_strerror();

        internal static int lock_usb_bulk_read(IntPtr handle, int endpointNumber, byte[] buffer, int size, int timeout)
        {
            lock (Lock)
            {
                return usb_bulk_read(handle, endpointNumber, buffer, size, timeout);
            }
        }

        internal static int lock_usb_bulk_write(IntPtr handle, int endpointNumber, byte[] buffer, int size, int timeout)
        {
            lock (Lock)
            {
                return usb_bulk_write(handle, endpointNumber, buffer, size, timeout);
            }
        }

        internal static int lock_usb_close(IntPtr handle)
        {
            lock (Lock)
            {
                return usb_close(handle);
            }
        }

        internal static void lock_usb_init()
        {
            lock (Lock)
            {
                usb_init();
            }
        }

        internal static IntPtr lock_usb_open(IntPtr handle)
        {
            lock (Lock)
            {
                return usb_open(handle);
            }
        }

        internal static int lock_usb_release_interface(IntPtr handle, int interfaceNumber)
        {
            lock (Lock)
            {
                return usb_release_interface(handle, interfaceNumber);
            }
        }

        internal static string lock_usb_strerror()
        {
            lock (Lock)
            {
                // The message stays the driver's own, so it is copied and not freed here.
                return Marshal.PtrToStringAnsi(usb_strerror());
            }
        }

        static object Lock = new object();

    }
    #endregion

    #region Axis Definiton

    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid expand this object in place; the Category
    /// attributes group its properties under ncPod.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AxisDefinition
    {
        HomeSwitchDefinition[] homeSwitches;
        double jogAccelerationInMmPerSecondPerSecond;
        double maxAccelerationInMmPerSecondPerSecond;
        double maxVelocityInMmPerSecond;
        double maxPositionInMm;
        double minPositionInMm;
        double stepSizeInStepsPerMm;

        [Category("ncPod")]
        public double AbsStepSizeInStepsPerMm
        {
            // Conversions use the magnitude; the sign is exposed separately as
            // SignStepSizeInStepsPerMm.
            get { return Math.Abs(StepSizeInStepsPerMm); }
        }

        public AxisDefinition()
        {
            MaxVelocityInMmPerSecond = 6;
            MaxAccelerationInMmPerSecondPerSecond = 60;
            JogAccelerationInMmPerSecondPerSecond = 6;
            // With these defaults MaxVelocityInStepsPerSecond is (int)(6 × 1574.8) = 9448 and
            // LengthInSteps is 157480.
            StepSizeInStepsPerMm = 1574.8;
            MinPositionInMm = 0;
            MaxPositionInMm = 100;
            HomeSwitches = new HomeSwitchDefinition[1];
            HomeSwitches[0] = new HomeSwitchDefinition();
        }

        [Category("ncPod")]
        public HomeSwitchDefinition[] HomeSwitches
        {
            get { return homeSwitches; }
            set { homeSwitches = value; }
        }

        [Category("ncPod")]
        public double LengthInMm
        {
            get { return maxPositionInMm - minPositionInMm; }
        }

        [Category("ncPod")]
        public int LengthInSteps
        {
            // The cast truncates toward zero, as in every steps conversion here.
            get { return (int)(LengthInMm * AbsStepSizeInStepsPerMm); }
        }

        [Category("ncPod")]
        public double JogAccelerationInMmPerSecondPerSecond
        {
            get { return jogAccelerationInMmPerSecondPerSecond; }
            set { jogAccelerationInMmPerSecondPerSecond = value; }
        }

        [Category("ncPod")]
        public int JogAccelerationInStepsPerSecondPerSecond
        {
            get { return (int)(JogAccelerationInMmPerSecondPerSecond * AbsStepSizeInStepsPerMm); }
        }

        [Category("ncPod")]
        public double MaxAccelerationInMmPerSecondPerSecond
        {
            get { return maxAccelerationInMmPerSecondPerSecond; }
            set { maxAccelerationInMmPerSecondPerSecond = value; }
        }

        [Category("ncPod")]
        public int MaxAccelerationInStepsPerSecondPerSecond
        {
            get { return (int)(MaxAccelerationInMmPerSecondPerSecond * AbsStepSizeInStepsPerMm); }
        }

        [Category("ncPod")]
        public double MaxPositionInMm
        {
            get { return maxPositionInMm; }
            set { maxPositionInMm = value; }
        }

        [Category("ncPod")]
        public double MaxVelocityInMmPerSecond
        {
            get { return maxVelocityInMmPerSecond; }
            set { maxVelocityInMmPerSecond = value; }
        }

        [Category("ncPod")]
        public int MaxVelocityInStepsPerSecond
        {
            get { return (int)(MaxVelocityInMmPerSecond * AbsStepSizeInStepsPerMm); }
        }

        [Category("ncPod")]
        public double MinPositionInMm
        {
            get { return minPositionInMm; }
            set { minPositionInMm = value; }
        }

        [Category("ncPod")]
        public int SignStepSizeInStepsPerMm
        {
            get { return Math.Sign(StepSizeInStepsPerMm); }
        }

        [Category("ncPod")]
        public double StepSizeInStepsPerMm
        {
            get { return stepSizeInStepsPerMm; }
            set { stepSizeInStepsPerMm = value; }
        }

        public void Validate()
        {
            // Only the velocity in steps is checked; acceleration, positions and home switches are
            // not.
            if (MaxVelocityInStepsPerSecond < 1 || MaxVelocityInStepsPerSecond > 74900)
            {
                throw new ApplicationException("Steps per second must be between 1 and 74900");
            }
        }
    }
    #endregion

    #region OtherClasses

    
    /// <summary>
    /// The base of a command stream. Each command is a code byte, a 24-bit sequence number and a
    /// 12-byte payload, 16 bytes in all, and the shared buffer is written to ncPod.dataEndpoint
    /// whenever it fills.
    /// </summary>
    public abstract class MotionStream
    {
        internal ReversedBuffer motionBuffer;
        /// <summary>
        /// Counts blocks sent, like bufferCount, but is public and is never reset here.
        /// </summary>
        public int blockNumberStatus;

        /// <summary>
        /// A sequence number stamped on each command and incremented after it; only its low 24 bits
        /// reach the buffer.
        /// </summary>
        protected uint synch;
        protected int bufferCount;

        internal MotionStream()
        {
            this.motionBuffer = new ReversedBuffer(ncPod.DataBlockSize);
        }

        /// <summary>
        /// The delegate writes the payload after the header, and the block is sent only once the
        /// whole command is in, so a command never straddles two blocks provided the block size is
        /// a multiple of 16.
        /// </summary>
        internal void addCommand(SdCommandEnum commandEnum, SimpleDelegate code)
        {
            motionBuffer.addByte((byte) commandEnum);
            motionBuffer.add3Bytes(synch);
            code();
            synch++;
            sendBufferIfFull();
        }

        internal void addSixAxisCommand(SdCommandEnum commandEnum, short[] axes)
        {
            addCommand(commandEnum, delegate()
            {
                int length = 0;
                if (axes != null)
                {
                    length = axes.Length;
                }
                for (int i = 0; i < length; i++)
                {
                    motionBuffer.addShort(axes[i]);
                }
                // Fewer than six values, or a null array, are padded with zeros to six shorts.
                for (int i = length; i < 6; i++)
                {
                    motionBuffer.addShort(0);
                }
            });
        }

        internal void addThreeAxisCommand(SdCommandEnum commandEnum, double[] axes, int offset)
        {
            addCommand(commandEnum, delegate()
            {
                int length;
                if (axes == null)
                {
                    length = 0;
                }
                else
                {
                    // The window starts at offset and holds up to three values; with five values
                    // and offset 3 it writes axes[3], axes[4] and one zero.
                    length = axes.Length - offset;
                    if (length < 0) { length = 0; }
                    else if (length > 3) { length = 3; }
                }
                for (int i = 0; i < length; i++)
                {
                    // Doubles are truncated to int, so 2.9 becomes 2.
                    motionBuffer.addInt((int)axes[i + offset]);
                }
                for (int i = length; i < 3; i++)
                {
                    motionBuffer.addInt(0);
                }
            });
        }

        protected void sendBufferIfFull()
        {
            // The full block goes out as one bulk write and the cursor resets; the old bytes stay
            // in the array until they are overwritten.
            if (motionBuffer.Full)
            {
                ncPod.dataEndpoint.write(motionBuffer.ByteArray);
                motionBuffer.streamPointer = 0;
                bufferCount++;
                blockNumberStatus++;
                
            }
        }

        public void Delay(double delayInSeconds)
        {
            short[] axes = new short[1];
            // Seconds become thousandths; 1.5 gives 1500.
            axes[0] = (short)(delayInSeconds * 1000);
            this.addSixAxisCommand(SdCommandEnum.Delay, axes);
        }

        public void SetSynch(uint setSynch)
        {
            synch = setSynch;
        }

        public void Move(short[] axes)
        {
            this.addSixAxisCommand(SdCommandEnum.MoveAtVelocity, axes);
        }

        public void MoveProbeToPosition(int velocity, double[] axes,
            ProbePolarity probePolarity)
        {
            // The setup command carries the velocity and polarity as its first two ints and a zero
            // as the third.
            double[] parameters = new double[3];
            parameters[0] = velocity;
            parameters[1] = (byte)probePolarity;
            addThreeAxisCommand(SdCommandEnum.SetUpProbeParameters, parameters, 0);

            // The same array supplies both halves: indexes 0 to 2 go to the XYZ command and 3 to 5
            // to the ABC command.
            addThreeAxisCommand(SdCommandEnum.ProbeRelativeXYZ, axes, 0);
            addThreeAxisCommand(SdCommandEnum.ProbeRelativeABC, axes, 3);
        }

        public void MoveToPosition(double[] axes)
        {
            addThreeAxisCommand(SdCommandEnum.MoveLinearXYZ, axes, 0);
            addThreeAxisCommand(SdCommandEnum.MoveLinearABC, axes, 3);
        }

        public void Output(short mask, short value)
        {
            // The payload is mask then value, followed by four zero shorts.
            short[] axes = new short[2];
            axes[0] = mask;
            axes[1] = value;
            this.addSixAxisCommand(SdCommandEnum.SetDigitalOutput, axes);
        }

        public void Wait(short statusCode)
        {
            short[] axes = new short[1];
            axes[0] = statusCode;
            this.addSixAxisCommand(SdCommandEnum.WaitForHost, axes);
        }

        public void NoOperation()
        {
            // A null array makes the payload six zero shorts.
            this.addSixAxisCommand(SdCommandEnum.NoOperation, null);
        }

        public void PwmOutput(int dutyCycleInPercent)
        {
            short[] axes = new short[1];
            axes[0] = (short)dutyCycleInPercent;
            this.addSixAxisCommand(SdCommandEnum.SetPwmOutput, axes);
        }
        
        internal abstract void Open();
        internal abstract void Close();

        public virtual void WriteEndOfFile(){}
        internal virtual void writeReadTest(){}
    }

    /// <summary>
    /// Streams commands live: Start clears the state and sends WriteUserBlock, and Flush pads out
    /// the final block.
    /// </summary>
    public class DripFeed : MotionStream
    {
        internal override void Open()
        {
            Start();
        }

        internal override void Close()
        {
            Flush();
        }

        public void Start()
        {
            // Resetting the cursor drops any unsent partial block.
            motionBuffer.streamPointer = 0;
            synch = 0;
            bufferCount = 0;
            ncPod.sendSimpleCommand(UsbCommandEnum.WriteUserBlock);
        }

        public void Flush()
        {
            // Zero-valued Move commands pad the partial block until sendBufferIfFull writes it and
            // resets the cursor.
            while (!motionBuffer.Empty) { this.Move(null); }
            // If any block was sent, whole blocks of padding follow until at least four have gone
            // out. After one real block, three more are sent; with none sent, nothing is.
            if (bufferCount > 0)
            {
                while (bufferCount < 4)
                {
                    this.Move(null);
                    while (!motionBuffer.Empty) { this.Move(null); }
                }
            }
        }
    }

    public class LoaderStatus
    {
        public uint firmwareLoaderVersion;
        public uint hardwareSerialNumber;
        internal uint firmwareLoaderInstallationDate;
        internal AckEnum ack;
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class HomeSwitchDefinition
    {
        DirectionEnum directionOfMotion;
        double positionInMm;

        [Category("ncPod")]
        public DirectionEnum DirectionOfMotion
        {
            get { return directionOfMotion; }
            set { directionOfMotion = value; }
        }

        public HomeSwitchDefinition()
        {
            // Defaults to a negative-direction switch at 0 mm.
            directionOfMotion = DirectionEnum.Negative;
            positionInMm = 0;
        }
        
        [Category("ncPod")]
        public double PositionInMm
        {
            get { return positionInMm; }
            set { positionInMm = value; }
        }
    }

    /// <summary>
    /// Keeps the last 1000 entries in a ring indexed by serial number modulo 1000, and raises
    /// Changed after every added entry.
    /// </summary>
    public class Log
    {
        private const int MaxNumberOfEntries = 1000;

        /// <summary>
        /// Context headings are written first, so they get lower serial numbers than the entry they
        /// introduce.
        /// </summary>
        public void add(LogEntry entry)
        {
            emitContext();
            addEntry(entry);
            OnChanged();
        }

        public void add(object o)
        {
            add(o.ToString());
        }

        public void add(string text)
        {
            add(new LogEntry(text));
        }

        public void add(Exception exception)
        {
            add("Exception: " + exception.Message);
        }

        public event EventHandler Changed;

        /// <summary>
        /// Labels everything logged while code runs; the label is popped even if code throws.
        /// </summary>
        public void context(string contextString, SimpleDelegate code)
        {
            contextStack.Add(contextString);

            try 
            {
                code();
            }
            finally 
            {
                contextStack.RemoveAt(contextStack.Count - 1);
                // Lowering the emitted depth makes a later context at the same level print its own
                // heading instead of reusing the popped one.
                if (emittedContextDepth > contextStack.Count) { emittedContextDepth = contextStack.Count; }
            }
        }

        public Log()
        {
            entries = new LogEntry[MaxNumberOfEntries];
            nextSerialNumber = 0;
            contextStack = new List<string>();
            emittedContextDepth = 0;
        }

        /// <summary>
        /// Returns entries oldest first, starting from the later of the requested serial and the
        /// oldest still held. With 1500 added and a request from 200, it copies serials 500 to
        /// 1499.
        /// </summary>
        public LogEntry[] copyFrom(int startingAtSerialNumber)
        {
            int firstAvailable = firstAvailableSerialNumber(startingAtSerialNumber);
            int numberToCopy = nextSerialNumber - firstAvailable;
            LogEntry[] copy = new LogEntry[numberToCopy];
            for (int i = 0; i < numberToCopy; i++)
            {
                copy[i] = entries[indexOf(firstAvailable + i)];
            }
            return copy;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Walks from the newest serial down to the oldest still held, so the text is newest
            // first.
            for (int serialNumber = nextSerialNumber - 1; serialNumber >= firstAvailableSerialNumber(0); serialNumber--)
            {
                builder.AppendLine(entries[indexOf(serialNumber)].ToString());
            }
            return builder.ToString();
        }

        LogEntry[] entries;
        int nextSerialNumber;
        List<string> contextStack;
        int emittedContextDepth;
        
        void addEntry(LogEntry entry)
        {
            // The depth is the number of contexts open when the entry is added.
            entry.ContextDepth = contextStack.Count;
            entry.SerialNumber = nextSerialNumber;
            entries[indexOf(nextSerialNumber)] = entry;
            nextSerialNumber++;
        }

        void emitContext()
        {
            // Headings are emitted only when an entry is added, so a context that logs nothing
            // leaves no trace; each level not yet shown gets one "Context n label" entry.
            while (emittedContextDepth < contextStack.Count)
            {
                LogEntry contextEntry = new LogEntry(string.Format("Context {0} {1}", emittedContextDepth.ToString(), contextStack[emittedContextDepth]));
                addEntry(contextEntry);
                // addEntry set the full stack depth; the heading is moved back to its own level so
                // its stars match that level.
                contextEntry.ContextDepth = emittedContextDepth;
                emittedContextDepth++;
            }
        }

        private int firstAvailableSerialNumber(int startingAtSerialNumber)
        {
            // Once more than 1000 entries exist, serials below nextSerialNumber − 1000 have been
            // overwritten.
            int next = nextSerialNumber - MaxNumberOfEntries;
            int firstAvailable = next >= 0 ? next : 0;
            return Math.Max(firstAvailable, startingAtSerialNumber);
        }

        private int indexOf(int serialNumber)
        {
            int remainder;
            Math.DivRem(serialNumber, MaxNumberOfEntries, out remainder);
            return remainder;
        }

        private void OnChanged()
        {
            // The sender and event arguments are always null.
            if (Changed != null) { Changed(null, null); }
        }
    }

    public class LogEntry
    {
        public int ContextDepth;

        public LogEntry(string setText)
        {
            text = setText;
        }

        public int SerialNumber { get { return serialNumber; } set { serialNumber = value; } }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Depth becomes leading stars, padded with spaces to ten columns: depth 2 gives two
            // stars and eight spaces before the text.
            for (int i = 0; i < ContextDepth; i++) { builder.Append("*"); }
            for (int i = ContextDepth; i < 10; i++) { builder.Append(" "); }
            builder.Append(text);
            return builder.ToString();
        }

        int serialNumber;
        string text;
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MachineDefinition
    {
        /// <summary>
        /// The Axes setter rejects arrays longer than this.
        /// </summary>
        public const int MaxNumberOfAxes = 6;

        AxisDefinition[] axes;
        double maxVelocityInMmPerSecond;
        double maxAccelerationInMmPerSecondPerSecond;
        int pauseAndContinueTimeInTenthsOfSeconds;

        /// <summary>
        /// Machine-wide limits take the smallest per-axis value; an empty axis array yields
        /// int.MaxValue.
        /// </summary>
        public int GeneralAccelerationInStepsPerSecondPerSecond
        {
            get
            {
                int minimum = int.MaxValue;
                foreach (AxisDefinition axisDefinition in Axes)
                {
                    minimum = Math.Min(minimum, axisDefinition.MaxAccelerationInStepsPerSecondPerSecond);
                }
                return minimum;
            }
        }

        public int JogAccelerationInStepsPerSecondPerSecond
        {
            get
            {
                int minimum = int.MaxValue;
                foreach (AxisDefinition axisDefinition in Axes)
                {
                    minimum = Math.Min(minimum, axisDefinition.JogAccelerationInStepsPerSecondPerSecond);
                }
                return minimum;
            }
        }

        public AxisDefinition[] Axes
        {
            get { return axes; }
            set 
            {
                if (value.Length > MaxNumberOfAxes) 
                {
                    throw new ArgumentOutOfRangeException(string.Format(@"Number of axes cannot exceed {0}", MaxNumberOfAxes)); 
                }
                axes = value; 
            }
        }

        public MachineDefinition()
        {
            MaxVelocityInMmPerSecond = 6;
            MaxAccelerationInMmPerSecondPerSecond = 60;
            PauseAndContinueTimeInTenthsOfSeconds = 5;
            // Three default axes, so each steps limit starts at the per-axis default, for example
            // 9448 steps per second.
            axes = new AxisDefinition[] { new AxisDefinition(), new AxisDefinition(), new AxisDefinition() };
        }

        [Category("ncPod")]
        public double MaxVelocityInMmPerSecond
        {
            get { return maxVelocityInMmPerSecond; }
            set { maxVelocityInMmPerSecond = value; }
        }

        /// <summary>
        /// Computed from the axes alone; this class's own MaxVelocityInMmPerSecond value does not
        /// enter it.
        /// </summary>
        [Category("ncPod")]
        public int MaxVelocityInStepsPerSecond
        {
            get 
            {
                int minimum = int.MaxValue;
                foreach (AxisDefinition axisDefinition in Axes)
                {
                    minimum = Math.Min(minimum, axisDefinition.MaxVelocityInStepsPerSecond);
                }
                return minimum;
            }
        }

        [Category("ncPod")]
        public double MaxAccelerationInMmPerSecondPerSecond
        {
            get { return maxAccelerationInMmPerSecondPerSecond; }
            set { maxAccelerationInMmPerSecondPerSecond = value; }
        }

        [Category("ncPod")]
        public int PauseAndContinueTimeInTenthsOfSeconds
        {
            get { return pauseAndContinueTimeInTenthsOfSeconds; }
            set { pauseAndContinueTimeInTenthsOfSeconds = value; }
        }

        /// <summary>
        /// Browsable(false) hides this property from a PropertyGrid.
        /// </summary>
        [Browsable(false)]
        public int NumberOfAxes { get { return axes.Length; } }

        /// <summary>
        /// Validation is delegated axis by axis and stops at the first axis that throws.
        /// </summary>
        public void Validate()
        {
            foreach (AxisDefinition axisDefinition in Axes)
            {
                axisDefinition.Validate();
            }
        }
    }
    #endregion
}
