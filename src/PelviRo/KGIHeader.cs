using System;
using System.Runtime.InteropServices;

namespace PelviRo
{
    /// <summary>
    /// Date part of TKGIDateTime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TKGIDate
    {
        public UInt16 ushtYear;		// year
        public byte bytMon;			// month
        public byte bytDay;			// day
    }

    /// <summary>
    /// Time part of TKGIDateTime.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TKGITime
    {
        public byte bytHour;			// hour
        public byte bytMin;			// minute
        public byte bytSec;			// second
        public UInt16 ushtMSec;		// millisecond
    }

    /// <summary>
    /// Send time of a header: the date, then the time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TKGIDateTime
    {
        public TKGIDate struDate;		// date
        public TKGITime struTime;		// time
    }

    /// <summary>
    /// Header put before the payload of every query to the back end and of every reply. The
    /// fields follow HeaderStruct's order and sizes where the two have the same field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TKGIHeader
    {
        public byte ubytStart;			// Start Code,固定為0x1B
        public UInt32 uintDISClientID;	// client ID
        public TByte24 arychrOTSClientID;	// session ID
        public TByte4 arychrClientIP;	// Client IP Address
        public UInt32 uintHostIP;		// host IP
        public TByte22 arychrAcno;		// account
        public TByte20 arychrPWD;		// password
        public TByte arychrChannel;		// channel type
        public TKGIDateTime recDateTime;	// send time
        public byte ubytSignFlag;		// Sign Flag
        public UInt32 uintFunctionID;	// function ID
        public UInt32 uintScreenID;		// Screen ID
        public UInt32 uintHandle;		// handle
        public byte ubytLanguage;		// language
        public byte ubytPermission;		// permission
        public TByte16 arychrGUID;		// concurrent key
        public TByte4 arychrErrorCode;	// Return Code, decimal digits
        public UInt32 uintDataLen;		// Data Size
        public TByte10 arychrReserve;	// Reserve
        public byte ubytCheckSum;		// Check Sum
    }
}
