using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace QuasaTia.Tests
{
    public class StartTests
    {
        const string strSetting =
            "[SETTING]\nSHOP_ID=S100\nSHOP_TEL=0212345678\nSHOP_ADDRESS=서울 강남구 역삼동 736\n" +
            "SHOP_GPS_X=127.0366\nSHOP_GPS_Y=37.5006\nRADIUS=10\nSERIAL_PORT=/dev/null-port\nSERIAL_BIT_RATE=9600\n";

        /// <summary>
        /// The start is logged to the day's log beside the program, where logs older than 3
        /// days are deleted and other files kept.
        /// </summary>
        [Fact]
        public void startLogsAndKeepsRunning()
        {
            using (ProgramRun program = new ProgramRun(strSetting, "20000101.log", "notes.txt"))
            {
                string strLog = program.waitForLog("SERIAL PORT PARSE START");

                Assert.Contains("PROGRAM START", strLog);
                Assert.Contains("SERIAL PORT PARSE START", strLog);
                Assert.False(File.Exists(Path.Combine(program.strFolder, "log", "20000101.log")));
                Assert.True(File.Exists(Path.Combine(program.strFolder, "log", "notes.txt")));
                Thread.Sleep(1000);
                Assert.False(program.process.HasExited);
            }
        }

        /// <summary>
        /// The tray menu's last item, 종료, asks first: No keeps the program, Yes ends it.
        /// </summary>
        [Fact]
        public void exitFromTrayMenuAsksThenEnds()
        {
            Process trayer = Process.Start(new ProcessStartInfo("trayer", "--edge top --align left --widthtype request --height 24") { UseShellExecute = false });
            try
            {
                string strPanel = ProgramRun.run("timeout", "20 xdotool search --sync --name ^panel$").Split('\n')[0];

                using (ProgramRun program = new ProgramRun(strSetting))
                {
                    // The panel is as wide as its icons: it grows once the program's icon has docked.
                    for (int i = 0; i < 200 && ProgramRun.run("xdotool", "getwindowgeometry " + strPanel).Contains("Geometry: 2x"); i++)
                        Thread.Sleep(100);
                    Thread.Sleep(500);

                    answerExit(strPanel, "No");
                    Thread.Sleep(1500);
                    Assert.False(program.process.HasExited);

                    answerExit(strPanel, "Yes");
                    Assert.True(program.process.WaitForExit(10000));
                }
            }
            finally
            {
                trayer.Kill();
            }
        }

        static void answerExit(string strPanel, string strAnswer)
        {
            // 종료 is the menu's last item; the menu is opened again while the question has not come.
            for (int i = 0; i < 5; i++)
            {
                ProgramRun.run("xdotool", "mousemove --window " + strPanel + " 13 12 click 3");
                Thread.Sleep(1000);
                ProgramRun.run("xdotool", "key Up");
                Thread.Sleep(300);
                ProgramRun.run("xdotool", "key Return");
                if (ProgramRun.click(strAnswer, 5))
                    return;
            }
            Assert.Fail("종료 asked nothing");
        }
    }
}
