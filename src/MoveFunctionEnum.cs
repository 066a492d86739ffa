/*
 * Four move kinds numbered 0 to 3 in declaration order.
 */
namespace TormeNix.ncPod {
    public enum MoveFunctionEnum : byte {
        Move,
        Jog,
        Home,
        Probe,
    }
}
