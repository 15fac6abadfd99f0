// A small working replacement for the shared-memory IPC library that WebQueryCOM calls, which
// can't be had here. It has only the members WebQueryCOM calls.
//
// Mono's named memory maps are private to one process, so the shared memory named N is the file
// /dev/shm/N, created by the back end and mapped here. Its layout, which the back-end stand-in
// (stubs/BackEndStandIn) uses too:
//   offset 0  Int32  state: 0 free, 1 a client writes its request, 2 request ready, 3 reply ready
//   offset 4  Int32  count of the bytes that follow
//   offset 8  the request, or the reply in its place, up to the end of the file
// One exchange at a time: a client takes the memory from 0 to 1, writes its request and sets 2;
// the back end reads it, writes its reply over it and sets 3; the client reads the reply and sets
// 0. A client that gets no reply in TimeOut ms sets 0 and gives up.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

namespace IPCShareMemory
{
    /// <summary>
    /// Client side of the shared memory that the back end owns.
    /// </summary>
    public class IPCShareMemory : IDisposable
    {
        private const int STATE_FREE = 0;
        private const int STATE_WRITING = 1;
        private const int STATE_REQUEST = 2;
        private const int STATE_REPLY = 3;
        private const int DATA_OFFSET = 8;

        public delegate void OnErrorLogEvent(string ustrALog);

        /// <summary>
        /// Raised with the reason when WriteData fails.
        /// </summary>
        public event OnErrorLogEvent OnErrorLog;

        private MemoryMappedFile mmfFMap;
        private MemoryMappedViewAccessor mvaFView;
        private Int32 intFTimeOut;

        /// <summary>
        /// How long WriteData waits for the memory and for the reply, in ms.
        /// </summary>
        public int TimeOut
        {
            get { return intFTimeOut; }
            set { intFTimeOut = value; }
        }

        /// <summary>
        /// True when Open found and mapped the back end's shared memory.
        /// </summary>
        public bool IsMapping
        {
            get { return mvaFView != null; }
        }

        /// <summary>
        /// Maps the shared memory that the back end created under this name. When there is none,
        /// IsMapping stays false.
        /// </summary>
        public void Open(string ustrAName)
        {
            try
            {
                mmfFMap = MemoryMappedFile.CreateFromFile(Path.Combine("/dev/shm", ustrAName), FileMode.Open, null, 0, MemoryMappedFileAccess.ReadWrite);
                mvaFView = mmfFMap.CreateViewAccessor();
            }
            catch (Exception)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Sends the request and waits at most TimeOut ms for the reply. On failure OnErrorLog is
        /// raised with the reason and false is returned.
        /// </summary>
        public unsafe bool WriteData(byte[] arybytARequest, ref byte[] arybytAReply)
        {
            if (!IsMapping)
            {
                return Fail("Share memory is not mapped.");
            }
            if (arybytARequest.Length > mvaFView.Capacity - DATA_OFFSET)
            {
                return Fail("Request of " + arybytARequest.Length + " bytes does not fit the share memory.");
            }

            byte* pbytView = null;
            mvaFView.SafeMemoryMappedViewHandle.AcquirePointer(ref pbytView);
            try
            {
                int* pintState = (int*)pbytView;
                Stopwatch objWatch = Stopwatch.StartNew();

                while (Interlocked.CompareExchange(ref *pintState, STATE_WRITING, STATE_FREE) != STATE_FREE)
                {
                    if (objWatch.ElapsedMilliseconds >= intFTimeOut)
                    {
                        return Fail("Share memory is busy for " + intFTimeOut + " ms.");
                    }
                    Thread.Sleep(1);
                }

                *(pintState + 1) = arybytARequest.Length;
                Marshal.Copy(arybytARequest, 0, (IntPtr)(pbytView + DATA_OFFSET), arybytARequest.Length);
                Volatile.Write(ref *pintState, STATE_REQUEST);

                while (Volatile.Read(ref *pintState) != STATE_REPLY)
                {
                    if (objWatch.ElapsedMilliseconds >= intFTimeOut)
                    {
                        Volatile.Write(ref *pintState, STATE_FREE);
                        return Fail("No reply in " + intFTimeOut + " ms.");
                    }
                    Thread.Sleep(1);
                }

                arybytAReply = new byte[*(pintState + 1)];
                Marshal.Copy((IntPtr)(pbytView + DATA_OFFSET), arybytAReply, 0, arybytAReply.Length);
                Volatile.Write(ref *pintState, STATE_FREE);
                return true;
            }
            finally
            {
                mvaFView.SafeMemoryMappedViewHandle.ReleasePointer();
            }
        }

        public void Dispose()
        {
            if (mvaFView != null)
            {
                mvaFView.Dispose();
                mvaFView = null;
            }
            if (mmfFMap != null)
            {
                mmfFMap.Dispose();
                mmfFMap = null;
            }
        }

        private bool Fail(string ustrAReason)
        {
            if (OnErrorLog != null)
            {
                OnErrorLog(ustrAReason);
            }
            return false;
        }
    }
}
