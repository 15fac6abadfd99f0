/*
 * Sends one request through named shared memory and reads back the reply. WriteVariantWaitFor
 * fills a TKGIHeader with the caller's values, converting the four numeric fields to network byte
 * order, marshals it with StructureToMemory and appends the payload. IPCShareMemory.WriteData is
 * given that buffer and fills the reply through its ref argument, and objRIPCSM_OnRead splits the
 * reply into ReplyData and ResultNo. Those two are reset at the start of every call, and ResultNo
 * stays 1 whenever no reply was parsed. Failures go to the Application event log instead of being
 * thrown to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using PelviRo;

namespace SydaTix
{
    public class WebQueryCOM : IDisposable
    {
        public const string APPLICATIONNAME = "EVTAVIKWebQuery";
        public const string SCRIPTLET = "Scriptlet.TypeLib";
        public const string COMNAME = "SydaTix";

        private System.Text.Encoding encFBIG5;

        private Byte[] arybytFReplyData;

        private Int32 intFTimeOut;

        /// <summary>
        /// Stays 1 whenever no reply header was parsed; a parsed reply replaces it with the number
        /// in the reply's error-code field.
        /// </summary>
        private UInt16 ushiFResultNo = 1;

        /// <summary>
        /// Name passed to IPCShareMemory.Open on every call; it starts as an empty string.
        /// </summary>
        private String ustrFMainSMName = "";

        public WebQueryCOM()
        {
            Initialize();
        }

        public void Dispose()
        {
        }

        public Byte[] ReplyData
        {
            get { return arybytFReplyData; }
        }

        public UInt16 ResultNo
        {
            get { return ushiFResultNo; }
        }

        public String MainSMName
        {
            set { ustrFMainSMName = value; }
            get { return ustrFMainSMName; }
        }

        /// <summary>
        /// Handed to IPCShareMemory.TimeOut on each call; Initialize sets it to
        /// EvtavikConst.EVENTWAITTIMEOUT, 30 * 1000.
        /// </summary>
        public int Timeout 
        {
            get { return intFTimeOut; }
            set { intFTimeOut = value; }
        }

        public void Initialize()
        {
            encFBIG5 = Encoding.GetEncoding("BIG5");
            intFTimeOut = EvtavikConst.EVENTWAITTIMEOUT;
        }

        /// <summary>
        /// Returns true only when the memory was mapped and WriteData succeeded. In that case
        /// ReplyData and ResultNo hold the parsed reply, or null and 1 if parsing failed. Any
        /// exception, such as a non-byte[] objAData, a bad account type or a bad IP part, is logged
        /// and turns into false.
        /// </summary>
        public bool WriteVariantWaitFor(byte ubytASignFlag, string ustrASessionID, string ustrAClientIP
                                       , string ustrAChannel, UInt32 uintAFunctionID, UInt32 uintAScreenID
                                       , Byte bytALanguage, UInt32 uintAHandle, UInt32 uintASize
                                       , Object objAAccount, String ustrAPwd, object objAData)
        {
            Byte[] arybytData = null;

            bool blyResult = false;

            //fot input
            MemoryStream mmsInData = null;

            //for output
            MemoryStream mmsOut = null;

            IPCShareMemory.IPCShareMemory objIPCSM = null;

            //ShareMemoryHeader
            TKGIHeader recHeader;

            Byte[] arybytReply = null;

            // Cleared first, so a failed call leaves no earlier reply behind.
            arybytFReplyData = null;
            ushiFResultNo = 1;

            try
            {
                recHeader = new TKGIHeader();
                mmsInData = new MemoryStream();
                mmsOut = new MemoryStream(Marshal.SizeOf(recHeader));
                // mmsOut has capacity but no content, so Read copies nothing and the header is
                // built from a zero-filled buffer of its marshaled size. PtrToStructure then gives
                // its by-value array fields zeroed arrays, and the password CopyTo below writes
                // into one of them.
                recHeader = (TKGIHeader)memoryToStructure(ref mmsOut, recHeader);

                if (objAData == null)
                {
                    // A null payload becomes an empty array, so the checksum is 0 and nothing is
                    // appended after the header.
                    arybytData = new byte[0];
                }
                else
                {
                    arybytData = (byte[])objAData;
                }

                recHeader.ubytStart = EvtavikConst.EVTAVIK_STARTCODE;
                // The session ID is padded with '\0' up to the field's marshaled size in Big5
                // bytes, so a short ID still fills the whole field.
                recHeader.arychrOTSClientID.abyByte = encFBIG5.GetBytes(FillBreakChar(ustrASessionID, Marshal.SizeOf(recHeader.arychrOTSClientID)));
                recHeader.arychrClientIP.abyByte = GetByteArrayFromIP(ustrAClientIP);
                recHeader.arychrChannel.abyByte = encFBIG5.GetBytes(FillBreakChar(ustrAChannel, Marshal.SizeOf(recHeader.arychrChannel)));
                // Function ID, screen ID, handle and data length are sent big-endian. Example: a
                // function ID of 0x00000102 on a little-endian host is stored with the bytes 00 00
                // 01 02 in memory.
                recHeader.uintFunctionID = (UInt32)IPAddress.HostToNetworkOrder((int)uintAFunctionID);
                recHeader.uintScreenID = (UInt32)IPAddress.HostToNetworkOrder((int)uintAScreenID);
                recHeader.ubytLanguage = bytALanguage;
                recHeader.ubytSignFlag = ubytASignFlag;
                recHeader.uintHandle = (UInt32)IPAddress.HostToNetworkOrder((int)uintAHandle);
                // The length field carries uintASize, not the length of objAData; objRIPCSM_OnRead
                // reads the reply's length field back the same way.
                recHeader.uintDataLen = (UInt32)IPAddress.HostToNetworkOrder((int)uintASize);
                // XOR of every payload byte, with the header left out. Example: data 01 02 04
                // gives 0x07.
                recHeader.ubytCheckSum = getCheckSum(arybytData);

                // An empty string counts as no account, and any other value that is not a byte[]
                // makes the cast throw.
                if (objAAccount != null && !"".Equals(objAAccount))
                {
                    recHeader.arychrAcno.abyByte = (Byte[])objAAccount;
                }
                if (ustrAPwd != null)
                {
                    // The Big5 bytes overwrite the start of the existing array and the rest stays
                    // zero. A password longer than the field throws, so the call returns false.
                    encFBIG5.GetBytes(ustrAPwd).CopyTo(recHeader.arychrPWD.abyByte, 0);
                }

                recHeader.uintDISClientID = 0;
                recHeader.uintHostIP = 0;
                recHeader.arychrErrorCode.abyByte = encFBIG5.GetBytes(FillBreakChar("", Marshal.SizeOf(recHeader.arychrErrorCode)));
                recHeader.arychrGUID.abyByte = encFBIG5.GetBytes(FillBreakChar("", Marshal.SizeOf(recHeader.arychrGUID)));
                recHeader.arychrReserve.abyByte = encFBIG5.GetBytes(FillBreakChar("", Marshal.SizeOf(recHeader.arychrReserve)));
                recHeader.ubytPermission = 0;

                //Date
                recHeader.recDateTime.struDate.ushtYear = 0;
                recHeader.recDateTime.struDate.bytMon = 0;
                recHeader.recDateTime.struDate.bytDay = 0;

                //Time						
                recHeader.recDateTime.struTime.bytHour = 0;
                recHeader.recDateTime.struTime.bytMin = 0;
                recHeader.recDateTime.struTime.bytSec = 0;
                recHeader.recDateTime.struTime.ushtMSec = 0;

                StructureToMemory(ref mmsInData, recHeader);

                mmsInData.Write(arybytData, 0, arybytData.Length);


                objIPCSM = new IPCShareMemory.IPCShareMemory();

                objIPCSM.TimeOut = intFTimeOut;
                // Errors reported by the shared-memory object are logged and also clear ReplyData
                // and set ResultNo back to 1.
                objIPCSM.OnErrorLog += new IPCShareMemory.IPCShareMemory.OnErrorLogEvent(objRIPCSM_OnErrorLog);
                
                objIPCSM.Open(ustrFMainSMName);

                // If the named memory cannot be mapped, this is logged and false is returned.
                if (objIPCSM.IsMapping)
                {
                    blyResult = objIPCSM.WriteData(mmsInData.ToArray(), ref arybytReply);
                    if (blyResult)
                    {
                        objRIPCSM_OnRead(arybytReply);
                    }
                    else
                    {
                        // The function ID is logged as eight hex digits, so 258 appears as
                        // 00000102.
                        WriteEventLog(COMNAME, ustrASessionID + ",Receive failed," + String.Format("{0:X8}", uintAFunctionID));
                    }
                }
                else
                {
                    WriteEventLog(COMNAME, ustrASessionID + ",Can not mapping Share Memory." + String.Format("{0:X8}", uintAFunctionID));
                }
            }
            catch (Exception exp)
            {
                // Every failure inside the try ends as false with the exception text logged, and
                // the finally block still releases the shared memory and both streams.
                WriteEventLog(COMNAME, exp.ToString());
                return false;
            }
            finally
            {
                //Free
                try
                {
                    if (objIPCSM != null)
                    {
                        objIPCSM.Dispose();
                        objIPCSM = null;
                    }

                    if (mmsInData != null)
                    {
                        mmsInData.Close();
                        mmsInData = null;
                    }

                    if (mmsOut != null)
                    {
                        mmsOut.Close();
                        mmsOut = null;
                    }
                }
                catch (Exception exp)
                {
                    WriteEventLog(COMNAME, "Free mem,Msg=" + exp.ToString());
                }
            }
            return blyResult;
        }

        private void objRIPCSM_OnErrorLog(string ustrALog)
        {
            // The entry starts with the local time as HH:mm:ss. followed by three-digit
            // milliseconds, for example 14:05:09.007.
            WriteEventLog(COMNAME, DateTime.Now.ToString("HH:mm:ss.") + String.Format("{0:d3}", DateTime.Now.Millisecond) + ">OnLog：" + ustrALog, EventLogEntryType.Error);

            arybytFReplyData = null;
            ushiFResultNo = 1;
        }

        private void objRIPCSM_OnMsgLog(string ustrALog)
        {
            WriteEventLog(COMNAME, DateTime.Now.ToString("HH:mm:ss.") + String.Format("{0:d3}", DateTime.Now.Millisecond) + ">OnLog：" + ustrALog, EventLogEntryType.Information);
        }

        /// <summary>
        /// Reads the reply header from the start of the buffer, then takes as many data bytes as
        /// its big-endian length field says, so a field of 00 00 00 20 yields a 32-byte ReplyData.
        /// If fewer bytes follow, Read copies what is there and the rest of the array stays zero.
        /// The error-code field is decoded as Big5 text and parsed as a UInt16. Text that is not a
        /// number in range, or a negative length, throws, which leaves ReplyData null and ResultNo
        /// 1.
        /// </summary>
        private void objRIPCSM_OnRead(byte[] arybytAData)
        {
            Byte[] arybytData = null;
            Byte[] arybytResult = null;
            Int32 intDataLen = 0;

            MemoryStream mmsAData = null;

            try
            {
                TKGIHeader recHeader = new TKGIHeader();

                mmsAData = new MemoryStream();

                mmsAData.Write(arybytAData, 0, arybytAData.Length);
                mmsAData.Position = 0;
                recHeader = (TKGIHeader)memoryToStructure(ref mmsAData, recHeader);

                arybytResult = recHeader.arychrErrorCode.abyByte;
                intDataLen = IPAddress.NetworkToHostOrder((int)recHeader.uintDataLen);
                arybytData = new Byte[intDataLen];

                mmsAData.Read(arybytData, 0, arybytData.Length);

                arybytFReplyData = arybytData;
                ushiFResultNo = Convert.ToUInt16(encFBIG5.GetString(arybytResult));
            }
            catch (Exception exp)
            {
                arybytFReplyData = null;
                ushiFResultNo = 1;

                WriteEventLog(COMNAME, "OnRead：" + exp.ToString());
            }
            finally
            {
                if (mmsAData != null)
                {
                    mmsAData.Close();
                    mmsAData = null;
                }
            }
        }

        private Byte[] GetUniqueKey()
        {
            return Guid.NewGuid().ToByteArray();
        }
        
        /// <summary>
        /// Always returns 16 bytes. Text with exactly four dot-separated parts has each part parsed
        /// as a decimal number into bytes 0 to 3, and bytes 4 to 15 stay zero. Empty text or any
        /// other number of parts gives all zeros, and a part that is not a number or falls outside
        /// 0 to 255 throws.
        /// </summary>
        private Byte[] GetByteArrayFromIP(String ustrAIPAddress)
        {
            String[] ustrRAry = null;
            Byte[] arybytResult = new byte[16];
            Int32 intI;

            try
            {
                if (String.IsNullOrEmpty(ustrAIPAddress))
                {
                    return arybytResult;
                }

                ustrRAry = ustrAIPAddress.Split(new char[] { '.' });

                if(ustrRAry == null || ustrRAry.Length != 4)
                {
                    return arybytResult;
                }

                for (intI = 0; intI < arybytResult.Length; ++intI)
                {
                    if (intI < ustrRAry.Length)
                    {
                        arybytResult[intI] = Convert.ToByte(Convert.ToInt32(ustrRAry[intI]));
                    }
                    else
                    {
                        arybytResult[intI] = 0;
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return arybytResult;
        }

        /// <summary>
        /// Returns 0 when the text is null, not a number or outside 0 to 255, so "300" gives 0.
        /// </summary>
        private Byte CallTryParse(String stringToConvert)
        {
            byte returnValue;
            if (!byte.TryParse(stringToConvert, out returnValue))
            {
                returnValue = 0;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads Marshal.SizeOf bytes from the stream's current position, which advances it, and
        /// builds a new struct of the argument's type; the argument only supplies the type and
        /// size. The buffer is pinned so its address stays fixed while PtrToStructure copies from
        /// it. If the stream ends early, the missing bytes are zeros.
        /// </summary>
        public Object memoryToStructure(ref MemoryStream mmsAOutData, Object objAStruct)
        {
            Object objResult = null;
            Byte[] aryByte = new Byte[Marshal.SizeOf(objAStruct)];

            mmsAOutData.Read(aryByte, 0, Marshal.SizeOf(objAStruct));
            GCHandle gcHandle = GCHandle.Alloc(aryByte, GCHandleType.Pinned);

            objResult = Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), objAStruct.GetType());
            gcHandle.Free();

            return objResult;
        }

        /// <summary>
        /// Appends the struct's marshaled bytes at the stream's current position. fDeleteOld is
        /// false because the target is a fresh array that holds nothing to release.
        /// </summary>
        public void StructureToMemory(ref MemoryStream mmsAOutData, Object objAStruct)
        {
            Byte[] aryByte = new Byte[Marshal.SizeOf(objAStruct)];

            GCHandle gcHandle = GCHandle.Alloc(aryByte, GCHandleType.Pinned);
            Marshal.StructureToPtr(objAStruct, gcHandle.AddrOfPinnedObject(), false);
            gcHandle.Free();

            mmsAOutData.Write(aryByte, 0, aryByte.Length);
        }

        /// <summary>
        /// Writes one entry with event ID 9001 under the given source name in the Application log.
        /// Any exception is swallowed, so logging never raises to the caller.
        /// </summary>
        public void WriteEventLog(String ustrAComName, String ustrAExcetion, EventLogEntryType type = EventLogEntryType.Error)
        {
            EventLog myLog = null;

            try
            {
                myLog = new EventLog("Application");
                myLog.Source = ustrAComName;
                myLog.WriteEntry(ustrAExcetion, type, 9001);
            }
            catch
            {
            }
            finally
            {
                if (myLog != null)
                {
                    myLog.Close();
                    myLog.Dispose();
                    myLog = null;
                }
            }
        }

        public Byte getCheckSum(Byte[] arybytAData)
        {
            Byte bytCheckSum = 0;
            for (int intI = 0; intI < arybytAData.Length; intI++)
            {
                bytCheckSum = (Byte)(bytCheckSum ^ arybytAData[intI]);
            }
            return bytCheckSum;
        }
        /// <summary>
        /// 根據byte數量所限制的數量,自動補足'\0'
        /// </summary>
        public string FillBreakChar(string strData, int intLen)
        {
            // Length is counted in Big5 bytes, so a double-byte character uses two. Example: "AB"
            // with intLen 5 gains three '\0' and encodes to 5 bytes. A string already at or over
            // intLen bytes is returned unchanged.
            System.Text.Encoding myenc = System.Text.Encoding.GetEncoding("Big5");
            int count = myenc.GetByteCount(strData);
            if (count < intLen)
            {
                StringBuilder sb = new StringBuilder(strData);
                sb.Append('\0', intLen - count);
                return sb.ToString();
            }
            else
                return strData;
        }
    }
}
