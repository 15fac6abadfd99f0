// A stand-in for the back-end service, which can't be had here. It creates the shared memory
// named on its command line (default KGIWEBSM) as the file /dev/shm/NAME, with the layout that
// stubs/IPCShareMemory/IPCShareMemory.cs describes, and answers every request until Ctrl-C or
// kill stops it; then it removes the file. Its reply is the request's own TKGIHeader with the
// error code "0000", followed by the request's DataLen payload bytes: an echo.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;
using PelviRo;

namespace BackEndStandIn
{
    public class Program
    {
        private const int STATE_REQUEST = 2;
        private const int STATE_REPLY = 3;
        private const int DATA_OFFSET = 8;
        private const int MAP_SIZE = 1 << 20;

        public static unsafe void Main(string[] arystrAArgs)
        {
            String ustrName = arystrAArgs.Length > 0 ? arystrAArgs[0] : "KGIWEBSM";
            String ustrPath = Path.Combine("/dev/shm", ustrName);

            UnixSignal[] arysigStop = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };

            using (MemoryMappedFile mmfMap = MemoryMappedFile.CreateFromFile(ustrPath, FileMode.Create, null, MAP_SIZE))
            using (MemoryMappedViewAccessor mvaView = mmfMap.CreateViewAccessor())
            {
                byte* pbytView = null;
                mvaView.SafeMemoryMappedViewHandle.AcquirePointer(ref pbytView);
                int* pintState = (int*)pbytView;

                Console.WriteLine("Back-end stand-in answers on " + ustrName);
                while (!arysigStop[0].IsSet && !arysigStop[1].IsSet)
                {
                    if (Volatile.Read(ref *pintState) != STATE_REQUEST)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    byte[] arybytRequest = new byte[*(pintState + 1)];
                    Marshal.Copy((IntPtr)(pbytView + DATA_OFFSET), arybytRequest, 0, arybytRequest.Length);

                    byte[] arybytReply = Answer(arybytRequest);

                    *(pintState + 1) = arybytReply.Length;
                    Marshal.Copy(arybytReply, 0, (IntPtr)(pbytView + DATA_OFFSET), arybytReply.Length);
                    Interlocked.CompareExchange(ref *pintState, STATE_REPLY, STATE_REQUEST);
                }
                mvaView.SafeMemoryMappedViewHandle.ReleasePointer();
            }
            File.Delete(ustrPath);
        }

        /// <summary>
        /// The request's header with the error code "0000", then as many of the payload bytes
        /// that came in as its DataLen says.
        /// </summary>
        private static byte[] Answer(byte[] arybytARequest)
        {
            int intHeaderSize = Marshal.SizeOf(typeof(TKGIHeader));
            GCHandle gcHandle = GCHandle.Alloc(arybytARequest, GCHandleType.Pinned);
            TKGIHeader recHeader = (TKGIHeader)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(TKGIHeader));
            gcHandle.Free();

            recHeader.arychrErrorCode.abyByte = Encoding.ASCII.GetBytes("0000");
            int intDataLen = Math.Min(IPAddress.NetworkToHostOrder((int)recHeader.uintDataLen), arybytARequest.Length - intHeaderSize);

            byte[] arybytReply = new byte[intHeaderSize + intDataLen];
            gcHandle = GCHandle.Alloc(arybytReply, GCHandleType.Pinned);
            Marshal.StructureToPtr(recHeader, gcHandle.AddrOfPinnedObject(), false);
            gcHandle.Free();
            Array.Copy(arybytARequest, intHeaderSize, arybytReply, intHeaderSize, intDataLen);
            return arybytReply;
        }
    }
}
