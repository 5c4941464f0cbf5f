/*
 * Runs a maintenance reset sequence. Options from the command line and lists from an INI file
 * choose three stages, run in a fixed order: fail-safe scripts, note-output scripts, then either
 * reset programs or a shutdown.exe call. The constructor fills the argument fields and the three
 * lists, and execute later reads them. execute sets _bIsAdmin before any program starts, and
 * execExecuteFile reads that flag. Each runner catches and logs its own exceptions, so a failed
 * step lets the sequence go on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace MtnReset
{
    public class Executer
    {
        /// <summary>
        /// This is the process-wide logger instance, so the Init call in the constructor sets the
        /// name, folder and filter for every later LogOutput call.
        /// </summary>
        private LogSave _logSave;
        /// <summary>
        /// This stays null until GetIniData runs, so GetInitStrList needs GetIniData to run first.
        /// </summary>
        private clIniFileIo _iniFile;
        /// <summary>
        /// These three lists are appended to, never cleared, so a second GetIniData call would add
        /// every entry again. Duplicate entries are kept and run once per copy.
        /// </summary>
        List<string> _FailSafeScriptList = new List<string>();
        List<string> _ExecPathList = new List<string>();
        List<string> _ResetPathList = new List<string>();

        private string LOG_NAME = "MtnReset";
        /// <summary>
        /// A bit filter of 7 keeps ERR messages and drops DBG2, so the start and end messages in
        /// this class are not written at this level.
        /// </summary>
        private UInt16 _LogLevel = 7;
        private string INI_FILE_PATH = "./MtnReset.ini";
        private string M_FPATH = "-f=";   // フェールセーフスクリプトファイルのパス
        private string M_EPATH = "-e=";   // 備考出力スクリプトファイルのパス
        private string M_MODE = "-m=";  // モード各種
        private string ArgFailSafeScript = "";  // コマンドライン引数から受け取るフェールセーフスクリプト
        private string ArgExecuteFile = "";       // コマンドライン引数から受け取る出力スクリプト
        /// <summary>
        /// Empty without a -m option: the INI reset program list runs, or, with no list, the
        /// computer shuts down.
        /// </summary>
        private string ArgReset = "";          // コマンドライン引数から受け取るリセット系コマンド追加
        /// <summary>
        /// This is false until execute sets it. A direct call to execExecuteFile before execute
        /// therefore never uses the RunAs verb.
        /// </summary>
        private Boolean _bIsAdmin = false;
        /// <summary>
        /// Command-line options are read before the INI file, but in execute the command-line value
        /// takes priority over the INI list.
        /// </summary>
        public Executer(string[] args)
        {
            // The log goes to the working directory with at most 1000 lines per file before a
            // numbered file is used.
            _logSave = LogSave.GetInstance();
            _logSave.Init(LOG_NAME, "./", _LogLevel, 1000);
            //引数取得
            GetArg(args);
            // 設定ファイル取得
            GetIniData();
        }
        /// <summary>
        /// 引数取得関数
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int GetArg(String[] args)
        {
            // A null args array throws on args.Length, is logged here and gives -1. The
            // constructor ignores this return value.
            try
            {
                string strMode;
                if (args.Length > 0)
                {
                    // A later argument of the same kind overwrites an earlier one, so "-m=1 -m=2"
                    // ends as a reboot.
                    for (int i = 0; i < args.Length; i++)
                    {
                        string arg = args[i];
                        // Contains rather than StartsWith, so the option text can match anywhere
                        // in the argument; Substring still cuts from the start, by the prefix
                        // length.
                        if (arg.Contains(M_FPATH))
                        {
                            ArgFailSafeScript = arg.Substring(M_FPATH.Length);
                            continue;
                        }
                        if (arg.Contains(M_EPATH))
                        {
                            ArgExecuteFile = arg.Substring(M_EPATH.Length);
                            continue;
                        }
                        // Options are tested in the order -f=, -e=, -m=, and continue skips the
                        // rest. An argument that contains more than one option is taken as the
                        // first one that matches.
                        if (arg.Contains(M_MODE))
                        {
                            strMode = arg.Substring(M_MODE.Length);
                            switch (strMode)
                            {
                                // "-" means no reset; any unknown mode keeps the previous value,
                                // normally empty.
                                case "0": ArgReset = "-"; break;         // フェールセーフスクリプトのみ
                                // These are standard shutdown.exe switches: /s shuts down, /r
                                // restarts, and -f forces running applications to close.
                                case "1": ArgReset = "/s"; break;        // シャットダウン実行
                                case "2": ArgReset = "/r"; break;        // リブート実行
                                case "3": ArgReset = "/s -f"; break;     // シャットダウン実行
                                case "4": ArgReset = "/r -f"; break;     // リブート実行
                                default: break;
                            }

                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                "ファイル名:" + CommonFunc.GetFileName() +
                ",Line:" + CommonFunc.GetLine() +
                ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                ex.Message);
                return (-1);
            }
            return 0;
        }
        /// <summary>
        /// 設定ファイル取得関数
        /// </summary>
        /// <returns></returns>
        public int GetIniData()
        {
            try
            {
                // iniファイル内の該当セクションの入力を受け持つ関数オブジェクト生成
                _iniFile = new clIniFileIo(INI_FILE_PATH);

                // Each GetInitStrList call catches its own exceptions, so a failure in one section
                // still lets the next sections load.
                string strSectionName = "FailSafeScript";
                GetInitStrList(strSectionName, ref _FailSafeScriptList);
                strSectionName = "ExecuteFiles";
                GetInitStrList(strSectionName, ref _ExecPathList);
                strSectionName = "OSResetExe";
                GetInitStrList(strSectionName, ref _ResetPathList);
            }
            catch (Exception ex)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                "ファイル名:" + CommonFunc.GetFileName() +
                ",Line:" + CommonFunc.GetLine() +
                ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                ex.Message);
                return (-1);
            }
            return 0;
        }
        /// <summary>
        /// リセットを実行
        /// </summary>
        /// <returns></returns>
        public int execute()
        {
            // This DBG2 message is dropped by the level-7 filter set in the constructor.
            this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execute開始");

            // 管理者権限取得
            this._bIsAdmin = IsAdministrator();

            // フェールセーフスクリプトを実行
            if (ArgFailSafeScript.Length > 0)
            {
                // A single command-line script replaces the whole INI FailSafeScript list, not
                // just one entry of it.
                execExecuteFile(ArgFailSafeScript);
            }
            else if (_FailSafeScriptList.Count > 0)
            {
                execExecuteFiles(_FailSafeScriptList);
            }

            //// 備考出力スクリプトを実行
            if (ArgExecuteFile.Length > 0)
            {
                // A command-line file replaces the ExecuteFiles list in the same way.
                execExecuteFile(ArgExecuteFile);
            }
            else if (_ExecPathList.Count > 0)
            {
                execExecuteFiles(_ExecPathList);
            }

            //// リセット行う
            if (ArgReset.Length > 0)
            {
                // The case-insensitive match with "-" is mode 0: scripts only, with no shutdown.
                if (string.Compare("-", ArgReset, true) != 0)
                {
                    // Mode 1, for example, passes "/s", so shutdown.exe is asked for a normal
                    // shutdown.
                    execOSReset(ArgReset);
                }
            }
            else if (_ResetPathList.Count > 0)
            {
                // Reset programs from the OSResetExe section run as plain programs, and
                // shutdown.exe is not called.
                execExecuteFiles(_ResetPathList);
            }
            else
            {
                // With no -m option and an empty OSResetExe list, the default is a normal
                // shutdown.
                execOSReset("/s");
            }

            this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execute終了");
            // Always returns 0, so the process exit code from Main is 0 whatever happened in the
            // stages.
            return 0;
        }

        /// <summary>
        /// 管理者権限かどうか判断するためのメソッド
        /// </summary>
        /// <returns>管理者ならtrue</returns>
        public static Boolean IsAdministrator()
        {

            // This checks the token of the current process. Under UAC, a process of an
            // administrator account that is not elevated gets false.
            WindowsIdentity winIdentity = WindowsIdentity.GetCurrent();

            WindowsPrincipal winPrincipal = new WindowsPrincipal(winIdentity);

            return winPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// iniファイルの指定セクションから実行ファイルのリストを取得する関数
        /// </summary>
        /// <param name="srSectionName"></param>
        /// <param name="_List"></param>
        public void GetInitStrList(string srSectionName, ref List<string> _List)
        {
            try
            {
                //セクション内のListの数を取得
                int listNum = _iniFile.fnIniStr(srSectionName, "Num", 0);
                long i = 1;
                // Keys are "1" through Num. With Num=3, keys 1, 2 and 3 are read, and any key past
                // Num is ignored.
                for (i = 1; i <= listNum; i++)
                {
                    // The string overload removes text after the last ';' and trims the end. A
                    // missing key becomes "" and is skipped, so a gap in the numbering only drops
                    // that entry.
                    string strExecFilePath = _iniFile.fnIniStr(srSectionName, i.ToString(), "");
                    if (strExecFilePath.Length > 0)
                    {
                        _List.Add(strExecFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                "ファイル名:" + CommonFunc.GetFileName() +
                ",Line:" + CommonFunc.GetLine() +
                ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                ex.Message);
            }
        }

        /// <summary>
        /// Runs shutdown.exe with the given switches. If it cannot be started, the error is logged
        /// and execute continues.
        /// </summary>
        public void execOSReset(string arg)
        {
            try
            {
                //開始メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFile開始");

                // UseShellExecute is false, so shutdown.exe is found through the usual executable
                // search path.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",   //実行するファイル名
                    Arguments = arg,   //コマンドライン引数
                    UseShellExecute = false,
                    CreateNoWindow = false
                };

                using (Process p = Process.Start(startInfo))
                {
                    // Blocks until shutdown.exe returns, which happens after it has scheduled the
                    // shutdown or restart, not after the computer goes down.
                    p.WaitForExit();
                }

                //終了メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFile終了");
            }
            catch (Exception err)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                    "ファイル名:" + CommonFunc.GetFileName() +
                    ",Line:" + CommonFunc.GetLine() +
                    ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                    err.Message + " 実行ファイル名 : shutdown.exe");
            }
        }

        /// <summary>
        /// 実行ファイルを実行する
        /// </summary>
        /// <param name="path"></param>
        public void execExecuteFile(string path)
        {
            try
            {
                //開始メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFile開始");

                using (System.Diagnostics.Process p =
                    new System.Diagnostics.Process())
                {
                    // UseShellExecute defaults to true on .NET Framework, so the path may also be a
                    // document or script opened by its file association.
                    p.StartInfo.FileName = path;

                    // The RunAs verb only has an effect through shell execute, which is the
                    // default here.
                    if (_bIsAdmin)
                    {
                        p.StartInfo.Verb = "RunAs";
                    }

                    // A missing file, or an elevation prompt that is cancelled, throws here and is
                    // logged in the catch below. Only this entry is lost.
                    p.Start();
                    // Each program runs to the end before the next one starts; a program that hangs
                    // stops the whole sequence.
                    p.WaitForExit();
                }

                //終了メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFile終了");
            }
            catch (Exception err)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                    "ファイル名:" + CommonFunc.GetFileName() +
                    ",Line:" + CommonFunc.GetLine() +
                    ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                    err.Message + " 実行ファイル名 : " + path);
            }
        }
        /// <summary>
        /// リスト分の実行ファイルを実行する
        /// </summary>
        /// <param name="List"></param>
        public void execExecuteFiles(List<string> List)
        {
            try
            {
                //開始メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFiles開始");

                // Because execExecuteFile catches its own exceptions, a failing entry does not
                // stop the later entries in the list.
                int max = List.Count();
                int i = 0;
                string path;
                for (i = 0; i < max; i++)
                {
                    path = List[i];
                    execExecuteFile(path);
                    // Waits one second after each program, including the last one.
                    Thread.Sleep(1000);
                }

                //終了メッセージ
                this._logSave.LogOutput(
                        LogSave.DBG2, LogSave.Function_StartEnd,
                        "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() +
                        ",execExecuteFiles終了");
            }
            catch (Exception err)
            {
                _logSave.LogOutput(LogSave.ERR, CDefine.ERR_TRY_CATCH,
                    "ファイル名:" + CommonFunc.GetFileName() +
                    ",Line:" + CommonFunc.GetLine() +
                    ",Try-catch,関数名:fnInitCam,メッセージ内容:" +
                    err.Message);
            }
        }

        #region 行番号の取得用

        /// <summary> 呼び出し元のLine数取得関数 </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public UInt16 GetLine([CallerLineNumber] int line = 0)
        {
            // CallerLineNumber fills line at compile time. A value above 65535 does not fit
            // UInt16, and 0 is returned.
            if (!UInt16.TryParse(line.ToString(), out UInt16 ret))
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>  呼び出し元のFile名取得関数 </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetFileName([CallerFilePath] string path = "")
        {
            // This strips the directory from the caller's compile-time source path, so only a name
            // such as "Executer.cs" is left.
            return System.IO.Path.GetFileName(path);
        }

        #endregion
    }
}
