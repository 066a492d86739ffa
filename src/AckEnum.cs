/*
 * Gives names to byte-sized acknowledgement codes. Each name has an explicit value, so the number
 * decides what a name means, not its place in the list.
 */
namespace TormeNix.ncPod
{
    /// <summary>
    /// The values are sparse, so casting an arbitrary byte to this type can give a value that
    /// matches no member. Enum.IsDefined tells the two cases apart.
    /// </summary>
    internal enum AckEnum : byte
    {
        ACKOK = 1,
        ACKFAILED = 2,
        ACKUNKNOWNCOMMAND = 5,
        ACKCOMMANDISALREADYINPROGRESS = 13,
        ACKBUFFERNOTREADY = 20,
        ACKBURNWAITING = 25,
        ACKBURNING = 26,
        ACKBURNT = 27,
        ACKBURNERROR = 28,
        ACKUNKNOWN = 45,
        ACKCOMMENT = 50,
        ACKSETOVERRIDETABLE = 60,
        ACKSETINTERPSCALE = 62,
        ACKSETINDEPENDENTACCEL = 63,
        ACKSETINTERPSLEWRATE = 75,
        ACKSETINDEPENDENTSLEWRATE = 76,
        ACKLINEARPOSITIONMOVEXYZ = 100,
        ACKLINEARPOSITIONMOVEABC = 101,
        ACKCOORDINATEDVELOCITYMOVEXYZ = 102,
        ACKCOORDINATEDVELOCITYMOVEXYZABC = 103,
        ACKVELOCITYMOVE = 105,
        ACKPAUSE = 152,
        ACKINDEPENDENTHOME = 157,
        ACKDELAY = 159,
        ACKSETCOORDSXYZ = 160,
        ACKSETCOORDSABC = 161,
        ACKSETPROBE = 162,
        ACKINTERPHOMEXYZ = 165,
        ACKINTERPHOMEABC = 166,
        ACKOUTPUT = 175,
        ACKOUTPUT_PWM = 176,
        ACKWAITFORINPUT = 181,
        ACKFINISHMOVE = 201,
        ACKWAITING = 253,
        ACKMOVEINPROGRESS = 254,
        /// <summary>
        /// 255 is the largest value a byte holds, so no member can sort above this one.
        /// </summary>
        ACKFILEEND = 255
    }
}
