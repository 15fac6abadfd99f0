/*
 * Drives WebQueryCOM through real exchanges with BackEndStandIn.exe, an echoing back end that the
 * fixture starts once per class on its own shared memory name. The tests cover a round trip,
 * missing memory, no answer, a payload that is not a byte array, and the FillBreakChar and
 * getCheckSum helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using SydaTix;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Starts the back-end stand-in on a shared memory of its own and stops it at the end.
    /// </summary>
    public class BackEndFixture : IDisposable
    {
        /// <summary>
        /// The process ID in the name keeps test runs that go at the same time from sharing one
        /// memory.
        /// </summary>
        public readonly String ustrName = "KGIWEBSM_TEST_" + Process.GetCurrentProcess().Id;
        private readonly Process objFBackEnd;

        public BackEndFixture()
        {
            ProcessStartInfo objStart = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackEndStandIn.exe"), ustrName);
            objStart.UseShellExecute = false;
            objStart.RedirectStandardOutput = true;
            objFBackEnd = Process.Start(objStart);
            // The stand-in prints its first line once the shared memory is there.
            objFBackEnd.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            objFBackEnd.Kill();
            objFBackEnd.WaitForExit();
            // Removes the mapped file in case the killed process did not get to it.
            File.Delete(Path.Combine("/dev/shm", ustrName));
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one BackEndFixture for all tests in this class, so they
    /// share one back end.
    /// </summary>
    public class WebQueryCOMTests : IClassFixture<BackEndFixture>
    {
        private readonly Encoding encFBIG5 = Encoding.GetEncoding("BIG5");
        private readonly BackEndFixture objFBackEnd;

        public WebQueryCOMTests(BackEndFixture objABackEnd)
        {
            objFBackEnd = objABackEnd;
        }

        private WebQueryCOM RoundTrip(byte[] arybytAData)
        {
            WebQueryCOM objQuery = new WebQueryCOM();
            objQuery.MainSMName = objFBackEnd.ustrName;
            byte[] arybytAccount = new byte[22];
            encFBIG5.GetBytes("A123456789").CopyTo(arybytAccount, 0);

            // Asserted here so that tests starting with RoundTrip begin from a successful exchange
            // that left a reply behind.
            Assert.True(objQuery.WriteVariantWaitFor(0, "session", "", "W", 0x102, 0, 0, 0, (UInt32)arybytAData.Length, arybytAccount, "密碼", arybytAData));
            return objQuery;
        }

        private static bool Send(WebQueryCOM objAQuery, object objAData)
        {
            // Sends with no account or password and a data length of 0, leaving each test to
            // choose the payload object.
            return objAQuery.WriteVariantWaitFor(0, "session", "", "W", 0x102, 0, 0, 0, 0, null, null, objAData);
        }

        [Fact]
        public void WriteVariantWaitFor_RoundTrip_KeepsTheReply()
        {
            byte[] arybytData = encFBIG5.GetBytes("股票=2330\t名稱=台積電");

            WebQueryCOM objQuery = RoundTrip(arybytData);

            // The back end echoes the header with error code "0000" followed by the payload, so
            // ResultNo 0 and the same bytes are expected.
            Assert.Equal(0, objQuery.ResultNo);
            Assert.Equal(arybytData, objQuery.ReplyData);
        }

        [Fact]
        public void WriteVariantWaitFor_NoShareMemory_FailsAndClearsTheLastReply()
        {
            WebQueryCOM objQuery = RoundTrip(new byte[] { 1, 2 });
            objQuery.MainSMName = "KGIWEBSM_NONE_" + Process.GetCurrentProcess().Id;

            Assert.False(Send(objQuery, new byte[0]));
            // ReplyData was set by the earlier round trip, and the failure must clear it and set
            // ResultNo to 1.
            Assert.Null(objQuery.ReplyData);
            Assert.Equal(1, objQuery.ResultNo);
        }

        [Fact]
        public void WriteVariantWaitFor_NobodyAnswers_FailsAfterTimeout()
        {
            WebQueryCOM objQuery = RoundTrip(new byte[] { 1, 2 });
            objQuery.MainSMName = "KGIWEBSM_MUTE_" + Process.GetCurrentProcess().Id;
            objQuery.Timeout = 300;
            String ustrPath = Path.Combine("/dev/shm", objQuery.MainSMName);
            // A zeroed 4096-byte file reads as state 0, free, so the client takes it and posts its
            // request, but no process answers.
            File.WriteAllBytes(ustrPath, new byte[4096]);
            try
            {
                Stopwatch objWatch = Stopwatch.StartNew();

                Assert.False(Send(objQuery, new byte[0]));
                Assert.True(objWatch.ElapsedMilliseconds >= 300);
                Assert.Null(objQuery.ReplyData);
                Assert.Equal(1, objQuery.ResultNo);
            }
            finally
            {
                File.Delete(ustrPath);
            }
        }

        [Fact]
        public void WriteVariantWaitFor_PayloadNotByteArray_Fails()
        {
            WebQueryCOM objQuery = new WebQueryCOM();
            objQuery.MainSMName = objFBackEnd.ustrName;

            // The back end is running, so the false here comes from the string payload and not
            // from missing shared memory.
            Assert.False(Send(objQuery, "text"));
        }

        [Fact]
        public void HeaderRules_FillBreakCharCountsBIG5Bytes_CheckSumIsXorOfPayload()
        {
            WebQueryCOM objQuery = new WebQueryCOM();

            String ustrFilled = objQuery.FillBreakChar("台", 8);
            // The one character takes two BIG5 bytes, so six NULs bring the result to 8 bytes
            // rather than 8 characters.
            Assert.Equal("台\0\0\0\0\0\0", ustrFilled);
            Assert.Equal(8, encFBIG5.GetByteCount(ustrFilled));
            // 0x01 XOR 0x03 = 0x02, then XOR 0x10 = 0x12; no bytes gives 0.
            Assert.Equal(0x12, objQuery.getCheckSum(new byte[] { 0x01, 0x03, 0x10 }));
            Assert.Equal(0, objQuery.getCheckSum(new byte[0]));
        }
    }
}
