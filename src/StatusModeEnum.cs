/*
 * Run, Probe and Debug take 0 to 2; Loader is fixed at 5, leaving 3 and 4 unnamed.
 */
namespace TormeNix.ncPod {
    public enum StatusModeEnum : byte {
        Run,
        Probe,
        Debug,
        Loader = 5,
    }
}
