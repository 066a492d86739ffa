/*
 * Three connection states; Disconnected is zero, the default for an unset field.
 */
namespace TormeNix.ncPod {
    public enum ConnectionStateEnum : byte {
        Disconnected,
        ConnectedToFlashConfiguration,
        ConnectedToMotionController,
    }
}
