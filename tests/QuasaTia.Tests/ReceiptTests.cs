using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuasaTia.Tests
{
    /// <summary>
    /// The running program fed by the POS printer stand-in through a pty pair, with the Kakao and
    /// order server stand-ins; the orders the order stand-in stored are checked.
    /// </summary>
    public class ReceiptTests : IDisposable
    {
        readonly string strPort = Path.Combine(Path.GetTempPath(), "quasatia-port-" + Guid.NewGuid().ToString("N"));
        readonly string strPrinter = Path.Combine(Path.GetTempPath(), "quasatia-printer-" + Guid.NewGuid().ToString("N"));
        readonly string strOrders = Path.Combine(Path.GetTempPath(), "quasatia-orders-" + Guid.NewGuid().ToString("N"));
        readonly StandIn kakao = new StandIn("kakao.py");
        readonly StandIn orders;
        readonly Process line;
        readonly ProgramRun program;

        public ReceiptTests()
        {
            orders = new StandIn("orders.py", strOrders);
            line = Process.Start(new ProcessStartInfo("sh", String.Format("{0} line {1} {2}", StandIn.stubs("pos-printer.sh"), strPort, strPrinter)) { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists(strPort); i++)
                Thread.Sleep(100);

            // RADIUS is left out, so the default of 10 km applies.
            program = new ProgramRun(
                "[SETTING]\nSHOP_ID=S100\nSHOP_TEL=0212345678\nSHOP_ADDRESS=서울 강남구 역삼동 737\n" +
                "SHOP_GPS_X=127.036508\nSHOP_GPS_Y=37.500020\nSERIAL_PORT=" + strPort + "\nSERIAL_BIT_RATE=9600\n" +
                "ALL_POS_1=POS1,POS2\nUSE_POS_1=POS1\nKAKAO_URL=" + kakao.strUrl + "\nORDER_URL=" + orders.strUrl + "/api/order.php\n" +
                "[POS1]\nSEARCH_KEYWORD=배달주문서,결제금액\nEXCEPT_KEYWORD=취소\nCARD_KEYWORD=카드결제\nPREPAID_KEYWORD=선결제\n" +
                "PRICE_BEFORE=결제금액:\nPRICE_AFTER=원\nTEL_BEFORE=고객전화:\nTEL_AFTER=0x0A\n" +
                "ADDRESS_BEFORE=배달주소:\nADDRESS_AFTER=0x0A\nADDRESS_DETAIL_BEFORE=상세주소:\nADDRESS_DETAIL_AFTER=0x0A\n" +
                "MEMO_BEFORE=요청사항:\nMEMO_AFTER=EOF\n" +
                "[POS2]\nSEARCH_KEYWORD=포장주문서\nADDRESS_BEFORE=배달주소:\nADDRESS_AFTER=0x0A\n");
            Assert.Contains("SERIAL PORT PARSE START", program.waitForLog("SERIAL PORT PARSE START"));
        }

        public void Dispose()
        {
            program.Dispose();
            line.Kill();
            line.WaitForExit();
            // Killed, socat leaves the links to its ptys behind.
            File.Delete(strPort);
            File.Delete(strPrinter);
            orders.Dispose();
            kakao.Dispose();
            File.Delete(strOrders);
        }

        static string receipt(string strTitle, string strAddressLine, string strPayment)
        {
            return "[" + strTitle + "]\n주문번호: 0012\n----------------\n결제금액: 23,000원\n고객전화: 010-1234-5678\n" +
                strAddressLine + "상세주소: 1203호\n" + strPayment + "\n----------------\n요청사항: 문 앞에 놓아주세요\n";
        }

        /// <summary>Prints the receipt and waits until the program has logged the text.</summary>
        string print(string strReceipt, string strLogged)
        {
            string strFile = Path.GetTempFileName();

            File.WriteAllText(strFile, strReceipt, new UTF8Encoding(false));
            ProgramRun.run("sh", String.Format("{0} print {1} {2}", StandIn.stubs("pos-printer.sh"), strPrinter, strFile));
            File.Delete(strFile);
            return program.waitForLog(strLogged);
        }

        JObject[] storedOrders()
        {
            return File.Exists(strOrders) ? File.ReadAllLines(strOrders).Select(JObject.Parse).ToArray() : new JObject[0];
        }

        [Fact]
        public void receiptBecomesOrder()
        {
            string strLog = print(receipt("배달 주문서", "배달주소: 서울 강남구 테헤란로 152 12층\n", "카드결제"), "RESULT = ");

            Assert.Contains("영수증 종류 = [POS1]", strLog);
            Assert.Contains("PARAMETER = [", strLog);
            JObject order = Assert.Single(storedOrders());
            Assert.Contains("RESULT = [{\"RESULT\": \"SUCCESS\", \"ORDER_CODE\": \"" + order["in_ORDER_CODE"] + "\"}]", strLog);
            Assert.Equal("S100", (string)order["in_SHOP_CODE"]);
            Assert.Equal("23000", (string)order["in_ORDER_AMT"]);
            Assert.Equal("010-1234-5678", (string)order["in_ORDER_CU_TEL"]);
            Assert.Equal("서울 강남구 테헤란로 152 12층", (string)order["in_TARGET_ADDR3"]);
            Assert.Equal("서울 강남구 역삼동 737", (string)order["in_TARGET_ADDR1"]);
            Assert.Equal("서울 강남구 테헤란로 152", (string)order["in_TARGET_ADDR_NEW"]);
            Assert.Equal("역삼동", (string)order["in_TARGET_DONGNM"]);
            Assert.Equal("127.036508", (string)order["in_TARGET_GPS_X"]);
            Assert.Equal("37.500020", (string)order["in_TARGET_GPS_Y"]);
            Assert.Equal("1203호", (string)order["in_TARGET_ADDR2"]);
            Assert.Equal("문 앞에 놓아주세요", (string)order["in_DVRY_MSPC"]);
            Assert.Equal("7", (string)order["in_PAY_GBN"]);
            Assert.Equal("Y", (string)order["in_ORDER_GBN"]);
        }

        /// <summary>
        /// No type in use (POS2 is known but not ticked 사용), an except keyword or no address
        /// sends nothing; an address only the keyword search finds is sent as the address
        /// search gives it for the keyword hit.
        /// </summary>
        [Fact]
        public void receiptsThatAreSkippedOrFoundByKeyword()
        {
            Assert.Contains("영수증 종류를 찾지 못하여", print(receipt("포장 주문서", "배달주소: 서울 강남구 테헤란로 152\n", "카드결제"), "영수증 종류를 찾지 못하여"));
            print(receipt("배달 주문서", "배달주소: 서울 강남구 테헤란로 152\n", "주문 취소"), "전송 제외 예약어 [취소]");
            print(receipt("배달 주문서", "", "선결제"), "주소를 찾지 못하여");
            Assert.Empty(storedOrders());

            print(receipt("배달 주문서", "배달주소: 코엑스 1층\n", "선결제"), "RESULT = ");

            JObject order = Assert.Single(storedOrders());
            Assert.Equal("코엑스 1층", (string)order["in_TARGET_ADDR3"]);
            Assert.Equal("서울 강남구 삼성동 159", (string)order["in_TARGET_ADDR1"]);
            Assert.Equal("서울 강남구 영동대로 513", (string)order["in_TARGET_ADDR_NEW"]);
            Assert.Equal("127.058880", (string)order["in_TARGET_GPS_X"]);
            Assert.Equal("9", (string)order["in_PAY_GBN"]);
        }

        /// <summary>
        /// The first order is answered after 6 s, longer than the timer's 5 s: it is sent once,
        /// and a receipt printed while it is sent is kept and sent next.
        /// </summary>
        [Fact]
        public void receiptPrintedWhileAnOrderIsSentIsSentNext()
        {
            List<string> aryAddresses = new List<string>();
            string strUrl = "http://127.0.0.1:" + StandIn.freePort() + "/";

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(strUrl);
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            string strBody = new StreamReader(context.Request.InputStream).ReadToEnd();

                            lock (aryAddresses)
                                aryAddresses.Add((string)JObject.Parse(strBody)["in_TARGET_ADDR3"]);
                            if (aryAddresses.Count == 1)
                                Thread.Sleep(6000);
                            context.Response.Close(Encoding.UTF8.GetBytes("{\"RESULT\": \"SUCCESS\"}"), false);
                        }
                    }
                    catch (Exception)
                    {
                        // The listener is stopped.
                    }
                }) { IsBackground = true }.Start();
                string strIni = Path.Combine(program.strFolder, "setting.ini");
                File.WriteAllText(strIni, File.ReadAllText(strIni).Replace(orders.strUrl + "/api/order.php", strUrl), new UTF8Encoding(false));

                print(receipt("배달 주문서", "배달주소: 서울 강남구 테헤란로 152\n", "카드결제"), "PARAMETER = ");
                print(receipt("배달 주문서", "배달주소: 코엑스 1층\n", "카드결제"), "");
                for (int i = 0; i < 200 && aryAddresses.Count < 2; i++)
                    Thread.Sleep(100);

                lock (aryAddresses)
                    Assert.Equal(new[] { "서울 강남구 테헤란로 152", "코엑스 1층" }, aryAddresses);
            }
        }
    }

    /// <summary>The receipt rules of Program that read no settings, reached by reflection.</summary>
    public class ParseTests
    {
        static string call(string strMethod, params object[] aryArguments)
        {
            return (string)ProgramRun.call(strMethod, aryArguments);
        }

        [Fact]
        public void parseStringCutsBetweenMarkers()
        {
            // Plain markers; the first start keyword that is found is used.
            Assert.Equal(" 23000", call("parseString", "결제금액: 23,000원\n", "합계:,결제금액:", "원"));
            // 0x markers are EUC-KR bytes, matched on whole bytes only: 강 is B0 AD, which holds
            // "0A" across its two bytes, and 1B 40 is a printer command.
            Assert.Equal(" 1203호", call("parseString", "강남\n\u001B@ 1203호\n메모", "0x1B40", "0x0A"));
            Assert.Equal(" 1203호", call("parseString", "강남\n 1203호\n메모", "0x0A", "0x0A"));
            Assert.Equal(" 서울 강남구", call("parseString", "주소: 서울 강남구\n상세", "주소:", "0x0A"));
            Assert.Equal(" 문 앞에 놓아주세요", call("parseString", "요청: 문 앞에\n 놓아주세요\n", "요청:", "EOF"));
            Assert.Equal("", call("parseString", "없음", "주소:", "EOF"));
        }

        [Fact]
        public void parseStringEndMarkerAtStart()
        {
            // A plain end marker at 0 is passed over for the next; a 0x one ends an empty field.
            Assert.Equal("", call("parseString", "금액:원 23,000원", "금액:", "원"));
            Assert.Equal("원 23000원", call("parseString", "금액:원 23,000원", "금액:", "원,EOF"));
            Assert.Equal("", call("parseString", "전화:\n010\n", "전화:", "0x0A"));
        }

        [Fact]
        public void makeParseStringDropsCommasNewlinesAndOtherCharacters()
        {
            Assert.Equal("서울 강남구 123 (A)", call("makeParseString", "서울,  강남구\n 1.2:3 (A)"));
        }

        [Fact]
        public void payMethodPrefersPrepaidThenCard()
        {
            Assert.Equal("9", call("getPayMethod", "카드결제 선결제", "카드결제", "선결제"));
            Assert.Equal("7", call("getPayMethod", "카드결제", "카드결제", "선결제"));
            Assert.Equal("1", call("getPayMethod", "현금", "카드결제", "선결제"));
        }
    }
}
