/*
 * Serializes a payload, places its pinned bytes in a hand-built 64-bit copy-data structure and
 * passes that structure's address to Screenshot.ConvertMsgToString, checking that a string path
 * returns unchanged and that a non-string payload throws SerializationException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace ControlSnapshot.Tests
{
    // A portal packs a BinaryFormatter payload into a COPYDATASTRUCT
    // and passes its address as the WM_COPYDATA lParam.
    public class ConvertMsgToStringTests
    {
        private static string Receive(object payload)
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, payload);
                bytes = stream.ToArray();
            }
            // Pinning keeps the array still while lpData holds its address; it is freed only after
            // the conversion returns.
            GCHandle data = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Screenshot.COPYDATASTRUCT_X64 sd = new Screenshot.COPYDATASTRUCT_X64();
            sd.cbData = bytes.Length;
            sd.lpData = data.AddrOfPinnedObject();
            IntPtr lparam = Marshal.AllocHGlobal(Marshal.SizeOf(sd));
            try
            {
                // false because the freshly allocated block holds no earlier structure to release.
                Marshal.StructureToPtr(sd, lparam, false);
                return Screenshot.ConvertMsgToString(lparam);
            }
            finally
            {
                Marshal.FreeHGlobal(lparam);
                data.Free();
            }
        }

        [Fact]
        public void PathSentByPortalComesBackWhole()
        {
            // Receive uses the x64 layout, so the test first asserts an x64 system.
            Assert.True(Screenshot.IsX64System());
            // Spaces and non-ASCII characters show the path survives unaltered.
            string path = Path.Combine(Path.GetTempPath(), "portal snapshots", "快照 1.jpg");
            Assert.Equal(path, Receive(path));
        }

        [Fact]
        public void PayloadThatIsNotAStringIsRefused()
        {
            Assert.Throws<SerializationException>(() => Receive(Tuple.Create("/tmp/a.jpg")));
        }
    }
}
