/*
 * A flags byte where Interactive is zero, meaning no mode bit set.
 */
using System;

namespace TormeNix.ncPod {
    [Flags]
        public enum ModeEnum : byte {
        Interactive = 0x00,
        SdRun = 0x01,
        DripFeed = 0x02,
        BucketFeed = 0x04,
        SdStore = 0x08,
    }
}
