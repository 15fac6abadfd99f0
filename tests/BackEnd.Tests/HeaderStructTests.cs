/*
 * Checks that WebQueryCOM packs a HeaderStruct into a byte image with no padding, and that
 * memoryToStructure reads that image back into the same field values.
 */
using System;
using System.IO;
using PelviRo;
using SydaTix;
using Xunit;

namespace BackEnd.Tests
{
    public class HeaderStructTests
    {
        /// <summary>
        /// Builds an array of intACount bytes that are all zero except the first, so each
        /// fixed-size field gets an array of exactly its length and a known first byte to look for
        /// in the image.
        /// </summary>
        private static byte[] Bytes(int intACount, byte bytAFirst)
        {
            byte[] arybytResult = new byte[intACount];
            arybytResult[0] = bytAFirst;
            return arybytResult;
        }

        [Fact]
        public void StructureToMemory_PacksTheExactImage_AndMemoryToStructureReadsItBack()
        {
            WebQueryCOM objQuery = new WebQueryCOM();
            HeaderStruct recHeader = new HeaderStruct();
            recHeader.abyStart.abyByte = Bytes(1, EvtavikConst.EVTAVIK_STARTCODE);
            recHeader.intSocketID = 7;
            recHeader.intThreadID = 8;
            recHeader.abyClientIP.abyByte = Bytes(4, 127);
            recHeader.abyHostIP.abyByte = Bytes(4, 10);
            recHeader.abyAccount.abyByte = Bytes(22, (byte)'A');
            recHeader.abyPassword.abyByte = Bytes(20, (byte)'P');
            recHeader.abyChannel.abyByte = Bytes(1, (byte)'W');
            // Year 2026 and millisecond 999 are both above 255, so they only read back right if
            // both bytes of each two-byte field are written and read in place.
            recHeader.EVTAVIKDateTime.struDate.ushtYear = 2026;
            recHeader.EVTAVIKDateTime.struDate.bytMon = 12;
            recHeader.EVTAVIKDateTime.struTime.ushtMSec = 999;
            recHeader.abyFlag.abyByte = Bytes(1, 1);
            recHeader.abyFunctionID.abyByte = Bytes(4, 2);
            recHeader.intScreenID = 9;
            recHeader.abyGUID.abyByte = Bytes(16, 3);
            recHeader.abyResultNo.abyByte = Bytes(4, (byte)'0');
            recHeader.intDataLen = 5;
            recHeader.abyReserve.abyByte = Bytes(10, 4);
            recHeader.abyCheckNum.abyByte = Bytes(1, 0x5A);

            MemoryStream mmsImage = new MemoryStream();
            objQuery.StructureToMemory(ref mmsImage, recHeader);
            byte[] arybytImage = mmsImage.ToArray();

            // 1 + 4 + 4 + 4 + 4 + 22 + 20 + 1 + (4 + 5) + 1 + 4 + 4 + 16 + 4 + 4 + 10 + 1
            Assert.Equal(113, arybytImage.Length);
            Assert.Equal(EvtavikConst.EVTAVIK_STARTCODE, arybytImage[0]);
            // The account starts at offset 17, after the start byte and four four-byte fields (1 +
            // 4 * 4); the check sum is the last byte, at 112.
            Assert.Equal((byte)'A', arybytImage[17]);
            Assert.Equal(0x5A, arybytImage[112]);

            // Rewinds the stream so memoryToStructure reads from the first byte rather than from
            // where writing ended.
            mmsImage.Position = 0;
            HeaderStruct recBack = (HeaderStruct)objQuery.memoryToStructure(ref mmsImage, new HeaderStruct());
            Assert.Equal(8, recBack.intThreadID);
            Assert.Equal(recHeader.abyAccount.abyByte, recBack.abyAccount.abyByte);
            Assert.Equal(2026, recBack.EVTAVIKDateTime.struDate.ushtYear);
            Assert.Equal(999, recBack.EVTAVIKDateTime.struTime.ushtMSec);
            Assert.Equal(5, recBack.intDataLen);
            Assert.Equal(recHeader.abyReserve.abyByte, recBack.abyReserve.abyByte);
        }
    }
}
