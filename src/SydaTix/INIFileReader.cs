/*
 * Keeps an INI-style file in memory as a two-level map from segment name to key to value, and
 * moves it between that map and disk in a chosen text encoding, Big5 by default. ReadFromFile
 * fills the map through ReadByLines and Read, merging into whatever is already held. AddItem,
 * GetItems and RemoveItems edit or query the map, and WriteToFile rebuilds the whole text and
 * overwrites the file through Write. Every added key and value is trimmed, and segment names read
 * from the file are upper-cased, while lookups compare names exactly as given. INIFileItem carries
 * one segment, key and value triple in and out.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;

namespace SydaTix
{
    public class INIFileReader
    {
        /// <summary>
        /// Chunk size for Read's copy loop, so a file of any length is read in pieces of at most
        /// 4096 bytes.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Segment given to key lines that come before any [segment] header and to items added with
        /// a null segment.
        /// </summary>
        public const String DEFAULT_SEGMENT = "DEFAULT";

        private String ustrFFilePath;

        public String FilePath
        {
            get { return ustrFFilePath; }
            set { ustrFFilePath = value; }
        }

        /// <summary>
        /// Name passed to System.Text.Encoding.GetEncoding by both Read and Write, so the file is
        /// decoded and re-encoded with the same code page.
        /// </summary>
        private String ustrFEncoding = "BIG5";

        public String Encoding
        {
            get { return ustrFEncoding; }
            set { ustrFEncoding = value; }
        }

        /// <summary>
        /// Maps a segment name to its key/value map. Keys compare case-sensitively, and
        /// ReadFromFile upper-cases segment names, so a segment read from [Main] is found only
        /// under "MAIN".
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> dctFFileContent = new Dictionary<string, Dictionary<string, String>>();

        public INIFileReader(String ustrAFilePath) 
        {
            ustrFFilePath = ustrAFilePath;
        }

        /// <summary>
        /// Parses the file line by line, trimming each line first. Blank lines and lines starting
        /// with # are skipped, [name] lines switch the current segment, and name=value lines go to
        /// AddItem. Existing content is not cleared first, so a key that repeats, in the file or
        /// from an earlier read, ends up with the last value seen. Any other line throws, and the
        /// lines before it stay stored.
        /// </summary>
        public void ReadFromFile()
        {
            String[] ustrData = null;

            try
            {
                ustrData = ReadByLines(FilePath);

                if (ustrData != null && ustrData.Length > 0)
                {
                    String ustrSegment = null;

                    for (int intI = 0; intI < ustrData.Length; intI++)
                    {
                        String ustrLine = ustrData[intI].Trim();

                        if (!String.IsNullOrEmpty(ustrLine) && !ustrLine.StartsWith("#")) //comment
                        {
                            if (ustrLine.StartsWith("[") && ustrLine.EndsWith("]"))
                            {
                                // Every bracket is removed, not only the outer pair, so "[ a]b ]"
                                // becomes segment "AB".
                                ustrSegment = ustrLine.Replace("[", "").Replace("]", "").Trim().ToUpper();
                            }
                            else if (ustrLine.IndexOf("=") != -1) //is key and value
                            {
                                // The line is split on its first '=' only, so "k=a=b" stores
                                // "a=b". "k=" stores an empty value, which AddItem accepts.
                                String[] ustrKeyValue = ustrLine.Split(new Char[] { '=' }, 2);

                                if (ustrSegment == null)
                                {
                                    ustrSegment = DEFAULT_SEGMENT;
                                }
                                AddItem(ustrSegment, ustrKeyValue[0], ustrKeyValue[1]);
                            }
                            else //format error!
                            {
                                // The reported number counts entries of the split text.
                                // ReadByLines drops empty lines, so the number can be smaller than
                                // the line's position in the file.
                                throw new Exception("File format error , line no. : " + (intI+1));
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Rebuilds the file text from the map: each segment as a [name] line followed by its
        /// key=value lines, joined with Environment.NewLine. # comments and the original layout are
        /// not kept. When the map is empty nothing is written, so the file on disk is left as it
        /// was rather than emptied.
        /// </summary>
        public void WriteToFile()
        {
            String ustrContent = "";

            try
            {
                if (dctFFileContent != null && dctFFileContent.Count > 0)
                {
                    foreach (KeyValuePair<String, Dictionary<String, String>> kvpSegment in dctFFileContent)
                    {
                        String ustrSegment = null;
                        Dictionary<String, String> dctKeyValue = null;

                        ustrSegment = kvpSegment.Key;
                        ustrContent = ustrContent + "[" + ustrSegment + "]" + Environment.NewLine;

                        dctKeyValue = kvpSegment.Value;

                        foreach (KeyValuePair<String, String> kvpKeyValue in dctKeyValue)
                        {
                            ustrContent = ustrContent + kvpKeyValue.Key + "=" + kvpKeyValue.Value + Environment.NewLine;
                        }
                    }
                }

                if (ustrContent != null && !"".Equals(ustrContent))
                {
                    Write(ustrContent);
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Each element must be an INIFileItem; any other type makes the cast throw after the
        /// earlier elements have been added. Null elements are skipped by AddItem.
        /// </summary>
        public void AddItems(ArrayList arlAItmes)
        {
            if(arlAItmes != null)
            {
                for(int intI = 0 ; intI < arlAItmes.Count; intI ++)
                {
                    INIFileItem ifiTmp = (INIFileItem)arlAItmes[intI];

                    AddItem(ifiTmp);
                }
            }
        }

        public void AddItem(INIFileItem ifiAItem)
        {
            if (ifiAItem != null)
            {
                AddItem(ifiAItem.Segment, ifiAItem.Key, ifiAItem.Value);
            }
        }

        /// <summary>
        /// Inserts or replaces one value. A key already present in the segment is removed and added
        /// again with the new value, so a segment never holds the same key twice. The segment name
        /// itself is neither trimmed nor upper-cased. Example: adding (null, " port ", " 80 ")
        /// stores "port" = "80" under DEFAULT.
        /// </summary>
        public void AddItem(String ustrASegment, String ustrAKey, String ustrAValue)
        {
            if (ustrAKey == null || ustrAValue == null)
            {
                throw new Exception("Key and Value can not be null.");
            }

            //segment
            if (ustrASegment == null)
            {
                ustrASegment = DEFAULT_SEGMENT;
            }

            ustrAKey = ustrAKey.Trim();
            ustrAValue = ustrAValue.Trim();

            if (dctFFileContent.ContainsKey(ustrASegment))
            {
                Dictionary<String, String> dctTmp = dctFFileContent[ustrASegment];

                dctFFileContent.Remove(ustrASegment);

                if (dctTmp.ContainsKey(ustrAKey))
                {
                    dctTmp.Remove(ustrAKey);
                }

                dctTmp.Add(ustrAKey, ustrAValue);

                dctFFileContent.Add(ustrASegment, dctTmp);
            }
            else
            {
                Dictionary<String, String> dctTmp = new Dictionary<string, string>();
                dctTmp.Add(ustrAKey, ustrAValue);

                dctFFileContent.Add(ustrASegment, dctTmp);
            }
        }

        /// <summary>
        /// Returns a new list of INIFileItem copies and never null. With a segment only, it returns
        /// every key of that segment; with a segment and a key, at most one item. With a key only,
        /// it returns one item per segment that holds that key, so "port" under both DEFAULT and
        /// MAIN gives two items. Both null, or an unknown segment or key, give an empty list.
        /// </summary>
        public ArrayList GetItems(String ustrASegment, String ustrAKey)
        {
            ArrayList arlTmp = new ArrayList();

            if (ustrASegment != null && ustrAKey == null) 
            {
                if (dctFFileContent != null && dctFFileContent.ContainsKey(ustrASegment))
                {
                    Dictionary<String, String> dctTmp = dctFFileContent[ustrASegment];

                    foreach (KeyValuePair<String, String> kvpKeyValue in dctTmp)
                    {
                        INIFileItem ifiItem = new INIFileItem();
                        ifiItem.Segment = ustrASegment;
                        ifiItem.Key = kvpKeyValue.Key;
                        ifiItem.Value = kvpKeyValue.Value;

                        arlTmp.Add(ifiItem);
                    }
                }
            }
            else if (ustrASegment != null && ustrAKey != null)
            {
                if (dctFFileContent != null && dctFFileContent.ContainsKey(ustrASegment))
                {
                    Dictionary<String, String> dctTmp = dctFFileContent[ustrASegment];

                    if (dctTmp != null && dctTmp.ContainsKey(ustrAKey))
                    {
                        String ustrValue = dctTmp[ustrAKey];

                        INIFileItem ifiItem = new INIFileItem();
                        ifiItem.Segment = ustrASegment;
                        ifiItem.Key = ustrAKey;
                        ifiItem.Value = ustrValue;

                        arlTmp.Add(ifiItem);
                    }
                }
            }
            else if (ustrASegment == null && ustrAKey != null)
            {
                if (dctFFileContent != null && dctFFileContent.Count > 0)
                {
                    foreach (KeyValuePair<String, Dictionary<String, String>> kvpSegment in dctFFileContent)
                    {
                        String ustrSegment = null;
                        Dictionary<String, String> dctKeyValue = null;

                        ustrSegment = kvpSegment.Key;

                        dctKeyValue = kvpSegment.Value;

                        if (dctKeyValue != null && dctKeyValue.ContainsKey(ustrAKey))
                        {
                            String ustrValue = dctKeyValue[ustrAKey];

                            INIFileItem ifiItem = new INIFileItem();
                            ifiItem.Segment = ustrSegment;
                            ifiItem.Key = ustrAKey;
                            ifiItem.Value = ustrValue;

                            arlTmp.Add(ifiItem);
                        }
                    }
                }
            }
            return arlTmp;
        }

        /// <summary>
        /// Follows the same argument pattern as GetItems. A segment alone drops the whole segment,
        /// a segment and key drop one key, a key alone drops that key from every segment, and both
        /// null do nothing. Removing a segment's last key leaves the segment in place, so
        /// WriteToFile still writes its empty [name] header.
        /// </summary>
        public void RemoveItems(String ustrASegment, String ustrAKey)
        {
            if (ustrASegment == null && ustrAKey == null)
            {
                return;
            }

            if (ustrASegment != null && ustrAKey == null)
            {
                dctFFileContent.Remove(ustrASegment);
                return;
            }

            if (ustrASegment != null && ustrAKey != null)
            {
                if (!dctFFileContent.ContainsKey(ustrASegment))
                {
                    return;
                }

                Dictionary<String, String> dctTmp = dctFFileContent[ustrASegment];

                if (dctTmp != null && dctTmp.ContainsKey(ustrAKey))
                {
                    dctTmp.Remove(ustrAKey);
                }
            }
            else if(ustrASegment == null && ustrAKey != null)
            {
                if (dctFFileContent != null && dctFFileContent.Count > 0)
                {
                    foreach (KeyValuePair<String, Dictionary<String, String>> kvpSegment in dctFFileContent)
                    {
                        Dictionary<String, String> dctKeyValue = null;

                        dctKeyValue = kvpSegment.Value;


                        if (dctKeyValue != null && dctKeyValue.ContainsKey(ustrAKey))
                        {
                            dctKeyValue.Remove(ustrAKey);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Empties the map in place and keeps the same dictionary object.
        /// </summary>
        private void ClearStructContent()
        {
            if (dctFFileContent != null)
            {
                dctFFileContent.Clear();
            }
        }

        /// <summary>
        /// Turns the decoded file text into lines. RemoveEmptyEntries drops empty lines here, but a
        /// line of only spaces is kept and later discarded by ReadFromFile's trim check.
        /// </summary>
        private String[] ReadByLines(String ustrAFileName)
        {
            String ustrOutData = null;
            String[] ustrRowData = null;

            try
            {
                ustrOutData = Read(ustrAFileName);


                // Splits on "\r\n" and on bare "\n", whatever Environment.NewLine is.
                ustrRowData = ustrOutData.Split(new String[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            }
            catch (Exception exp)
            {
                throw exp;
            }
            return ustrRowData;
        }

        /// <summary>
        /// Loads the whole file as bytes into a MemoryStream, then decodes them in one step with
        /// the Encoding property. Decoding at the end, not chunk by chunk, keeps intact a two-byte
        /// Big5 character that straddles a 4096-byte boundary. A missing file or an unknown
        /// encoding name throws to the caller, and the finally block closes both streams either
        /// way.
        /// </summary>
        private String Read(String ustrAFileName)
        {
            Int32 intByteCount = 0;
            Byte[] arybytContents = null;
            String ustrData = null;
            FileStream fskRead = null;
            MemoryStream mstContent = null;

            try
            {
                arybytContents = new Byte[BUFFER_SIZE];
                mstContent = new MemoryStream();

                // Read access only, so a read-only file, or one another process has open for
                // reading, can be read.
                fskRead = new FileStream(ustrAFileName, FileMode.Open, FileAccess.Read);

                // FileStream.Read returns 0 only at end of file, so the loop copies exactly the
                // file's length into mstContent.
                while ((intByteCount = fskRead.Read(arybytContents, 0, arybytContents.Length)) > 0)
                {
                    mstContent.Write(arybytContents, 0, intByteCount);
                }

                ustrData = System.Text.Encoding.GetEncoding(Encoding).GetString(mstContent.ToArray());
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (fskRead != null)
                {
                    fskRead.Close();
                    fskRead = null;
                }

                if (mstContent != null)
                {
                    mstContent.Close();
                    mstContent = null;
                }
            }

            return ustrData;
        }

        private void Write(String ustrAData)
        {
            Byte[] arybytContent = null;

            FileStream fstContent = null;

            try
            {
                // FileMode.Create truncates an existing file or creates a new one, so the whole
                // file is replaced by the newly encoded text.
                fstContent = new FileStream(FilePath, FileMode.Create, FileAccess.Write);

                arybytContent = System.Text.Encoding.GetEncoding(Encoding).GetBytes(ustrAData);

                fstContent.Write(arybytContent, 0, arybytContent.Length);

                fstContent.Flush();
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (fstContent != null)
                {
                    fstContent.Close();
                    fstContent = null;
                }
            }
        }
    }

    /// <summary>
    /// Plain holder for one entry. The parameterless constructor leaves all three fields null, and
    /// AddItem throws if Key or Value is still null.
    /// </summary>
    public class INIFileItem
    {
        private string ustrRSegment;
        private string ustrRKey;
        private string ustrRValue;

        public INIFileItem()
        { 
        }

        public INIFileItem(String ustrASegment, String ustrAKey, String ustrAValue)
        {
            ustrRSegment = ustrASegment;
            ustrRKey = ustrAKey;
            ustrRValue = ustrAValue;
        }

        public String Segment
        {
            get { return ustrRSegment; }
            set { ustrRSegment = value; }
        }

        public String Key
        {
            get { return ustrRKey; }
            set { ustrRKey = value; }
        }

        public String Value
        {
            get { return ustrRValue; }
            set { ustrRValue = value; }
        }
    }
}
