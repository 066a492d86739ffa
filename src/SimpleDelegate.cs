/*
 * A delegate type for any method that takes no arguments and returns nothing.
 */
namespace TormeNix.ncPod {
    public delegate void SimpleDelegate();
}
