using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QuasaTia.Tests
{
    /// <summary>
    /// The settings window, opened in this process as the program opens it. Program.readIni and
    /// writeIni use setting.ini at Application.StartupPath (the test host's folder here); the
    /// Kakao stand-in answers the shop address look-up.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        static readonly string strIni = Path.Combine(Application.StartupPath, "setting.ini");
        // Program.log's own paths, so that they are removed wherever they land.
        static readonly string strLogFolder = Application.StartupPath + "\\log";
        static readonly string strLogFile = strLogFolder + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";

        readonly StandIn kakao = new StandIn("kakao.py");
        /// <summary>
        /// Read before the test runs, so Dispose deletes the log folder only when this test created
        /// it and leaves an existing one alone.
        /// </summary>
        readonly bool bLogFolderBefore = Directory.Exists(strLogFolder);
        readonly List<string> aryMessages = new List<string>();
        readonly FormMain formMain;

        public SettingsTests()
        {
            // ALL_POS_2 is left out and USE_POS_1 is empty, so the numbering tests start from no
            // type in use. RADIUS 10 and bit rate 9600 are the values expected to survive when
            // Apply stops early.
            File.WriteAllText(strIni,
                "[SETTING]\nKAKAO_URL=" + kakao.strUrl + "\nRADIUS=10\nSERIAL_BIT_RATE=9600\nALL_POS_1=POS1\nALL_POS_3=POS3\nUSE_POS_1=\n" +
                "[POS1]\nSEARCH_KEYWORD=주문서,배달\n", new UTF8Encoding(false));

            formMain = new FormMain();
            // Show rather than ShowDialog, so the constructor returns and the test thread can
            // drive the window.
            formMain.Show();
        }

        public void Dispose()
        {
            formMain.Dispose();
            kakao.Dispose();
            File.Delete(strIni);
            if (!bLogFolderBefore)
            {
                File.Delete(strLogFile);
                if (Directory.Exists(strLogFolder))
                    Directory.Delete(strLogFolder, true);
            }
        }

        static string readIni(string strSection, string strKey)
        {
            return (string)ProgramRun.call("readIni", strSection, strKey);
        }

        T control<T>(string strName)
        {
            // Reads a private FormMain field by name. If a control is renamed, GetField returns
            // null and this throws instead of returning a control.
            return (T)typeof(FormMain).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(formMain);
        }

        void fillShop(string strRadius, string strAddress)
        {
            control<TextBox>("textBoxShopId").Text = "S100";
            control<TextBox>("textBoxShopTel").Text = "0212345678";
            control<TextBox>("textBoxRadius").Text = strRadius;
            control<TextBox>("textBoxShopAddress").Text = strAddress;
            // 19200 differs from the ini's 9600, so a test can tell whether Apply got as far as
            // saving the bit rate.
            control<ComboBox>("comboBoxBitRate").SelectedItem = "19200";
            control<ComboBox>("comboBoxReceiptType").SelectedIndex = 0;
        }

        /// <summary>Presses Apply; every message box it shows is noted and answered OK.</summary>
        void apply()
        {
            Type typeMessageBox = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

            timer.Interval = 100;
            // PerformClick blocks while a message box is modal. The box's loop still runs this
            // tick, and setting DialogResult lets Apply continue.
            timer.Tick += (_sender, _event) =>
            {
                // The forms are copied with ToList, so the loop does not run over the live
                // collection while forms are being answered.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType() == typeMessageBox && form.Visible)
                    {
                        aryMessages.Add((string)typeMessageBox.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
            control<Button>("buttonApply").PerformClick();
            timer.Stop();
        }

        [Fact]
        public void applySavesShopAddressAsFoundAndTypeMarkers()
        {
            fillShop("5", "서울  강남구 테헤란로 152 ");
            Assert.Equal("주문서,배달", control<TextBox>("textBoxKeyword").Text);
            control<CheckBox>("checkBoxUse").Checked = true;
            control<TextBox>("textBoxPriceBefore").Text = "합계";
            control<TextBox>("textBoxAddressAfter").Text = "0x0A";
            control<TextBox>("textBoxMemoAfter").Text = "EOF";

            apply();

            Assert.Empty(aryMessages);
            Assert.Equal("S100", readIni("SETTING", "SHOP_ID"));
            Assert.Equal("5", readIni("SETTING", "RADIUS"));
            Assert.Equal("서울 강남구 테헤란로 152", readIni("SETTING", "SHOP_ADDRESS"));
            Assert.Equal("127.036508", readIni("SETTING", "SHOP_GPS_X"));
            Assert.Equal("37.500020", readIni("SETTING", "SHOP_GPS_Y"));
            Assert.Equal("19200", readIni("SETTING", "SERIAL_BIT_RATE"));
            Assert.Equal("POS1", readIni("SETTING", "USE_POS_1"));
            Assert.Equal("합계", readIni("POS1", "PRICE_BEFORE"));
            Assert.Equal("0x0A", readIni("POS1", "ADDRESS_AFTER"));
            Assert.Equal("EOF", readIni("POS1", "MEMO_AFTER"));
            // ALL_PREPAID is never set by this test, yet Apply writes N for it.
            Assert.Equal("N", readIni("POS1", "ALL_PREPAID"));
        }

        [Fact]
        public void applyKeepsRadiusOutside1To20()
        {
            fillShop("21", "");
            apply();

            // Only RADIUS keeps its old value. The new bit rate is still saved, so an out-of-range
            // radius does not stop the rest of Apply.
            Assert.Equal(new[] { "검색 반경은 1~20으로 입력해주세요." }, aryMessages);
            Assert.Equal("10", readIni("SETTING", "RADIUS"));
            Assert.Equal("19200", readIni("SETTING", "SERIAL_BIT_RATE"));
        }

        [Fact]
        public void applyStopsAtAnUnknownShopAddress()
        {
            fillShop("5", "서울 강남구 없는로 1");
            control<TextBox>("textBoxPriceBefore").Text = "합계";
            apply();

            // SHOP_ID is saved, but the bit rate and the POS1 markers are not. Apply stops at the
            // address look-up, after the shop id and before everything later.
            Assert.Equal(new[] { "매장 주소를 확인해주세요." }, aryMessages);
            Assert.Equal("S100", readIni("SETTING", "SHOP_ID"));
            Assert.Equal("", readIni("SETTING", "SHOP_ADDRESS"));
            Assert.Equal("9600", readIni("SETTING", "SERIAL_BIT_RATE"));
            Assert.Equal("", readIni("POS1", "PRICE_BEFORE"));
        }

        /// <summary>
        /// 사용 puts a type in the USE_POS list numbered as its ALL_POS list; unticked, only that
        /// whole name leaves the list.
        /// </summary>
        [Fact]
        public void applyWithUseTakesTypeInAndOutOfItsOwnList()
        {
            // POS10 contains POS1 as text, so unticking POS1 must remove only the exact list item.
            // Removing a substring would leave "0,POS1" or similar.
            ProgramRun.call("writeIni", "SETTING", "USE_POS_1", "POS10,POS1");
            fillShop("5", "");
            // The box comes up ticked because POS1 is already in USE_POS_1.
            Assert.True(control<CheckBox>("checkBoxUse").Checked);
            control<CheckBox>("checkBoxUse").Checked = false;
            apply();

            Assert.Equal("POS10", readIni("SETTING", "USE_POS_1"));

            control<ComboBox>("comboBoxReceiptType").SelectedItem = "POS3";
            control<CheckBox>("checkBoxUse").Checked = true;
            apply();

            // POS3 comes from ALL_POS_3, so it goes to USE_POS_3. USE_POS_2 stays empty, even
            // though no ALL_POS_2 exists.
            Assert.Equal("POS3", readIni("SETTING", "USE_POS_3"));
            Assert.Equal("", readIni("SETTING", "USE_POS_2"));
        }
    }

    /// <summary>The settings window in the running program, opened by the first start.</summary>
    public class SettingsRunTests
    {
        [Fact]
        public void confirmClosesAndRestartsListening()
        {
            // The empty SHOP_ID makes the first start ask for a shop code before opening settings.
            // The port path names no real device.
            using (ProgramRun program = new ProgramRun("[SETTING]\nSHOP_ID=\nRADIUS=10\nSERIAL_PORT=/dev/null-port\nSERIAL_BIT_RATE=9600\nALL_POS_1=POS1\n"))
            {
                // 매장 코드를 입력해주세요. is answered, then the settings window opens.
                Assert.True(ProgramRun.click("OK"));
                Assert.True(ProgramRun.click("확인"));

                string strLog = program.log();

                // Waits up to 10 s for the second start line, which only comes after 확인.
                for (int i = 0; i < 100 && Regex.Matches(strLog, "SERIAL PORT PARSE START").Count < 2; i++)
                {
                    Thread.Sleep(100);
                    strLog = program.log();
                }
                Assert.Contains("SERIAL PORT PARSE STOP", strLog);
                // Main leaves listening to the settings window: 확인's Closing handler and 확인 itself start it.
                Assert.Equal(2, Regex.Matches(strLog, "SERIAL PORT PARSE START").Count);
                // No visible window named QuasaTia is left once 확인 has been clicked.
                Assert.Equal("", ProgramRun.run("xdotool", "search --onlyvisible --name ^QuasaTia$"));
            }
        }
    }
}
