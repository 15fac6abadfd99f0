using System.Runtime.InteropServices;

namespace PelviRo
{
    /// <summary>
    /// 18Pi程式間認證基本傳送結構
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HeaderStruct
    {
        /// <summary>
        /// Marshals as exactly one byte, through TByte's one-element array.
        /// </summary>
        public TByte abyStart;			// Start Code,固定為0x1B
        public int intSocketID;		// client socket ID
        public int intThreadID;		// client thread ID
        public TByte4 abyClientIP;		// Client IP Address
        public TByte4 abyHostIP;		// CAS IP => sava for NCAS
        public TByte22 abyAccount;	// account
        public TByte20 abyPassword;	// password
        public TByte abyChannel;		// channel type
        public TKGIDateTime EVTAVIKDateTime;// send time
        public TByte abyFlag;			// Sign Flag
        public TByte4 abyFunctionID;	// function ID
        public int intScreenID;		// Screen ID
        public TByte16 abyGUID;		// concurrent key
        public TByte4 abyResultNo;		// Return Code
        public int intDataLen;		// Data Size
        public TByte10 abyReserve;		// Reserve
        /// <summary>
        /// One-byte check sum placed after the reserve bytes.
        /// </summary>
        public TByte abyCheckNum;		//Check Sum
    }
}
