/*
 * Holds one decoded status report from the device and answers questions about it. Most properties
 * test a single bit. Conditions come from flags, operating modes from Mode, home switches from
 * homeSwitches and input pins from inio, so several can be true together. IsIdle combines four of
 * them, and the two text forms give a compact line for logging.
 */
using System ;
namespace TormeNix.ncPod
{

 /// <summary>
 /// Status holds the status information.
 /// </summary>
 public class Status
 {
  public uint synch;
  public byte outio;
  public byte inio;
  internal AckEnum ack;
  public StatusFlagsEnum flags;
  public ushort range;
  internal ushort Q;
  internal uint sequenceNumber;
  public ushort firmwareVersion;
  public ushort timeInMilliseconds16Bits;
  internal byte reserved1;
  internal byte reserved2 ;
  public ModeEnum Mode;
  /// <summary>
  /// Sized by ncPod.MaxNumberOfAxes; index 0 is the only position ToString prints.
  /// </summary>
  public int[] positionsInSteps = new int[ncPod.MaxNumberOfAxes] ;
  internal StatusModeEnum statusMode;
  public byte homeSwitches;
  public ushort heartBeatAtLastCommandReceived;
  /// <summary>
  /// Return a string description of the status.
  /// </summary>
  public override string ToString()
  {
   // Inputs appear as the bitwise complement of inio, so inio 0xFE prints as 1, while the pin
   // properties below test the raw bits. Out, in and home print in hexadecimal without padding.
   return string.Format("x {0} stat {1} out {2:X} in {3:X} home {4:X} range {5} firmware {6}",
    positionsInSteps[0], flags, outio, (byte)~inio, homeSwitches, range, firmwareVersion ) ;
  }

  //------------------------------------------------------------------
  public
  string statusString
  {
   get
   {
    // Unlike ToString, this shows synch and Mode instead of position, range and firmware.
    return string.Format("Synch {0} Flags {1} Out {2:X} In {3:X} Home {4:X} Mode {5}",
     synch, flags, outio, (byte)~inio, homeSwitches, Mode) ;
   }
  }

  //------------------------------------------------------------------
  public
  bool ModeIsInteractive
  {
   // This is an equality test, so Mode counts as interactive only when no other mode bit is set.
   // The other mode properties each test one bit and can be true at the same time.
   get { return this.Mode == ModeEnum.Interactive ; }
  }

  //------------------------------------------------------------------
  public
  bool ModeIsDripFeed
  {
   get { return (this.Mode & ModeEnum.DripFeed) != 0 ; }
  }

  //------------------------------------------------------------------
  public
  bool ModeIsSdRun
  {
   get { return (this.Mode & ModeEnum.SdRun) != 0 ; }
  }

  //------------------------------------------------------------------
  public
  bool ModeIsBucketFeed
  {
   get { return (this.Mode & ModeEnum.BucketFeed) != 0 ; }
  }

  //------------------------------------------------------------------
  public
  bool ModeIsSdStore
  {
   get { return (this.Mode & ModeEnum.SdStore) != 0 ; }
  }

  //------------------------------------------------------------------
  public bool IsXHomeSwitchOn
  {
   // Each home switch property masks homeSwitches with one HomeSwitchMask value, and any nonzero
   // result means on.
   get {return (this.homeSwitches & (byte)HomeSwitchMask.X) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsYHomeSwitchOn
  {
   get {return (this.homeSwitches & (byte)HomeSwitchMask.Y) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsZHomeSwitchOn
  {
   get {return (this.homeSwitches & (byte)HomeSwitchMask.Z) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsAHomeSwitchOn
  {
   get {return (this.homeSwitches & (byte)HomeSwitchMask.A) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsBHomeSwitchOn
  {
   get {return (this.homeSwitches & (byte)HomeSwitchMask.B) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsCHomeSwitchOn
  {
   get {return (this.homeSwitches & (byte)HomeSwitchMask.C) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsPausePinOn
  {
   // The pin properties read the raw inio bits, without the inversion ToString applies for
   // display.
   get {return (this.inio & (byte)InputPinsMask.Pause) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsEmergencyStopPinOn
  {
   get {return (this.inio & (byte)InputPinsMask.EmergencyStop) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsProbePinOn
  {
   get {return (this.inio & (byte)InputPinsMask.Probe) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsCycleStartPinOn
  {
   get {return (this.inio & (byte)InputPinsMask.CycleStart) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsAuxiliary1PinOn
  {
   get {return (this.inio & (byte)InputPinsMask.Auxiliary1) != 0 ;}
  }

  //------------------------------------------------------------------
  public
  bool IsAuxiliary2PinOn
  {
   get {return (this.inio & (byte)InputPinsMask.Auxiliary2) != 0 ;}
  }
  //------------------------------------------------------------------
  public
  bool IsIdle
  {
   get
   {
    // Idle needs all four tests to pass. IsImmediateMotionPaused, IsSdPaused and IsWaiting play no
    // part in it.
    return !IsImmediateMotionInProgress && !IsMotionInProgress && !IsPaused && ModeIsInteractive  ;
   }
  }

  //------------------------------------------------------------------
  public
  bool IsEStopSwitchHit
  {
   // The flag properties each mask flags with one StatusFlagsEnum value.
   get { return (this.flags & StatusFlagsEnum.EmergencyStopSwitchHit) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsMotionInProgress
  {
   get { return (this.flags & StatusFlagsEnum.MotionInProgress) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsImmediateMotionInProgress
  {
   get { return (this.flags & StatusFlagsEnum.ImmediateMotionInProgress) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsImmediateMotionPaused
  {
   get { return (this.flags & StatusFlagsEnum.ImmediatePaused) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsPaused
  {
   get { return (this.flags & StatusFlagsEnum.Paused) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsPoweredOn
  {
   get { return (this.flags & StatusFlagsEnum.PoweredOn) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsProbeHit
  {
   get { return (this.flags & StatusFlagsEnum.ProbeHit) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsScanning
  {
   get { return (this.flags & StatusFlagsEnum.Scanning) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsSdCardPresent
  {
   get
   {
    // The card counts as present while the SdCardNotPresent flag bit is clear.
    return ((this.flags & StatusFlagsEnum.SdCardNotPresent) == 0) ;
   }
  }

  //------------------------------------------------------------------
  public
  bool IsSdCardNotLatched
  {
   get
   {
    // Here a set bit means not latched, matching the name; IsSdCardPresent reads its bit the
    // opposite way.
    return (this.flags & StatusFlagsEnum.SdCardNotLatched) != 0 ;
   }
  }
  //------------------------------------------------------------------
  public
  bool IsSdPaused
  {
   get { return (this.flags & StatusFlagsEnum.SdPaused) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsUsb_1_1
  {
   get { return (this.flags & StatusFlagsEnum.USB_1_1) != 0; }
  }

  //------------------------------------------------------------------
  public
  bool IsWaiting
  {
   // Waiting is read straight from its flag, and IsIdle does not consult it.
   get { return (this.flags & StatusFlagsEnum.Waiting) != 0; }
  }
 }
}
