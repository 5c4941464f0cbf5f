/*
 * Tests EdgeService against the in-process edge_API tag table and starts MtnReset for real through
 * a WorkDir launcher. xUnit builds a new class instance for each test, so the constructor runs
 * before every test. The service singleton and the static tag table are not rebuilt, so tags and
 * values from earlier tests stay visible. RuntimeDefines seeds tags the way the runtime would.
 * RuntimeTag reads a tag back. Send moves into the work folder only for the length of one handler
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using EgMReset;
using RTedge;
using Xunit;
using static RTedge.EGDEFINE;

namespace ResetTests
{
    /// <summary>
    /// EdgeService は単一インスタンスで、ランタイムのタグ表もプロセスで一つなので、ここだけで試験する。
    /// Startup は MainWindow(WPF)を要するため、その手順をここで同じ順に踏む。
    /// </summary>
    public class EdgeServiceTests
    {
        private readonly EdgeService svc = EdgeService.GetInstance();

        public EdgeServiceTests()
        {
            // Every test starts in the INIT state, because an earlier test may have left the
            // shared instance at INITEND.
            svc.SetInitStatus(CDefine.INIT_STS_INIT);
            svc.EGAPI = new edge_API();
            // The private field "reset" is set through reflection with a fresh Reset object. If
            // the field is renamed, GetField returns null and this line throws
            // NullReferenceException.
            typeof(EdgeService).GetField("reset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(svc, new EgMReset.Reset());
            svc.CreateMntTag();
            svc.CreateIndicater();
        }

        // ランタイムが設定から作るタグ
        private void RuntimeDefines(string tail, egTagDataType type, ushort size, object value)
        {
            // The tag is created before it is written, because EgTagWrite returns -1 for an
            // unknown name. EgTagCreate keeps an existing tag, so calling this again for the same
            // tail only replaces the value.
            svc.EGAPI.EgTagCreate(svc.GetServiceTagName(tail), (ushort)type, size, "", "");
            svc.EGAPI.EgTagWrite(svc.GetServiceTagName(tail), value);
        }

        private object RuntimeTag(string tail)
        {
            object value = null;
            // Asserting 0 makes a missing tag fail the test at this point, rather than giving null
            // and failing later on a cast.
            Assert.Equal(0, svc.EGAPI.EgTagRead(svc.GetServiceTagName(tail), ref value));
            return value;
        }

        // "MtnReset.exe" は作業フォルダから見つかるので、その間だけ移る
        private int Send(WorkDir dir, int messNo, byte[] param)
        {
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir.Path);
            try
            {
                return svc.MsgHandler("EDGE", messNo, param);
            }
            finally
            {
                // The working folder is restored in finally, so a throwing handler cannot leave
                // the process inside a temp folder that is about to be deleted.
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void Messages_StartDeferredDuringSetup_PauseAndUnknownNumbers()
        {
            // In the INIT state, message 102 must return 0 and move the state to INITRUN while
            // ServiceIndRun stays false; the start is only deferred.
            Assert.Equal(0, svc.MsgHandler("EDGE", 102, new byte[0]));
            Assert.Equal(CDefine.INIT_STS_INITRUN, svc.InitState);
            Assert.False((bool)svc.ServiceIndRun.Value);

            svc.SetInitStatus(CDefine.INIT_STS_INITEND);
            Assert.Equal(0, svc.MsgHandler("EDGE", 102, new byte[0]));
            // Once setup is at INITEND, message 102 must set the Run tag to true and message 103
            // must set it back to false.
            Assert.True((bool)RuntimeTag("Run"));
            Assert.Equal(0, svc.MsgHandler("EDGE", 103, new byte[0]));
            Assert.False((bool)RuntimeTag("Run"));

            Assert.Equal(0, svc.MsgHandler("EDGE", 104, new byte[0]));
            // Message 104 is accepted with 0, while an unknown number such as 999 must give -1.
            Assert.Equal(-1, svc.MsgHandler("EDGE", 999, new byte[0]));
        }

        [Fact]
        public void ResetCommand_StartsMtnResetWithModeAndScriptFromTagsOrSetsErrorID()
        {
            using (var dir = new WorkDir())
            {
                // The space in the script name checks that the path still reaches MtnReset as a
                // single argument.
                string script = dir.Script("fail safe.sh", "echo failsafe >> shutdown.txt");
                RuntimeDefines("Mode", egTagDataType.DATA_TYPE_BYTE, 1, (byte)2);
                RuntimeDefines("ScriptPath", egTagDataType.DATA_TYPE_STR, 256, script);
                // GetProperty must copy the runtime's Mode and ScriptPath tags into the service's
                // values, as the next two asserts check.
                svc.GetProperty();
                Assert.Equal((byte)2, svc.Mode.Value);
                Assert.Equal(script, svc.Reset_ScriptPath.Value);
                svc.SetInitStatus(CDefine.INIT_STS_INITEND);
                svc.MsgHandler("EDGE", 102, new byte[0]);

                Assert.Equal(0, Send(dir, CDefine.EM_MAINTE_RESET, new byte[0]));

                // MtnReset runs as its own process, so the test polls for both lines. Mode 2 gives
                // the fail-safe output first and then "shutdown /r".
                Assert.True(WorkDir.WaitFor(() => dir.Lines("shutdown.txt").Length == 2));
                Assert.Equal(new[] { "failsafe", "shutdown /r" }, dir.Lines("shutdown.txt"));

                // With the launcher deleted, the process cannot start. The handler still returns 0
                // but must report ERR_NOT_START_PROCESS through the ErrorID tag and set Error to
                // true.
                File.Delete(dir.File("MtnReset.exe"));
                Assert.Equal(0, Send(dir, CDefine.EM_MAINTE_RESET, new byte[0]));
                Assert.Equal(CDefine.ERR_NOT_START_PROCESS, (uint)RuntimeTag("ErrorID"));
                Assert.True((bool)RuntimeTag("Error"));
            }
        }

        [Fact]
        public void TagTrigger_ResetsOnlyAfterSetupForListedTagsSetToOne()
        {
            using (var dir = new WorkDir())
            {
                RuntimeDefines("Mode", egTagDataType.DATA_TYPE_BYTE, 1, (byte)2);
                RuntimeDefines("ScriptPath", egTagDataType.DATA_TYPE_STR, 256, "");
                svc.GetProperty();
                svc.StartService();
                svc.EGAPI.EGFW.tagTriggerList.Add("TRIGGER.Reset");
                // 件数(2バイト)に続き arrNo, var: リスト外, 値0, 対象
                var param = new List<byte>(BitConverter.GetBytes((ushort)3));
                // The pairs are arrNo then var, one pair per entry. The entry (1,1) points past
                // the one-item trigger list, (0,0) is the listed tag with value 0, and (0,1) is
                // the only entry that should reset. That gives 2 + 3 × 8 = 26 bytes in all.
                foreach (int n in new[] { 1, 1, 0, 0, 0, 1 })
                {
                    param.AddRange(BitConverter.GetBytes(n));
                }

                // The reset command and the first trigger are sent while the status is still INIT,
                // and neither may lead to a reset.
                Assert.Equal(0, Send(dir, CDefine.EM_MAINTE_RESET, new byte[0]));
                Assert.Equal(0, Send(dir, 250, param.ToArray()));
                svc.SetInitStatus(CDefine.INIT_STS_INITEND);
                Assert.Equal(0, Send(dir, 250, param.ToArray()));

                Assert.True(WorkDir.WaitFor(() => dir.Lines("shutdown.txt").Length > 0));
                // Waiting a further two seconds after the first line catches any late reset. The
                // single "shutdown /r" line, with no fail-safe output since ScriptPath is empty,
                // shows that exactly one entry acted.
                Thread.Sleep(2000);
                Assert.Equal(new[] { "shutdown /r" }, dir.Lines("shutdown.txt"));
            }
        }

        [Fact]
        public void LiveTimer_CountsLiveAndErrorFollowsErrorID()
        {
            // The Live tag must exist before the timer starts, because writes to an unknown tag
            // fail.
            RuntimeDefines("Live", egTagDataType.DATA_TYPE_UINT, 4, (uint)0);
            var timer = new ServiceLiveIndicatorTimer(svc, 100);
            timer.RefleshStart();
            try
            {
                // Waiting until Live reaches 2 shows that the timer wrote at least twice.
                Assert.True(WorkDir.WaitFor(() => (uint)RuntimeTag("Live") >= 2));
                // The Error tag must follow ErrorID: any failure code turns it on, and SUCCESS
                // turns it off again.
                svc.ErrorID.Value = CDefine.ERR_NOT_START_PROCESS;
                Assert.True(WorkDir.WaitFor(() => (bool)RuntimeTag("Error")));
                svc.ErrorID.Value = CDefine.SUCCESS;
                Assert.True(WorkDir.WaitFor(() => !(bool)RuntimeTag("Error")));
            }
            finally
            {
                // Stopping in finally keeps the timer from writing into the shared tag table
                // during later tests.
                timer.RefleshStop();
            }
        }

        [Fact]
        public void GetProperty_TagMissingFromRuntimeKeepsItsValue()
        {
            // No test ever creates an AutoRun tag, so the read fails, and GetProperty must leave
            // the value that was set here.
            svc.AutoRun.Value = true;
            svc.GetProperty();
            Assert.True((bool)svc.AutoRun.Value);
        }
    }
}
