/*
 * Reads and writes values in a Windows-style INI file through the kernel32 profile-string
 * functions, then adds parsing rules on top. IniFile wraps the raw calls behind an indexer keyed
 * by section and key, always against the path given at construction. clIniFileIo builds on that
 * indexer in three ways. It returns strings with any trailing ';' comment stripped. It parses
 * integers in decimal or 0x-prefixed hex, falling back to a caller default on failure. It writes
 * new values while keeping a comment that followed the old value. No state is kept between calls
 * other than the path.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MtnReset
{
    public class IniFile
    {
        /// <summary>
        /// Passed unchanged to every profile call; kernel32 looks for a name without a directory in
        /// the Windows directory, not the working directory.
        /// </summary>
        private string filePath;

        // DLLをImport
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(
          string lpApplicationName,       // セクション名
          string lpKeyName,               // キー名
          string lpDefault,               // 初期値
          StringBuilder lpReturnedstring, // 取得値
          int nSize,                      // データ長
          string lpFileName);             // iniファイル

        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(
          string lpApplicationName,       // セクション名
          string lpKeyName,               // キー名
          string lpstring,                // 書き込む値
          string lpFileName);             // iniファイル

        //宣言部分はここまで


        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Reading passes an empty default, so a missing section or key reads as "", the same as a
        /// key whose value is empty.
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                // The API copies at most nSize characters including the terminating null, so a
                // stored value longer than 255 characters comes back cut off.
                var sb = new StringBuilder(256);
                GetPrivateProfileString(section, key, string.Empty, sb, sb.Capacity, this.filePath);
                return sb.ToString();
            }

            set
            {
                // Writing creates the file, section or key when absent and stores the value text
                // exactly as given.
                WritePrivateProfileString(section, key, value, this.filePath);
            }
        }

        /// <summary>
        /// Unlike the indexer getter, a missing key yields defaultvalue here, and values are cut
        /// off at 255 characters in the same way.
        /// </summary>
        public string GetValue(string section, string key, string defaultvalue)
        {
            var sb = new StringBuilder(256);
            GetPrivateProfileString(section, key, defaultvalue, sb, sb.Capacity, this.filePath);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Wraps one IniFile and adds comment stripping, integer parsing with hex support, and writes
    /// that preserve a trailing comment.
    /// </summary>
    class clIniFileIo
    {
        IniFile inip;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public clIniFileIo(String path)
        {
            inip = new IniFile(path);
        }
        /// <summary>
        /// コメント部分を除き、末尾の空白を削除
        /// </summary>
        private String fnStrSpt(String vaVal)
        {
            String wkStr;

            // Only the last ';' counts. "100 ;speed" becomes "100", and a value that starts with
            // ';' is all comment and becomes "".
            int s = vaVal.LastIndexOf(';');
            if (s > 0)
            {
                wkStr = vaVal.Substring(0, s);
            }
            else if (s == 0)
            {
                wkStr = "";
            }
            else
            {
                wkStr = vaVal;
            }
            wkStr = wkStr.TrimEnd();
            return wkStr;
        }

        /// <summary>
        /// iniﾌｧｲﾙから文字列を取り出す
        /// </summary>
        public String fnIniStr(String vaSect, String vaKey, String vaInitVal)
        {
            String wkStr;

            try
            {
                // An empty result is replaced by the default before stripping, so the default also
                // loses its comment; the integer overloads rely on this when they pass "value
                // ;comment".
                wkStr = inip[vaSect, vaKey];
                //Iniﾌｧｲﾙｱｸｾｽ失敗時の初期値は呼出し元が与える
                if (wkStr == "")
                {
                    //Key or Val がなかった場合、初期値設定
                    wkStr = vaInitVal;
                }
                wkStr = fnStrSpt(wkStr);   // コメント部分の除去
                return wkStr;
            }
            catch
            {
                return vaInitVal;
            }
        }

        /// <summary>
        /// Returns vaInitVal on any parse or overflow error. "0x1F" gives 31 and "-5" gives -5.
        /// </summary>
        private int fnGetBin(String vaVal, int vaInitVal)
        {
            String wkpred;
            int wkrtnval;

            wkpred = "";
            try
            {
                // Requiring more than two characters keeps a bare "0x" out of the hex branch; it
                // then fails the decimal parse and returns vaInitVal.
                if (vaVal.Length > 2)
                {
                    wkpred = vaVal.Substring(0, 2);
                }
                if (wkpred == "0x" || wkpred == "0X")
                {
                    wkrtnval = Convert.ToInt32(vaVal, 16);
                }
                else
                {
                    wkrtnval = Convert.ToInt32(vaVal);
                }
                return wkrtnval;
            }
            catch
            {
                return vaInitVal;
            }
        }
        /// <summary>
        /// iniﾌｧｲﾙから数値を取り出す
        /// </summary>
        public int fnIniStr(String vaSect, String vaKey, int vaInitVal, String vaComment)
        {
            String wkStr;
            int wkrtnval;

            try
            {
                // A comment lacking ';' gets " ;" prepended, so default 5 with comment "retry"
                // becomes "5 ;retry", which fnStrSpt strips back to "5".
                if (vaComment.LastIndexOf(';') < 0)
                {
                    vaComment = " ;" + vaComment;
                }
                wkStr = fnIniStr(vaSect, vaKey, vaInitVal.ToString() + vaComment);
                //指令値確認
                if (wkStr.Length == 0)
                {
                    // The text is empty only when the stored value is nothing but a comment, such
                    // as ";unused".
                    return vaInitVal;
                }
                wkrtnval = fnGetBin(wkStr, vaInitVal);
                return wkrtnval;
            }
            catch
            {
                return vaInitVal;
            }
        }
        /// <summary>
        /// iniﾌｧｲﾙから数値を取り出す
        /// </summary>
        public int fnIniStr(String vaSect, String vaKey, int vaInitVal)
        {
            String wkStr;
            int wkrtnval;

            try
            {
                wkStr = fnIniStr(vaSect, vaKey, vaInitVal.ToString());
                //指令値確認
                if (wkStr.Length == 0)
                {
                    return vaInitVal;
                }
                wkrtnval = fnGetBin(wkStr, vaInitVal);
                return wkrtnval;
            }
            catch
            {
                return vaInitVal;
            }
        }

        /// <summary>
        /// With n16 equal to 16, the default is built in hex form; any other n16 keeps it decimal.
        /// Parsing accepts either form regardless of n16.
        /// </summary>
        public int fnIniStr(String vaSect, String vaKey, int vaInitVal, int n16)
        {
            String wkInitVal;

            if (n16 == 16)
            {
                // X4 pads to at least four digits: 255 gives "0x00FF", and -1 gives "0xFFFFFFFF",
                // which fnGetBin parses back to -1.
                wkInitVal = "0x" + vaInitVal.ToString("X4");
            }
            else
            {
                wkInitVal = vaInitVal.ToString();
            }

            String wkStr = fnIniStr(vaSect, vaKey, wkInitVal);
            if (wkStr.Length == 0)
            {
                return vaInitVal;
            }
            int wkrtnval = fnGetBin(wkStr, vaInitVal);
            return wkrtnval;
        }

        public int fnIniStr(String vaSect, String vaKey, int vaInitVal, int n16, String vaComment)
        {
            String wkInitVal;

            if (n16 == 16)
            {
                wkInitVal = "0x" + vaInitVal.ToString("X4");
            }
            else
            {
                wkInitVal = vaInitVal.ToString();
            }

            if (vaComment.LastIndexOf(';') < 0)
            {
                vaComment = " ;" + vaComment;
            }
            // The comment exists only inside the default string, so it is never written to the
            // file; it is stripped again before parsing.
            String wkStr = fnIniStr(vaSect, vaKey, wkInitVal + vaComment);
            if (wkStr.Length == 0)
            {
                return vaInitVal;
            }
            int wkrtnval = fnGetBin(wkStr, vaInitVal);
            return wkrtnval;
        }

        /// <summary>
        /// iniﾌｧｲﾙに文字列を保存する
        /// </summary>
        public int fnIniStw(String vaSect, String vaKey, String vaInitVal)
        {
            String wkOldVal;
            String wkNewVal;
            int s;
            int wksh;

            try
            {
                //過去値取得
                wkOldVal = inip[vaSect, vaKey];
                if (wkOldVal != "")
                {
                    //ｺﾒﾝﾄ付きかどうか
                    s = wkOldVal.LastIndexOf(';');
                    // When the old value has a comment, the new value replaces the text before it
                    // and keeps the comment. For example, old "10 ;speed" with new "20" gives "20
                    // ;speed".
                    if (s >= 0)
                    {
                        //ｺﾒﾝﾄあり
                        wksh = fnStrSpt(wkOldVal).Length;  //過去値
                        // If the old value is only a comment, such as ";speed", a leading space is
                        // added so the result reads "20 ;speed" rather than "20;speed".
                        if (wksh == 0)
                        {
                            wkOldVal = " " + wkOldVal;
                        }
                        else
                        {
                            // wksh is the length of the stripped old value, so this substring is
                            // the trailing whitespace plus the comment, e.g. " ;speed".
                            wkOldVal = wkOldVal.Substring(wksh, wkOldVal.Length - wksh);
                        }
                        // The caller's value is stripped too, so a comment supplied in vaInitVal
                        // is dropped in favour of the stored one.
                        wkNewVal = fnStrSpt(vaInitVal) + wkOldVal;
                    }
                    else
                    {
                        //ｺﾒﾝﾄなし
                        wkNewVal = vaInitVal;
                    }
                }
                else
                {
                    wkNewVal = vaInitVal;
                }
                inip[vaSect, vaKey] = wkNewVal;
                // Returns 0 whenever no exception occurs and -1 otherwise; the indexer setter does
                // not read the API result.
                return 0;
            }
            catch
            {
                return (-1);
            }
        }
        /// <summary>
        /// iniﾌｧｲﾙに文字列を保存する(数値)
        /// </summary>
        public int fnIniStw(String vaSect, String vaKey, int vaInitVal)
        {
            return fnIniStw(vaSect, vaKey, vaInitVal.ToString());
        }

        public int fnIniStw(String vaSect, String vaKey, int vaInitVal, int n16)
        {
            String wkStr;
            if (n16 == 16)
            {
                // Uses the same "0x" plus X4 form as the hex read overload, so the value reads
                // back through fnGetBin.
                wkStr = "0x" + vaInitVal.ToString("X4");
            }
            else
            {
                wkStr = vaInitVal.ToString();
            }
            return fnIniStw(vaSect, vaKey, wkStr);
        }
    }
}
