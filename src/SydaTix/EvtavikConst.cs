namespace SydaTix
{
    /// <summary>
    /// 公用程式結構
    /// </summary>
    public class EvtavikConst
    {
        /// <summary>
        /// First byte of every header. The back end presumably uses it to recognise a frame.
        /// </summary>
        public const byte EVTAVIK_STARTCODE = 0x1B;				   // start code

        public const string MAINSMNAME = "KGIWEBSM";       // main share memory name
        /// <summary>
        /// 30 * 1000 = 30000 ms. This is the default WebQueryCOM.Timeout.
        /// </summary>
        public const int EVENTWAITTIMEOUT = 30 * 1000;
    }
}
