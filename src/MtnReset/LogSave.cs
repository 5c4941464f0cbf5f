/*
 * A single shared instance appends leveled, timestamped lines to daily log files in one folder.
 * When a file reaches a line limit, writing moves to a numbered file. Init must run before
 * LogOutput; until it does, each LogOutput call returns 1 and writes nothing. LogOutput checks the
 * level against a bit mask, re-selects the target file under a lock when needed, and hands the
 * line to WriteLog. WriteLog formats the line and increments the counter that drives the next
 * rollover. LogOutput returns 0 when written, 2 when filtered and 3 on an exception.
 */
using System;
using System.IO;
using System.Text;

namespace MtnReset
{
    public sealed class LogSave
    {
        /// <summary>
        /// Created eagerly with the private constructor, so GetInstance always returns this same
        /// object.
        /// </summary>
        private static LogSave logsave = new LogSave();

        private LogSave() { }

        public static LogSave GetInstance()
        {
            return logsave;
        }

        /// <summary>
        /// Each level is a distinct bit, so a filter of INF|ERR (5) passes info and error lines
        /// only.
        /// </summary>
        public const ushort INF = 1;
        public const ushort CRT = 2;
        public const ushort ERR = 4;
        public const ushort DBG1 = 8;
        public const ushort DBG2 = 16;

        private string szlogname;
        private string szlogdestpath;
        private ushort uilevelfilter;
        /// <summary>
        /// Maximum number of lines per file before a new file is chosen.
        /// </summary>
        private ushort uirecord;
        private ushort uiLineCount;
        /// <summary>
        /// Suffix number for overflow files; it is reset only when the base file for the day does
        /// not exist.
        /// </summary>
        private ushort uiSameFileCount;
        private bool boInitComp;
        /// <summary>
        /// True while szLogFilePath is settled; false makes the next LogOutput re-check the folder
        /// and pick a file.
        /// </summary>
        private bool boWriteNow;

        private string szLogFileName;
        private string szLogFilePath;

        object Lock = new object();

