/*
 * Six axes numbered 0 to 5 in declaration order, with X first.
 */
namespace TormeNix.ncPod {
    public enum AxisEnum : byte {
        X,
        Y,
        Z,
        A,
        B,
        C,
    }
}
