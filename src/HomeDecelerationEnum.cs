/*
 * Two choices with Hard at zero; unlike most enums here, backed by int.
 */
namespace TormeNix.ncPod {
    public enum HomeDecelerationEnum {
        Hard,
        Soft,
    }
}