        /// <summary>
        /// Can be called again to change settings; it resets the line count and forces the file to
        /// be chosen afresh on the next output.
        /// </summary>
        public bool Init(
                    string szLogName,
                    string szLogDestPath,
                    ushort uiLevelFilter,
                    ushort uiRecord
        )
        {
            try
            {
                szlogname = szLogName;
                szlogdestpath = szLogDestPath;
                uilevelfilter = uiLevelFilter;
                uirecord = uiRecord;
                uiLineCount = 0;
                boWriteNow = false;
                boInitComp = true;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ResetLevelFilter(ushort uiLevelFilter)
        {
            try
            {
                uilevelfilter = uiLevelFilter;
                return true;
            }
            catch
            {
                return false;
            }

        }

        public int LogOutput(
                    ushort uiLevel,
                    uint ulErrCode,
                    string szMsg
        )
        {
            try
            {
                // The lock covers the counters and the chosen path, so concurrent callers cannot
                // both select files or interleave a count.
                lock (this.Lock)
                {
                    if (!boInitComp)
                    {
                        return 1;
                    }

                    // Example: a filter of 5 with DBG1 (8) gives 5 & 8 = 0, so the line is dropped
                    // and 2 is returned.
                    if ((uilevelfilter & uiLevel) == 0)
                    {
                        return 2;
                    }

                    if (uiLineCount >= uirecord)
                    {
                        boWriteNow = false;
                    }
                    if (!boWriteNow)
                    {
                        uiLineCount = 0;

                        DateTime dtNow = DateTime.Now;
                        var di = new DirectoryInfo(szlogdestpath);
                        if (!di.Exists)
                        {
                            di.Create();
                        }

                        // The date is read only when a file is selected, so lines keep going to
                        // the same file past midnight until the line limit forces a new selection.
                        szLogFileName = szlogname + "_" + dtNow.ToString("yyyyMMdd") + ".log";
                        szLogFilePath = System.IO.Path.Combine(szlogdestpath, szLogFileName);

                        //上書前にファイルの存在と記録数を確認
                        if (!System.IO.File.Exists(szLogFilePath))
                        {
                            uiSameFileCount = 0; //すでに起動した直後などでも同一ファイルカウンタ=0へ
                            System.IO.FileStream fs = File.Create(szLogFilePath);
                            fs.Close();
                        }
                        else
                        {
                            //ファイルの記録数確認
                            using (StreamReader sr = File.OpenText(szLogFilePath))
                            {
                                // Existing lines are counted so the limit covers what was written
                                // before, including by an earlier run.
                                while ((sr.ReadLine()) != null)
                                {
                                    uiLineCount++;
                                }

                                // With uirecord 1000 and a full base file, the counter goes from 0
                                // to 1 and writing moves to "name_yyyyMMdd(1).log"; lines already
                                // in that numbered file are not counted.
                                if (uiLineCount >= uirecord)
                                {
                                    uiLineCount = 0;
                                    uiSameFileCount++;
                                    szLogFileName = szlogname + "_" + dtNow.ToString("yyyyMMdd") + "(" + uiSameFileCount + ").log";
                                    szLogFilePath = System.IO.Path.Combine(szlogdestpath, szLogFileName);
                                }
                            }
                        }
                        boWriteNow = true;
                    }
                    // Runs for every line that passes the filter, after any file selection above.
                    WriteLog(szLogFilePath, uiLevel, ulErrCode, szMsg);
                }
                return 0; //normal close
            }
            catch
            {
                // Any I/O failure, such as an unreachable folder, ends here and returns 3.
                return 3;
            }
        }

        private bool WriteLog(
                    string LogFilePath,
                    ushort uiLevel,
                    uint ulErrCode,
                    string cMsg
        )
        {
            try
            {
                DateTime dtNow = DateTime.Now;
                string szlevel;

                // Only single-bit levels get a name; a combined value such as 3 is logged with an
                // empty level field.
                switch (uiLevel)
                {
                    case INF: szlevel = "INF"; break;
                    //'警告
                    case CRT: szlevel = "CRT"; break;
                    //'エラー
                    case ERR: szlevel = "ERR"; break;
                    //'デバッグコード最小限
                    case DBG1: szlevel = "DBG1"; break;
                    //'デバッグコード開発用
                    case DBG2: szlevel = "DBG2"; break;
                    default: szlevel = ""; break;
                }
                using (StreamWriter sw = new StreamWriter(LogFilePath, true, Encoding.GetEncoding("UTF-8")))
                {

                    // The code is printed as lowercase hex of at least four digits, so 31 appears
                    // as 0x001f; the timestamp uses the current culture's default format.
                    string wkmsg = string.Format("{0},{1},0x{2:x4},{3}", dtNow, szlevel, ulErrCode, cMsg);
                    sw.WriteLine(wkmsg);
                    // The count rises only after a successful write, so a failed write does not
                    // move the file toward rollover.
                    uiLineCount += 1;
                }
                return true; // normal close
            }
            catch
            {
                return false;
            }
        }

        #region public変数

        // 実行確認離を表示させるユニークなログ
        public static readonly uint EXE_START = 0x00000000;
        public static readonly uint EXE_STOP = 0x00000001;
        public static readonly uint RTOS_START = 0x00001000;
        public static readonly uint RTOS_STOP = 0x00001001;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint API_Err = 0x00001000;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint StartupArg = 0x00002000;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint XMLFile = 0x00004000;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint TryCatch_Err = 0x00005000;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint PARAMETER_Err = 0x00006000;

        // 該当箇所以外でこのエラーがでた場合は、よければ消して良し。
        public static readonly uint INFO = 0x00009000;

        /// <summary>
        /// These values overlap with codes above; 0x1000 is also API_Err and RTOS_START, so a
        /// logged code alone does not identify which one was meant.
        /// </summary>
        public static readonly uint IN_PARAMETER = 0x1000;
        public static readonly uint OUT_PARAMETER = 0x2000;
        public static readonly uint Function_StartEnd = 0x3000;

        #endregion
    }
}
