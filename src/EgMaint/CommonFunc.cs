/*
 * Small static helpers: the caller's file name and line for log messages, folder creation, path
 * normalisation, and a string list that quotes CSV fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EgMaint
{
    public class CommonFunc
    {
        /// <summary>
        /// 行数
        /// </summary>
        public static UInt16 GetLine([System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            UInt16 retUInt16 = 0;
            Boolean retBool = UInt16.TryParse(line.ToString(), out retUInt16);
            if (retBool == false)
            {
                retUInt16 = 0;
            }
            return retUInt16;
        }

        /// <summary>
        /// ファイル名
        /// </summary>
        public static String GetFileName([System.Runtime.CompilerServices.CallerFilePath] String path = "")
        {
            // Strips the directory from the caller's compile-time source path.
            String retStr = System.IO.Path.GetFileName(path);
            return retStr;
        }

        /// <summary>
        /// フォルダを作成
        /// </summary>
        public static Boolean gfMakeFolder(String srPath)
        {
            // Returns true when the folder already exists or was created, and false only when
            // CreateDirectory throws.
            if (System.IO.Directory.Exists(srPath))
            {
                return true;
            }
            try
            {
                System.IO.Directory.CreateDirectory(srPath);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// パス名の正当性を評価
        /// </summary>
        public static Boolean fnIsValidPath(ref String srPath)
        {
            try
            {
                // Replaces the caller's string with the absolute path. When GetFullPath throws,
                // for example on an empty string, the string stays unchanged and false is
                // returned.
                srPath = Path.GetFullPath(srPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public class CsvList<T> : List<string>
        {
            /// <summary>
            /// Hides List.Add with new, so the quoting only happens when the call is made through a
            /// CsvList reference. Example: a"b is stored as "a""b".
            /// </summary>
            new public void Add(string item)
            {
                string after = item.Replace("\"", "\"\"");
                base.Add( "\"" + after + "\"");
            }
        }
    }

}
