/*
 * Tests INIFileReader on BIG5 files in a fresh temporary folder: parsing, lookup by segment, key
 * or both, writing changes to another path, and the error for a malformed line. The helpers write
 * the file and turn the results into sorted text.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using SydaTix;
using Xunit;

namespace BackEnd.Tests
{
    public class INIFileReaderTests : IDisposable
    {
        /// <summary>
        /// A new GUID names the folder, and xUnit builds a class instance for each test, so each
        /// test gets its own folder, which Dispose removes with its files.
        /// </summary>
        private readonly String ustrFDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public INIFileReaderTests()
        {
            Directory.CreateDirectory(ustrFDir);
        }

        public void Dispose()
        {
            Directory.Delete(ustrFDir, true);
        }

        private String WriteBIG5(params String[] arystrALines)
        {
            String ustrPath = Path.Combine(ustrFDir, "settings.ini");
            File.WriteAllBytes(ustrPath, Encoding.GetEncoding("BIG5").GetBytes(String.Join(Environment.NewLine, arystrALines)));
            return ustrPath;
        }

        private static String[] Texts(ArrayList arlAItems)
        {
            // Each item becomes "SEGMENT/key=value" and the list is sorted, so the asserts don't
            // depend on the order in which GetItems returns items.
            return arlAItems.Cast<INIFileItem>().Select(ifiItem => ifiItem.Segment + "/" + ifiItem.Key + "=" + ifiItem.Value).OrderBy(ustrText => ustrText).ToArray();
        }

        private INIFileReader ReadSample()
        {
            // The tests expect lines before any [segment] to go under DEFAULT and segment names to
            // be upper-cased. Spaces around '=' are dropped, and everything after the first '='
            // stays in the value, as the conn line shows.
            INIFileReader objReader = new INIFileReader(WriteBIG5("# 設定檔", "name=首頁", "conn=Server=db;Key=YQ==", "[server]", "mode=正式", "port = 8080", "[client]", "name=客戶端"));
            objReader.ReadFromFile();
            return objReader;
        }

        [Fact]
        public void ReadFromFile_LooksValuesUpBySegmentByKeyAndAcrossSegments()
        {
            INIFileReader objReader = ReadSample();

            Assert.Equal(new[] { "SERVER/mode=正式", "SERVER/port=8080" }, Texts(objReader.GetItems("SERVER", null)));
            Assert.Equal(new[] { "SERVER/port=8080" }, Texts(objReader.GetItems("SERVER", "port")));
            // A null segment or key matches any, so name is found in both CLIENT and DEFAULT.
            Assert.Equal(new[] { "CLIENT/name=客戶端", "DEFAULT/name=首頁" }, Texts(objReader.GetItems(null, "name")));
            Assert.Equal(new[] { "DEFAULT/conn=Server=db;Key=YQ==" }, Texts(objReader.GetItems("DEFAULT", "conn")));
        }

        [Fact]
        public void ReadFromFile_FileOpenForReadingElsewhere_IsRead()
        {
            INIFileReader objReader = new INIFileReader(WriteBIG5("k=v"));

            // The test expects ReadFromFile to succeed while another handle holds the file open
            // with FileShare.Read.
            using (new FileStream(objReader.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                objReader.ReadFromFile();
            }
            Assert.Equal(new[] { "DEFAULT/k=v" }, Texts(objReader.GetItems("DEFAULT", "k")));
        }

        [Fact]
        public void ChangedItems_WrittenToAnotherFilePath_ReadBack()
        {
            INIFileReader objReader = ReadSample();
            String ustrOriginal = objReader.FilePath;

            // AddItem on an existing key replaces its value, so only port=9090 comes back.
            // RemoveItems with a null segment drops name from both DEFAULT and CLIENT, and with a
            // null key it drops all of EXTRA.
            objReader.AddItem("SERVER", "port", "9090");
            objReader.AddItems(new ArrayList { new INIFileItem("CLIENT", "lang", "中文"), new INIFileItem("EXTRA", "k", "v") });
            objReader.RemoveItems(null, "name");
            objReader.RemoveItems("EXTRA", null);
            // Only the copy is written; the original file still reads port=8080 at the end.
            objReader.FilePath = Path.Combine(ustrFDir, "copy.ini");
            objReader.WriteToFile();

            INIFileReader objCopy = new INIFileReader(objReader.FilePath);
            objCopy.ReadFromFile();
            Assert.Equal(new[] { "SERVER/mode=正式", "SERVER/port=9090" }, Texts(objCopy.GetItems("SERVER", null)));
            Assert.Equal(new[] { "CLIENT/lang=中文" }, Texts(objCopy.GetItems("CLIENT", null)));
            Assert.Empty(objCopy.GetItems("EXTRA", null));
            Assert.Empty(objCopy.GetItems(null, "name"));
            Assert.Equal(new[] { "DEFAULT/conn=Server=db;Key=YQ==" }, Texts(objCopy.GetItems("DEFAULT", "conn")));

            INIFileReader objOriginal = new INIFileReader(ustrOriginal);
            objOriginal.ReadFromFile();
            Assert.Equal(new[] { "SERVER/port=8080" }, Texts(objOriginal.GetItems("SERVER", "port")));
        }

        [Fact]
        public void ReadFromFile_LineThatIsNeitherSegmentNorKeyValue_ThrowsWithItsLineNumber()
        {
            INIFileReader objReader = new INIFileReader(WriteBIG5("# comment", "[a]", "k=v", "garbage"));

            Exception exp = Assert.Throws<Exception>(() => objReader.ReadFromFile());
            Assert.EndsWith("line no. : 4", exp.Message);
        }
    }
}
