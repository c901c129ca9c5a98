/*
 * Holds the header fields of one layout file, its full bytes, and flags that record where copies
 * exist, whether they match, and which copy supplied the data.
 */
using System;
namespace BrabeMex.Startup
{
    public class VXRLLayoutInfo
    {
        public byte Version;
        public Guid LayoutID;
        public bool ContainsLockOrShareInfo;
        public string ModuleID;
        public string FileName;
        public string LayoutCreatorFingerprint;
        public string LayoutCreatorUserID;
        public bool LocatedOnNexus;
        public bool LocatedOnDevice;
        public bool IsInSync;
        public bool DataFromDevice;
        public int SpawnableCount;
        public byte[] Data;
    }
}
