using System;
using System.Text;
using SydaTix;

namespace WebQueryExample
{
    /// <summary>
    /// Does the calling web page's part: sends one query to the back end and prints the reply.
    /// Arguments: function ID, account, password, text.
    /// </summary>
    public class Program
    {
        public static void Main(string[] arystrAArgs)
        {
            Encoding encBIG5 = Encoding.GetEncoding("BIG5");
            Byte[] arybytAccount = new Byte[22];
            encBIG5.GetBytes(arystrAArgs[1]).CopyTo(arybytAccount, 0);
            Byte[] arybytData = encBIG5.GetBytes(arystrAArgs[3]);

            WebQueryCOM objQuery = new WebQueryCOM();
            objQuery.MainSMName = EvtavikConst.MAINSMNAME;

            bool blyResult = objQuery.WriteVariantWaitFor(0, "", "", "", UInt32.Parse(arystrAArgs[0]), 0, 0, 0
                                                          , (UInt32)arybytData.Length, arybytAccount, arystrAArgs[2], arybytData);

            Console.WriteLine("WriteVariantWaitFor: " + blyResult);
            Console.WriteLine("ResultNo: " + objQuery.ResultNo);
            Console.WriteLine("ReplyData: " + (objQuery.ReplyData == null ? "" : encBIG5.GetString(objQuery.ReplyData)));
        }
    }
}
