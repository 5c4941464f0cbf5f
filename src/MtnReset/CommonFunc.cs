/*
 * Lets a caller learn its own source line and file name: the caller-info attributes fill each
 * parameter in at the call site, so callers pass nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace MtnReset
{
    public class CommonFunc
    {
        /// <summary>
        /// 呼び出し元のLine数取得関数
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static UInt16 GetLine([CallerLineNumber] int line = 0)
        {
            // A line number above 65535 fails the UInt16 parse, so the result falls back to 0
            // instead of throwing.
            if (!UInt16.TryParse(line.ToString(),out UInt16 ret))
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// 呼び出し元のFile名取得関数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFileName([CallerFilePath] string path = "")
        {
            // Only the last path segment is returned, so a full path ending in Program.cs yields
            // Program.cs.
            return System.IO.Path.GetFileName(path);
        }
    }
}
