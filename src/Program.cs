/*
 * Runs as a tray-only Windows Forms program that reads receipt text from a serial port, extracts
 * order fields from it and posts them as a delivery order over HTTP. The serial data handler
 * appends each chunk to a shared byte buffer and starts a one-shot 5-second timer. When the timer
 * fires, the buffer is decoded as EUC-KR, matched to a receipt type, parsed by pairs of keywords,
 * geocoded and sent, and then the buffer is emptied. All rules come from setting.ini next to the
 * executable: SETTING holds shop data and URLs, and each receipt type has its own section with its
 * search, field and payment keywords. Main checks the required shop settings before listening
 * starts and opens the settings window instead when one is missing.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Net;
using System.Net.Http;

using System.Timers;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuasaTia.Properties;

namespace QuasaTia
{
    
    /// <summary>
    /// Keeps all program state in static fields, so the serial handler, the timer handler and the
    /// tray menu handlers share one buffer, one timer and one serial manager.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Win32 profile functions over the INI file, used by readIni and writeIni.
        /// </summary>
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section,
          string key, string val, string filePath);
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);

        /// <summary>
        /// The settings window last opened from the tray, kept so that opening it again closes the
        /// earlier one instead of showing two.
        /// </summary>
        private static FormMain            formMainBefore;
        /// <summary>
        /// Created once in Main. startParse and stopParse turn its listening on and off, and
        /// exit_Clicked disposes it.
        /// </summary>
        private static SerialPortManager   serialPortManager;
        
        /// <summary>
        /// Bytes of the receipt being received. Only the two synchronized handlers replace it, and
        /// it is reset to an empty array after each parse attempt.
        /// </summary>
        private static byte[]              abHex;
        /// <summary>
        /// One-shot timer that decides when a receipt is complete. The first chunk after an idle
        /// period enables it.
        /// </summary>
        private static System.Timers.Timer timer;

        [STAThread]
        static void Main()
        {
            log("PROGRAM START");

            // The handler is attached before any call to startParse, so listening never starts
            // without it.
            serialPortManager = new SerialPortManager();
            serialPortManager.NewSerialDataReceived += new System.EventHandler<SerialDataEventArgs>(serialPortManager_NewSerialDataReceived);
            
            abHex   = new byte[] { };
            
            // AutoReset is false, so the timer raises Elapsed once per enable, and the serial
            // handler enables it again for the next receipt.
            timer = new System.Timers.Timer(5000);
            timer.AutoReset = false;
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Only the first missing setting is reported. Parsing then starts when the settings
            // window closes, not here.
            if (readIni("SETTING", "SHOP_ID").Length == 0)
            {
                MessageBox.Show("매장 코드를 입력해주세요.");

                setting_Clicked(null, null);
            }
            else if (readIni("SETTING", "SHOP_TEL").Length == 0)
            {
                MessageBox.Show("매장 전화번호를 입력해주세요.");

                setting_Clicked(null, null);
            }
            else if (!Program.isXP() && readIni("SETTING", "SHOP_ADDRESS").Length == 0)
            {
                MessageBox.Show("매장 주소를 입력해주세요.");

                setting_Clicked(null, null);
            }
            else if (!Program.isXP() && (readIni("SETTING", "SHOP_GPS_X").Length == 0 || readIni("SETTING", "SHOP_GPS_Y").Length == 0))
            {
                MessageBox.Show("매장 주소를 확인해주세요.");

                setting_Clicked(null, null);
            }
            else
                startParse();

            // No form is passed to Application.Run, so the tray icon and its menu are the only
            // interface. The message loop runs until exit_Clicked calls Application.Exit, and
            // leaving the using block then disposes the icon so it leaves the tray.
            using (NotifyIcon notifyIcon = new NotifyIcon())
            {
                notifyIcon.Icon = Resources.rocket;
                notifyIcon.Text = "QuasaTia";
                notifyIcon.Visible = true;

                notifyIcon.ContextMenuStrip = new ContextMenuStrip();
                notifyIcon.ContextMenuStrip.Items.Add("설정",   null, new EventHandler(setting_Clicked));
                notifyIcon.ContextMenuStrip.Items.Add("종료",   null, new EventHandler(exit_Clicked));

                Application.Run();
            }
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, e.g. {0x0D, 0xA0} gives "0DA0".
        /// parseString searches this text for hex keywords with a case-sensitive IndexOf, so the
        /// digits in those keywords must be upper case to match.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Reverses ByteArrayToString by reading two hex digits per byte, in either case. An odd
        /// final character is dropped, and a pair that is not hex makes byte.Parse throw
        /// FormatException.
        /// </summary>
        public static byte[] ConvertHexStringToByteArray(string hexString)
        {
            byte[] data = new byte[hexString.Length / 2];
            for (int index = 0; index < data.Length; index++)
            {
                string byteValue = hexString.Substring(index * 2, 2);
                data[index] = byte.Parse(byteValue, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return data;
        }
        
        /// <summary>
        /// Fires 5 s after the first serial chunk. Chunks keep being appended until then, so one
        /// receipt must arrive within that window. Every path clears the buffer and stops the timer
        /// so the next receipt starts empty. It holds the same lock as the serial handler, so a
        /// chunk that arrives meanwhile is added after the buffer is cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void OnTimedEvent(Object _sender, ElapsedEventArgs _event)
        {
            // Code page 51949 is EUC-KR. The whole buffer is decoded at once, so a two-byte
            // character split across serial chunks is joined before decoding.
            Encoding eucKr = Encoding.GetEncoding(51949);
            
            string strMessage = eucKr.GetString(abHex);
                        
            if (strMessage.Length > 0)
            {
                try
                {
                    log(strMessage);
                    log(ByteArrayToString(abHex));

                    // An empty type means no section's SEARCH_KEYWORD sequence matched, and
                    // nothing is sent.
                    string strType = getType(strMessage);
                    
                    if (strType.Length == 0)
                    {
                        log("영수증 종류를 찾지 못하여 파싱 불가능. 서버 전송 X");
                        
                        Array.Clear(abHex, 0, abHex.Length);
                        abHex = new byte[] { };

                        timer.Enabled = false;

                        return;
                    }
                    
                    // EXCEPT_KEYWORD is a comma list in the matched type's section. Entries that
                    // are empty or only spaces are skipped, but each entry is matched untrimmed,
                    // so an entry with a leading space must appear in the message with that space.
                    string[] aryException = readIni(strType, "EXCEPT_KEYWORD").Split(',');

                    foreach (string strException in aryException)
                    {
                        if (strException.TrimStart().TrimEnd().Length > 0 && strMessage.Contains(strException))
                        {
                            log(String.Format("전송 제외 예약어 [{0}] 서버 전송 X", strException));

                            Array.Clear(abHex, 0, abHex.Length);
                            abHex = new byte[] { };

                            timer.Enabled = false;

                            return;
                        }
                    }

                    // Each field is the text between a BEFORE keyword and an AFTER keyword from
                    // the type's section. A field whose keywords are unset or not found comes back
                    // empty.
                    string strPrice   = parseString(strMessage, readIni(strType, "PRICE_BEFORE"),   readIni(strType, "PRICE_AFTER"));
                    string strTel     = parseString(strMessage, readIni(strType, "TEL_BEFORE"),     readIni(strType, "TEL_AFTER"));
                    string strAddress = parseString(strMessage, readIni(strType, "ADDRESS_BEFORE"), readIni(strType, "ADDRESS_AFTER"));
                    string strAddDtl  = parseString(strMessage, readIni(strType, "ADDRESS_DETAIL_BEFORE"), readIni(strType, "ADDRESS_DETAIL_AFTER"));
                    string strMemo    = parseString(strMessage, readIni(strType, "MEMO_BEFORE"),    readIni(strType, "MEMO_AFTER"));

                    // makeParseString keeps single spaces, so a field cut right after a keyword
                    // usually starts with one; trimming removes it.
                    strPrice   = strPrice.TrimEnd().TrimStart();
                    strTel     = strTel.TrimEnd().TrimStart();
                    strAddress = strAddress.TrimEnd().TrimStart();
                    strAddDtl  = strAddDtl.TrimEnd().TrimStart();
                    strMemo    = strMemo.TrimEnd().TrimStart();

                    // The address is the only required field. Price, phone, detail and memo may be
                    // empty and are still sent.
                    if (strAddress.Length == 0)
                    {
                        log("주소를 찾지 못하여 파싱 불가능. 서버 전송 X");
                        
                        Array.Clear(abHex, 0, abHex.Length);
                        abHex = new byte[] { };

                        timer.Enabled = false;

                        return;
                    }

                    string strPayMethod = "";

                    // ALL_PREPAID=Y in a type's section marks every receipt of that type as
                    // prepaid (code 9) without any keyword check.
                    if (readIni(strType, "ALL_PREPAID").Equals("Y"))
                        strPayMethod = "9";
                    else
                        strPayMethod   = getPayMethod(strMessage, readIni(strType, "CARD_KEYWORD"), readIni(strType, "PREPAID_KEYWORD"));

                    string strAddressNew = "";
                    string strAddress1   = "";
                    string strAddress2   = "";
                    string strAddress3   = "";
                    string strLatitude   = "";
                    string strLongitude  = "";

                    // strAddress, the raw parsed text, is sent as in_TARGET_ADDR3 in every case.
                    // The geocoded values below fill the other address fields and stay empty when
                    // the lookup fails.
                    if (!Program.isXP())
                    {
                        // Gets an address document or null. Its road_address and address members
                        // are objects, or JSON null when the service has no such form.
                        JObject jsonAddress = getAddressFromAddress(strAddress);

                        if (jsonAddress != null)
                        {
                            // Indexing through a member that is JSON null, such as road_address,
                            // throws InvalidOperationException. These catches turn that into an
                            // empty field instead of failing the whole receipt.
                            try
                            {
                                if (jsonAddress["road_address"]["address_name"] != null)
                                    strAddressNew = jsonAddress["road_address"]["address_name"].ToString();
                            }
                            catch (InvalidOperationException excpt)
                            {
                                strAddressNew = "";
                            }

                            try
                            {
                                if (jsonAddress["address"]["address_name"] != null)
                                    strAddress1 = jsonAddress["address"]["address_name"].ToString();
                            }
                            catch (InvalidOperationException excpt)
                            {
                                strAddress1 = "";
                            }

                            try
                            {
                                if (jsonAddress["address"]["region_3depth_name"] != null)
                                    strAddress3 = jsonAddress["address"]["region_3depth_name"].ToString();
                            }
                            catch (InvalidOperationException excpt)
                            {
                                strAddress3 = "";
                            }

                            try
                            {
                                // x is longitude and y is latitude, matching the GPS_X and GPS_Y
                                // fields they are sent as.
                                if (jsonAddress["x"] != null)
                                    strLongitude = jsonAddress["x"].ToString();
                            }
                            catch (InvalidOperationException excpt)
                            {
                                strLongitude = "";
                            }

                            try
                            {
                                if (jsonAddress["y"] != null)
                                    strLatitude = jsonAddress["y"].ToString();
                            }
                            catch (InvalidOperationException excpt)
                            {
                                strLatitude = "";
                            }
                        }
                    }

                    // ORDER_GBN is Y only when the road address, the lot address and both
                    // coordinates were all found. A missing one sends N; for example, an address
                    // found without a road form still sends N.
                    string strOrderGbn = "Y";

                    if (strAddressNew.Length == 0 || strAddress1.Length == 0 || strLongitude.Length == 0 || strLatitude.Length == 0)
                        strOrderGbn = "N";

                    log("영수증 종류 = [" + strType + "]");
                    log("금액        = [" + strPrice + "]");
                    log("전화번호    = [" + strTel + "]");
                    log("주소원문    = [" + strAddress + "]");
                    log("상세주소    = [" + strAddDtl + "]");
                    log("요청사항    = [" + strMemo + "]");
                    log("결제수단    = [" + strPayMethod + "]");

                    // ORDER_URL is read for each receipt, so a change in setting.ini applies to
                    // the next send without a restart.
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(readIni("SETTING", "ORDER_URL")); //실서버
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Accept = "application/json";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Headers["FORMAT"] = "JSON";
                    httpWebRequest.Headers["KEY"] = "YOUR_ORDER_API_KEY";

                    // The order code is the local time as 14 digits in the form yyyyMMddHHmmss
                    // followed by SHOP_ID. The parsed phone number fills both the customer and
                    // receiver phone fields, and the requested delivery time is the send time.
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        // Values are concatenated without JSON escaping. Parsed text is filtered
                        // by isAllowCharacter, but the geocoded address fields are not.
                        string json = "{\"SERVICE_CODE\":\"API_DVRY_INPUT_ORDER\"," +
                                    "\"in_ACTION_KIND\":\"1\"," +
                                    "\"in_ORDER_CODE\":\""       + DateTime.Now.ToString("yyyyMMddHHmmss") + readIni("SETTING", "SHOP_ID") + "\"," +
                                    "\"in_SHOP_CODE\":\""        + readIni("SETTING", "SHOP_ID") + "\"," +
                                    "\"in_ORDER_CU_TEL\":\""     + strTel + "\"," +
                                    "\"in_ORDER_RCV_TEL\":\""    + strTel + "\"," +
                                    "\"in_TARGET_ADDR1\":\""     + strAddress1 + "\"," +
                                    "\"in_TARGET_ADDR2\":\""     + strAddDtl + "\"," +
                                    "\"in_TARGET_ADDR3\":\""     + strAddress + "\"," +
                                    "\"in_ORDER_GBN\":\""        + strOrderGbn + "\"," +
                                    "\"in_TARGET_ADDR_NEW\":\""  + strAddressNew + "\"," +
                                    "\"in_TARGET_DONGNM\":\""    + strAddress3 + "\"," +
                                    "\"in_TARGET_GPS_X\":\""     + strLongitude + "\"," +
                                    "\"in_TARGET_GPS_Y\":\""     + strLatitude + "\"," +
                                    "\"in_PAY_BANK\":\"0\"," +
                                    "\"in_ORDER_AMT\":\""        + strPrice + "\"," +
                                    "\"in_DELIVERY_AMT\":\"0\"," +
                                    "\"in_EXTRA_AMT\":\"0\"," +
                                    "\"in_PRE_ORDER_YN\":\"N\"," +
                                    "\"in_PRE_ORDER_DATE\":\"\"," +
                                    "\"in_COOK_TIME\":\"0\"," +
                                    "\"in_ORDER_DATA\":\"\"," +
                                    "\"in_DVRY_MSPC\":\"" + strMemo + "\"," +
                                    "\"in_DVRY_REQ_TIME\":\"" + DateTime.Now.ToString("yyyyMMddHHmmss") + "\"," +
                                    "\"in_ORDER_RCV_NAME\":\"\"," +
                                    "\"in_PAY_CASH\":\"0\"," +
                                    "\"in_PAY_CARD\":\"0\"," +
                                    "\"in_PAY_GBN\":\"" + strPayMethod + "\"" +
                                    "}";

                        log("PARAMETER = [" + json + "]");

                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                    
                    // GetResponse throws WebException for a non-success status, which the catch
                    // below handles. The response body is only written to the log.
                    var httpResponse = httpWebRequest.GetResponse();

                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();

                        log("RESULT = [" + result + "]");
                    }

                    Array.Clear(abHex, 0, abHex.Length);
                    abHex = new byte[] { };
                    
                    timer.Enabled = false;
                }
                catch (Exception excpt)
                {
                    // Any failure after the type lookup ends here, including network errors and a
                    // hex keyword that cannot be converted. The receipt is dropped and not
                    // retried.
                    log(String.Format("파싱 실패 {0}", excpt));

                    Array.Clear(abHex, 0, abHex.Length);
                    abHex = new byte[] { };
                    
                    timer.Enabled = false;
                }
            }
        }

        private static string getType(string _strMessage)
        {
            string strReturn = "";

            // Spaces are removed from the message but not from the keywords, so a SEARCH_KEYWORD
            // that contains a space can never match.
            string strMessage = _strMessage.Replace(" ", "");
            
            List<string> aryPos = new List<string>();

            // USE_POS_1 to USE_POS_3 are comma lists of section names, joined in that order into
            // one list of candidates.
            foreach (string strPos in readIni("SETTING", "USE_POS_1").Split(','))
                aryPos.Add(strPos);
            foreach (string strPos in readIni("SETTING", "USE_POS_2").Split(','))
                aryPos.Add(strPos);
            foreach (string strPos in readIni("SETTING", "USE_POS_3").Split(','))
                aryPos.Add(strPos);

            // E.g. SEARCH_KEYWORD "ORDER,TOTAL" on "ORDER NO 1 TOTAL": the stripped text is
            // "ORDERNO1TOTAL", ORDER is at 0 > -1, and TOTAL is at 8 > 0 and is the last keyword,
            // so the section name is returned. IndexOf always uses the first occurrence, so a
            // keyword whose first occurrence comes before the previous keyword fails the type.
            for (int i = 0; i < aryPos.Count; i++)
            {
                List<string> aryKeyword = new List<string>();

                foreach (string strKeyword in readIni(aryPos[i], "SEARCH_KEYWORD").Split(','))
                    aryKeyword.Add(strKeyword);

                int lastIndex = -1;

                for (int j = 0; j < aryKeyword.Count; j++)
                {
                    // Each SEARCH_KEYWORD must appear strictly after the previous one in the
                    // space-stripped message; the first may stand at position 0. An empty keyword
                    // fails that receipt type.
                    if (aryKeyword[j].Length > 0 && lastIndex < strMessage.IndexOf(aryKeyword[j]))
                    {
                        // A type matches only when its last keyword is reached in order. The first
                        // matching type in USE_POS_1..3 order wins, so the order of that list sets
                        // priority between similar receipts.
                        if (j == aryKeyword.Count - 1)
                            return aryPos[i];

                        lastIndex = strMessage.IndexOf(aryKeyword[j]);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            
            // Empty means no type matched, and OnTimedEvent then drops the receipt.
            return strReturn;
        }

        private static string parseString(string _strMessage, string _strFirstKeyword, string _strLastKeyword)
        {
            string strReturn = "";
            
            // Both keyword lists are required; if either is empty, the field is empty. Start
            // keywords are tried in list order, and the first one that is found and is followed by
            // a usable end keyword wins.
            if (_strFirstKeyword.Length == 0 || _strLastKeyword.Length == 0)
                return "";
            
            List<string> aryFirstKeyword = new List<string>();

            foreach (string strKeyword in _strFirstKeyword.Split(','))
                aryFirstKeyword.Add(strKeyword);

            for (int i = 0; i < aryFirstKeyword.Count; i++)
            {
                string strFirstKeyword = aryFirstKeyword[i];
                // Each start keyword searches the full message from the beginning. Only the text
                // after it goes on to the end-keyword search.
                string strMessage = _strMessage;

                // A start keyword that begins with 0x is a byte sequence in hex, matched against
                // the EUC-KR bytes of the message; e.g. 0x0D0A searches the hex text for 0D0A.
                // Every 0x or 0X in it is removed, not only the prefix.
                if (strFirstKeyword.StartsWith("0x") || strFirstKeyword.StartsWith("0X"))
                {
                    strFirstKeyword = strFirstKeyword.Replace("0x", "");
                    strFirstKeyword = strFirstKeyword.Replace("0X", "");

                    Encoding eucKr = Encoding.GetEncoding(51949);
                    
                    string strEncodeString = ByteArrayToString(eucKr.GetBytes(strMessage));

                    // Only a match on a whole byte (an even position in the hex string) counts, so
                    // the substring after it keeps its alignment.
                    int intSubStringIndex = strEncodeString.IndexOf(strFirstKeyword);
                    // A miss gives -1, and -1 % 2 is -1 in C#, so the loop stops on a miss as well
                    // as on an even position.
                    while (intSubStringIndex % 2 == 1)
                        intSubStringIndex = strEncodeString.IndexOf(strFirstKeyword, intSubStringIndex + 1);

                    if (intSubStringIndex == -1)
                        continue;
                    
                    // The hex after the keyword is turned back into bytes and decoded, so
                    // strMessage becomes the text that follows the byte sequence.
                    strEncodeString = strEncodeString.Substring(intSubStringIndex + strFirstKeyword.Length, strEncodeString.Length - (intSubStringIndex + strFirstKeyword.Length));
                    strMessage = eucKr.GetString(ConvertHexStringToByteArray(strEncodeString));
                }
                else
                {
                    // A plain start keyword found at position 0 counts. The field begins right
                    // after the keyword's first occurrence.
                    int intSubStringIndex = strMessage.IndexOf(strFirstKeyword);

                    if (intSubStringIndex == -1)
                        continue;
                    
                    strMessage = strMessage.Substring(intSubStringIndex + strFirstKeyword.Length, strMessage.Length - (intSubStringIndex + strFirstKeyword.Length));
                }

                List<string> aryLastKeyword = new List<string>();

                foreach (string strKeyword in _strLastKeyword.Split(','))
                    aryLastKeyword.Add(strKeyword);

                // End keywords are tried in list order against the text after the start keyword.
                // Plain ones are located with IndexOf, and EOF takes all the remaining text.
                for (int j = 0; j < aryLastKeyword.Count; j++)
                {
                    if (aryLastKeyword[j].StartsWith("0x") || aryLastKeyword[j].StartsWith("0X"))
                    {
                        string strLastKeyword = aryLastKeyword[j];

                        strLastKeyword = strLastKeyword.Replace("0x", "");
                        strLastKeyword = strLastKeyword.Replace("0X", "");

                        Encoding eucKr = Encoding.GetEncoding(51949);
                        
                        string strEncodeString = ByteArrayToString(eucKr.GetBytes(strMessage));

                        int intSubStringIndex = strEncodeString.IndexOf(strLastKeyword);
                        while (intSubStringIndex % 2 == 1)
                            intSubStringIndex = strEncodeString.IndexOf(strLastKeyword, intSubStringIndex + 1);
                        
                        // An end keyword found right at the start gives an empty field; one not
                        // found at all makes the field run to the end of the remaining text. The
                        // first 0x end keyword always returns, so later end keywords are never
                        // tried.
                        if (intSubStringIndex >= 0)
                        {
                            strReturn = eucKr.GetString(ConvertHexStringToByteArray(strEncodeString.Substring(0, intSubStringIndex)));
                        }
                        else
                            strReturn = strMessage;
                        
                        return makeParseString(strReturn);
                    }
                    else if (aryLastKeyword[j].Equals("EOF"))
                    {
                        strReturn = strMessage;
                        
                        return makeParseString(strReturn);
                    }
                    else
                    {
                        // A plain end keyword must be found at a position above 0. One right at
                        // the start, or one not found, moves on to the next end keyword; when none
                        // fits, the next start keyword is tried, and after the last start keyword
                        // the field is empty. E.g. remaining text " 12,000 won" with end keyword
                        // "won" finds it at 8, takes " 12,000 " and becomes " 12000 " after
                        // cleaning.
                        if (strMessage.IndexOf(aryLastKeyword[j]) > 0)
                        {
                            strReturn = strMessage.Substring(0, strMessage.IndexOf(aryLastKeyword[j]));
                            
                            return makeParseString(strReturn);
                        }
                    }
                }
            }
            
            return "";
        }

        /// <summary>
        /// Cleans an extracted field: commas and line feeds are removed, runs of spaces shrink to
        /// one, and every character that isAllowCharacter rejects is dropped, such as carriage
        /// returns and periods. E.g. "12,000\r\n" gives "12000" and "12.5" gives "125". Runs of
        /// spaces are collapsed before filtering, so "a \t b" still ends up with two spaces once
        /// the tab is dropped.
        /// </summary>
        public static string makeParseString(string _strReturn)
        {
            string strReturn = "";

            _strReturn = _strReturn.Replace(",", "");
            _strReturn = _strReturn.Replace("\n", "");

            while(_strReturn.Contains("  "))
                _strReturn = _strReturn.Replace("  ", " ");

            for (int i = 0; i < _strReturn.Length; i++)
            {
                if (isAllowCharacter(_strReturn[i]))
                    strReturn += _strReturn[i];
            }
            
            return strReturn;
        }
        
        /// <summary>
        /// Returns 9 when any PREPAID_KEYWORD appears in the message, otherwise 7 when any
        /// CARD_KEYWORD appears, otherwise 1. Prepaid is checked first, so a receipt with both
        /// kinds of keyword is sent as 9. Matching uses the full message with its spaces kept.
        /// </summary>
        private static string getPayMethod(string _strMessage, string _strCard, string _strPrepaid)
        {
            if (_strPrepaid.Length > 0)
            {
                string[] aryKeyword = _strPrepaid.Split(',');

                foreach (string strKeyword in aryKeyword)
                {
                    if (_strMessage.Contains(strKeyword))
                        return "9";
                }
            }

            if (_strCard.Length > 0)
            {
                string[] aryKeyword = _strCard.Split(',');

                foreach (string strKeyword in aryKeyword)
                {
                    if (_strMessage.Contains(strKeyword))
                        return "7";
                }
            }

            return "1";
        }

        /// <summary>
        /// Looks up an address by shortening it word by word from the end. E.g. "A B C" tries "A B
        /// C ", then "A B ", then "A ". At each length the address search runs first, then the
        /// keyword search, and a keyword hit's address_name goes through the address search again.
        /// A keyword hit ends the search even when that follow-up returns null. If no prefix hits,
        /// each word alone, from last to first, is tried with the keyword search only.
        /// </summary>
        private static JObject getAddressFromAddress(string _strAddress)
        {

            string[] aryAddress = _strAddress.Split(' ');
            
            int intLastIndex = aryAddress.Count();

            JObject jsonReturn = null;

            for (int i = intLastIndex; i >= 0; i--)
            {
                string strResultAddress = "";

                for (int j = 0; j < i; j++)
                    strResultAddress += aryAddress[j] + " ";
                
                jsonReturn = getAddress(strResultAddress);

                if (jsonReturn != null)
                    return jsonReturn;

                jsonReturn = getKeyword(strResultAddress);

                if (jsonReturn != null)
                {
                    jsonReturn = getAddress(jsonReturn["address_name"].ToString());

                    return jsonReturn;
                }
            }

            for (int i = intLastIndex - 1; i >= 0; i--)
            {
                string strResultAddress = aryAddress[i];
                                
                jsonReturn = getKeyword(strResultAddress);

                if (jsonReturn != null)
                {
                    jsonReturn = getAddress(jsonReturn["address_name"].ToString());

                    return jsonReturn;
                }
            }
            
            return jsonReturn;
        }

        private static JObject getAddress(string _strAddress)
        {
            JObject jsonReturn = null;

            HttpClient client = new HttpClient();

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(String.Format("{0}/v2/local/search/address.json?query={1}", readIni("SETTING", "KAKAO_URL"), _strAddress));

                httpWebRequest.ClientCertificates.Clear();
                httpWebRequest.ClientCertificates.Add(new X509Certificate());
                httpWebRequest.Method      = "POST";
                httpWebRequest.ContentType = "application/x-ofx";
                httpWebRequest.Headers["Authorization"] = "KakaoAK YOUR_KAKAO_REST_API_KEY";
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;

                WebResponse response = httpWebRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(stream);

                string strResult = streamReader.ReadToEnd();
                response.Close();

                JObject jsonResult = JObject.Parse(strResult);

                JArray jaryAddress = JArray.FromObject(jsonResult["documents"]);

                int intRadius = 10;

                // int.TryParse writes 0 into intRadius when RADIUS is missing or not a number, so
                // the default of 10 is set again then.
                if (!int.TryParse(readIni("SETTING", "RADIUS"), out intRadius))
                    intRadius = 10;

                if (jaryAddress.Count() == 0)
                    log(String.Format("[주 소] {0} (검색 결과 없음)", _strAddress));

                for (int i = 0; i < jaryAddress.Count(); i++)
                {
                    if (jaryAddress[i]["address_type"].ToString().Equals("REGION_ADDR") || jaryAddress[i]["address_type"].ToString().Equals("ROAD_ADDR"))
                    {
                        // distance returns kilometres, so RADIUS is in km; e.g. with RADIUS 10,
                        // points up to 10 km from the shop are kept.
                        if (Program.distance(Convert.ToDouble(readIni("SETTING", "SHOP_GPS_Y")), Convert.ToDouble(readIni("SETTING", "SHOP_GPS_X")), Convert.ToDouble(jaryAddress[i]["y"]), Convert.ToDouble(jaryAddress[i]["x"])) <= intRadius)
                        {
                            log(String.Format("[주 소] {0} (검색 성공) [검색 결과 : {1}]", _strAddress, jaryAddress[i]["address_name"]));

                            jsonReturn = JObject.FromObject(jaryAddress[i]);
                            
                            break;
                        }
                        else
                        {
                            log(String.Format("[주 소] {0} (반경 범위 초과) [검색 결과 : {1}]", _strAddress, jaryAddress[i]["address_name"]));
                        }
                    }
                }
            }
            catch (Exception excpt)
            {
                log(String.Format("[주 소] {0} (검색 실패)", _strAddress));
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            return jsonReturn;
        }

        /// <summary>
        /// Follows the same flow as getAddress over the keyword endpoint, but accepts every
        /// document type. When the shop coordinates are set, the query also passes x, y and a
        /// radius in metres, RADIUS*1000, so 10 km becomes radius=10000. Each result is still
        /// checked with distance afterwards.
        /// </summary>
        private static JObject getKeyword(string _strAddress)
        {
            JObject jsonReturn = null;

            HttpClient client = new HttpClient();

            try
            {
                String strParameter = String.Format("{0}/v2/local/search/keyword.json?query={1}", readIni("SETTING", "KAKAO_URL"), _strAddress);

                int intRadius = 10;

                if (!int.TryParse(readIni("SETTING", "RADIUS"), out intRadius))
                    intRadius = 10;

                if (readIni("SETTING", "SHOP_GPS_X").Length > 0 && readIni("SETTING", "SHOP_GPS_Y").Length > 0)
                    strParameter += String.Format("&x={0}&y={1}&radius={2}", readIni("SETTING", "SHOP_GPS_X"), readIni("SETTING", "SHOP_GPS_Y"), intRadius*1000);

                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(strParameter);

                httpWebRequest.ClientCertificates.Clear();
                httpWebRequest.ClientCertificates.Add(new X509Certificate());
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/x-ofx";
                httpWebRequest.Headers["Authorization"] = "KakaoAK YOUR_KAKAO_REST_API_KEY";
                httpWebRequest.Credentials = CredentialCache.DefaultCredentials;

                WebResponse response = httpWebRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(stream);

                string strResult = streamReader.ReadToEnd();
                response.Close();

                JObject jsonResult = JObject.Parse(strResult);

                JArray jaryKeyword = JArray.FromObject(jsonResult["documents"]);
                
                if (jaryKeyword.Count() == 0)
                    log(String.Format("[키워드] {0} (검색 결과 없음)", _strAddress));

                for (int i = 0; i < jaryKeyword.Count(); i++)
                {
                    if (Program.distance(Convert.ToDouble(readIni("SETTING", "SHOP_GPS_Y")), Convert.ToDouble(readIni("SETTING", "SHOP_GPS_X")), Convert.ToDouble(jaryKeyword[i]["y"]), Convert.ToDouble(jaryKeyword[i]["x"])) <= intRadius)
                    {
                        log(String.Format("[키워드] {0} (검색 성공) [검색 결과 : {1}]", _strAddress, jaryKeyword[i]["address_name"]));

                        jsonReturn = JObject.FromObject(jaryKeyword[i]);

                        break;
                    }
                    else
                    {
                        log(String.Format("[키워드] {0} (반경 범위 초과) [검색 결과 : {1}]", _strAddress, jaryKeyword[i]["address_name"]));
                    }
                }
            }
            catch (Exception excpt)
            {
                log(String.Format("[키워드] {0} (검색 실패)", _strAddress));
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }

            return jsonReturn;
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void serialPortManager_NewSerialDataReceived(object _sender, SerialDataEventArgs _event)
        {
            // Runs on the serial event thread while OnTimedEvent runs on a timer thread. Both
            // hold the same lock, so a chunk that arrives during parsing waits and is kept.
            abHex = AppendTwoByteArrays(abHex, _event.abData);

            // Only an idle timer is enabled, so later chunks do not push the 5-second deadline
            // back, and the first chunk after a parse starts the next window.
            if (!timer.Enabled)
                timer.Enabled = true;
        }

        /// <summary>
        /// Returns a new array each time, so the buffer grows by copying and neither input is
        /// changed.
        /// </summary>
        private static byte[] AppendTwoByteArrays(byte[] arrayA, byte[] arrayB)
        {
            byte[] aRet = new byte[arrayA.Length + arrayB.Length];
            Buffer.BlockCopy(arrayA, 0, aRet, 0, arrayA.Length);
            Buffer.BlockCopy(arrayB, 0, aRet, arrayA.Length, arrayB.Length);

            return aRet;
        }

        /// <summary>
        /// Main also calls this with null arguments when a required setting is missing. It closes
        /// any window it opened before, shows a new one and stops serial listening; nothing in this
        /// method starts listening again.
        /// </summary>
        private static void setting_Clicked(object _sender, EventArgs _event)
        {
            if (formMainBefore != null)
                formMainBefore.Close();
            
            FormMain formMain = new FormMain();
            formMain.Show();

            stopParse();

            formMainBefore = formMain;
        }

        /// <summary>
        /// Asks for confirmation first. On Yes, the serial manager is disposed and Application.Exit
        /// ends the Application.Run loop in Main.
        /// </summary>
        private static void exit_Clicked(object _sender, EventArgs _event)
        {
            if (MessageBox.Show("종료하시겠습니까?", "QuasaTia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                serialPortManager.Dispose();
                
                Application.Exit();
            }
        }

        /// <summary>
        /// Reads a value from setting.ini in the executable's folder and gives the empty string for
        /// a missing key, section or file. The buffer holds 4096 characters, so longer values come
        /// back truncated. Nothing is cached; each call reads the file, so edits take effect on the
        /// next read.
        /// </summary>
        public static string readIni(string _strSection, string _strKey)
        {
            StringBuilder retVal = new StringBuilder(4096);
            Program.GetPrivateProfileString(_strSection, _strKey, "", retVal, 4096, Application.StartupPath + "\\setting.ini");
            return (retVal.ToString());
        }

        /// <summary>
        /// Writes or replaces a key in the same file that readIni reads.
        /// </summary>
        public static void writeIni(string _strSection, string _strKey, string _strValue)
        {
            WritePrivateProfileString(_strSection, _strKey, _strValue, Application.StartupPath + "\\setting.ini");
        }

        /// <summary>
        /// Appends a timestamped line to log\yyyyMMdd.log under the executable's folder and creates
        /// the folder and file as needed. Each call also deletes .log files whose creation time is
        /// more than 3 days old. Errors during deletion are swallowed, while errors writing the
        /// line reach the caller.
        /// </summary>
        public static void log(string _strLog)
        {
            string strLogPath = Application.StartupPath + "\\log";
            string strLogName = Application.StartupPath + "\\log\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";

            DirectoryInfo directoryInfo = new DirectoryInfo(strLogPath);

            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            FileInfo fileInfo = new FileInfo(strLogName);

            if (!fileInfo.Exists)
            {
                FileStream fileStream = fileInfo.Create();

                fileStream.Close();
            }

            File.AppendAllText(strLogName, DateTime.Now.ToString("[HH:mm:ss] ") + _strLog + Environment.NewLine);

            try
            {
                foreach (FileInfo fi in directoryInfo.GetFiles())
                {
                    if (fi.Extension != ".log")
                        continue;

                    if (fi.CreationTime < DateTime.Now.AddDays(-3))
                        fi.Delete();
                }
            }
            catch (Exception excpt)
            { ; }
        }

        public static void startParse()
        {
            // Main calls this only when all the required shop settings are present.
            log("SERIAL PORT PARSE START");

            serialPortManager.startListening();
        }

        public static void stopParse()
        {
            log("SERIAL PORT PARSE STOP");

            serialPortManager.stopListening();
        }

        /// <summary>
        /// 허용할 문자인가 확인.
        /// 영문, 한글, 숫자, 일부 특수문자만 허용
        /// </summary>
        /// <param name="_ch">char 문자</param>
        /// <returns></returns>
        public static bool isAllowCharacter(char _ch)
        {
            // Allows space, hyphen, underscore, slash and parentheses, Hangul syllables (44032 to
            // 55203, U+AC00 to U+D7A3), Hangul compatibility jamo (12593 to 12686, U+3131 to
            // U+318E), and ASCII letters and digits. Everything else is rejected, including tabs,
            // periods and commas.
            if (" -_/()".Contains(_ch))
                return true;

            if (_ch >= 44032 && _ch <= 55203 || _ch >= 12593 && _ch <= 12686 || _ch >= 'a' && _ch <= 'z' || _ch >= 'A' && _ch <= 'Z' || _ch >= '0' && _ch <= '9')
                return true;

            return false;
        }

        /// <summary>
        /// 현재 사용하는 OS 명칭을 반환합니다.
        /// </summary>
        /// <returns>OS 명칭.</returns>
        public static string getOSInfo()
        {
            // Maps Environment.OSVersion to a Windows name: 9x versions by their minor number, and
            // NT versions by major and then minor number. NT 6 with a minor above 2 is named 8.1.
            // Any unlisted combination gives an empty string without the prefix or service pack;
            // e.g. NT 6.1 with "Service Pack 1" gives "Windows 7 Service Pack 1".
            System.OperatingSystem osInfo = System.Environment.OSVersion;
            Version version = osInfo.Version;
            
            string operatingSystem = "";
            
            if(osInfo.Platform == System.PlatformID.Win32Windows)
            {
                switch (version.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        // 98 SE is build 2222 (4.10.2222 A); the "A" is not part of the version.
                        if(version.Build == 2222)
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                }
            } 
            else if (osInfo.Platform == System.PlatformID.Win32NT)
            {
                switch(version.Major)
                { 
                    case 3:
    	                operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if(version.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    case 6:
                        if(version.Minor == 0)
                            operatingSystem = "Vista";
                        else if(version.Minor == 1)
                            operatingSystem = "7";
                        else if(version.Minor == 2)
                            operatingSystem = "8";
                        else
                            operatingSystem = "8.1";
                        break;
                    case 10:
                        operatingSystem = "10";
                        break;
                }
            }

            if (operatingSystem != "")
            {
                operatingSystem = "Windows " + operatingSystem;

                if(osInfo.ServicePack != "")
                {
                    operatingSystem = operatingSystem + " " + osInfo.ServicePack;
                }
            }
        
            return operatingSystem;
        }

        /// <summary>
        /// Great-circle distance in kilometres by the spherical law of cosines, taking latitude
        /// before longitude, so callers pass the GPS_Y values first. The central angle in degrees
        /// times 60 gives nautical miles, times 1.1515 gives statute miles, and times 1.609344
        /// gives km; e.g. points one degree of latitude apart on one meridian give 69.09 miles,
        /// about 111.2 km.
        /// </summary>
        public static double distance(double lat1, double lon1, double lat2, double lon2) {
            // Equal points return 0 directly, because rounding could otherwise push the cosine
            // slightly above 1 and make Acos return NaN.
            if ((lat1 == lat2) && (lon1 == lon2)) {
                return 0;
            }
            else {
                double theta = lon1 - lon2;
                double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
                dist = Math.Acos(dist);
                dist = rad2deg(dist);
                dist = dist * 60 * 1.1515;
                dist = dist * 1.609344;
 
                return (dist);
            }
        }

        public static double deg2rad(double deg) {
            return (deg * Math.PI / 180.0);
        }

        public static double rad2deg(double rad) {
            return (rad / Math.PI * 180.0);
        }

        /// <summary>
        /// Returns false, so every isXP guard in this file takes the other branch: the address
        /// settings are required and geocoding runs.
        /// </summary>
        public static bool isXP()
        {
            return false;
        }
    }
}
