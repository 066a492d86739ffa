/*
 * Two compile targets, with SdCard at zero and so the default.
 */
namespace TormeNix.ncPod {
    public enum CompileModeEnum : byte {
        SdCard,
        DripFeed,
    }
}
