/*
 * Two byte states, Open at zero and Closed at one.
 */
namespace TormeNix.ncPod {

    public enum SwitchState : byte {
        Open,
        Closed,
    }
}
