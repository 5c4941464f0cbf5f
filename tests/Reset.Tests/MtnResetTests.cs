/*
 * Runs the MtnReset program as a separate process in a WorkDir and checks the outcome only through
 * files in that folder. shutdown.txt shows which scripts ran, in what order, and which reset line
 * was written. The dated log shows error lines and where the log continues once a file is full.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ResetTests
{
    /// <summary>MtnReset.exe を README の起動コマンドどおり mono で動かす</summary>
    public class MtnResetTests
    {
        private static string LogName(string suffix = "")
        {
            // The name must match the program's daily log name, and a suffix such as "(1)" goes
            // before the extension.
            return "MtnReset_" + DateTime.Now.ToString("yyyyMMdd") + suffix + ".log";
        }

        [Fact]
        public void Arguments_RunFailSafeThenRemarkScriptAndResetByMode()
        {
            using (var dir = new WorkDir())
            {
                string failSafe = dir.Script("failsafe.sh", "echo failsafe >> shutdown.txt");
                string remark = dir.Script("remark.sh", "echo remark >> shutdown.txt");
                // The expected order puts the -f fail-safe script first, then the -e script, then
                // "shutdown /r" for mode 2, even though -f comes last among the arguments.
                dir.Run("-m=2", "-e=" + remark, "-f=" + failSafe);
                Assert.Equal(new[] { "failsafe", "remark", "shutdown /r" }, dir.Lines("shutdown.txt"));

                File.Delete(dir.File("shutdown.txt"));
                // With mode 0 only the fail-safe script runs, and no shutdown line is written.
                dir.Run("-m=0", "-f=" + failSafe);
                Assert.Equal(new[] { "failsafe" }, dir.Lines("shutdown.txt"));
            }
        }

        [Fact]
        public void Ini_ListsRunInOrderAndResetDefaultsToPowerOff()
        {
            using (var dir = new WorkDir())
            {
                foreach (string name in new[] { "a", "b", "c", "d" })
                {
                    dir.Script(name + ".sh", "echo " + name + " >> shutdown.txt");
                }
                // This INI covers whole-line and trailing ';' comments, spaces around '=', a count
                // written as 0x0002, the key spelled NUM, and a commented-out entry. Only a, b and
                // c may run.
                File.WriteAllText(dir.File("MtnReset.ini"),
                    "; MtnReset\r\n[failsafescript]\r\nNum = 0x0002 ;count\r\n1=./a.sh ;first\r\n2 = ./b.sh\r\n\r\n" +
                    "[ExecuteFiles]\r\nNUM=1\r\n;1=./b.sh\r\n1=./c.sh ; remark\r\n");
                dir.Run();
                // Without -m and without an OSResetExe section, the expected reset is "shutdown
                // /s".
                Assert.Equal(new[] { "a", "b", "c", "shutdown /s" }, dir.Lines("shutdown.txt"));

                // -m が無ければ、INI のリセットプログラムが shutdown の代わりに動く
                File.Delete(dir.File("shutdown.txt"));
                // An OSResetExe section makes d run in place of any shutdown line.
                File.AppendAllText(dir.File("MtnReset.ini"), "[OSResetExe]\r\nNum=1\r\n1=./d.sh\r\n");
                dir.Run();
                Assert.Equal(new[] { "a", "b", "c", "d" }, dir.Lines("shutdown.txt"));
            }
        }

        [Fact]
        public void MissingScript_LogsErrorWithoutDebugLinesAndStillShutsDown()
        {
            using (var dir = new WorkDir())
            {
                string missing = dir.File("missing.sh");
                // The fail-safe script does not exist. The log must name it in an ERR line and
                // contain no DBG lines, and mode 1 must still end with "shutdown /s".
                dir.Run("-m=1", "-f=" + missing);
                string[] log = dir.Lines(LogName());
                Assert.Contains(log, l => l.Contains(",ERR,") && l.Contains(missing));
                Assert.DoesNotContain(log, l => l.Contains(",DBG"));
                Assert.Equal(new[] { "shutdown /s" }, dir.Lines("shutdown.txt"));
            }
        }

        [Fact]
        public void LogAtRecordCap_ContinuesInNumberedFile()
        {
            using (var dir = new WorkDir())
            {
                // Today's log is filled with 1000 lines beforehand. It must stay at exactly 1000
                // lines, and the new ERR entry must go to the file with the "(1)" suffix.
                File.WriteAllLines(dir.File(LogName()), Enumerable.Repeat("old", 1000));
                dir.Run("-m=0", "-f=" + dir.File("missing.sh"));
                Assert.Equal(1000, dir.Lines(LogName()).Length);
                Assert.Contains(dir.Lines(LogName("(1)")), l => l.Contains(",ERR,"));
            }
        }
    }
}
