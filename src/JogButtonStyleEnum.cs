/*
 * Two jog button styles; Momentary is zero and therefore the default.
 */
namespace TormeNix.ncPod {

    public enum JogButtonStyleEnum : byte {
        Momentary,
        Discrete,
    }

}
