using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

// The X display and the tray are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuasaTia.Tests
{
    /// <summary>
    /// The built QuasaTia.exe run as its users run it (mono, MONO_IOMAP=all), from a folder of
    /// its own with the given setting.ini beside it, and in its log folder the given files,
    /// last written 4 days ago. Dispose ends it and removes the folder.
    /// </summary>
    class ProgramRun : IDisposable
    {
        public readonly string strFolder;
        public readonly Process process;

        public ProgramRun(string strSetting, params string[] aryOldLogFiles)
        {
            string strBin = Path.GetDirectoryName(typeof(FormMain).Assembly.Location);

            strFolder = Path.Combine(Path.GetTempPath(), "quasatia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            foreach (string strFile in Directory.GetFiles(strBin))
                File.Copy(strFile, Path.Combine(strFolder, Path.GetFileName(strFile)));
            File.WriteAllText(Path.Combine(strFolder, "setting.ini"), strSetting, new UTF8Encoding(false));
            Directory.CreateDirectory(Path.Combine(strFolder, "log"));
            foreach (string strFile in aryOldLogFiles)
            {
                File.WriteAllText(Path.Combine(strFolder, "log", strFile), "");
                File.SetLastWriteTime(Path.Combine(strFolder, "log", strFile), DateTime.Now.AddDays(-4));
            }

            ProcessStartInfo info = new ProcessStartInfo("mono", "QuasaTia.exe");
            info.WorkingDirectory = strFolder;
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(info);
        }

        public string log()
        {
            string strLog = Path.Combine(strFolder, "log", DateTime.Now.ToString("yyyyMMdd") + ".log");

            return File.Exists(strLog) ? File.ReadAllText(strLog) : "";
        }

        /// <summary>Waits until the log holds the text; returns the log.</summary>
        public string waitForLog(string strText, int nSeconds = 20)
        {
            for (int i = 0; i < nSeconds * 10 && !log().Contains(strText); i++)
                Thread.Sleep(100);
            return log();
        }

        /// <summary>Calls a static method of Program, public or not, in this process.</summary>
        public static object call(string strMethod, params object[] aryArguments)
        {
            MethodInfo method = typeof(FormMain).Assembly.GetType("QuasaTia.Program").GetMethod(strMethod, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

            return method.Invoke(null, aryArguments);
        }

        public static string run(string strFile, string strArguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(strFile, strArguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            using (Process child = Process.Start(info))
            {
                string strOutput = child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                return strOutput.Trim();
            }
        }

        /// <summary>
        /// Clicks the visible control that shows this text until it is gone, as every button
        /// clicked here closes its window; false when none came within the time. Mono names each
        /// control's X window after its text; names are compared here, as xdotool's --name
        /// misses Hangul.
        /// </summary>
        public static bool click(string strText, int nSeconds = 10)
        {
            bool bClicked = false;

            for (int i = 0; i < nSeconds * 5; i++)
            {
                string[] aryWindows = run("xdotool", "search --onlyvisible --name .").Split('\n');
                string[] aryNames = run("xdotool", "search --onlyvisible --name . getwindowname %@").Split('\n');
                int nIndex = Array.IndexOf(aryNames, strText);

                if (nIndex < 0 && bClicked)
                    return true;
                if (nIndex >= 0 && aryWindows.Length == aryNames.Length)
                {
                    run("xdotool", "mousemove --window " + aryWindows[nIndex] + " 5 5 click 1");
                    bClicked = true;
                    Thread.Sleep(800);
                }
                Thread.Sleep(200);
            }
            return false;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
            Directory.Delete(strFolder, true);
        }
    }
}
