/*
 * Starts the external MtnReset.exe with the reset mode and an optional script path, without
 * waiting for it to finish. The process object is disposed when the process exits.
 */
using RTedge;
using System;
using System.Diagnostics;
using System.Reflection;


// ************************************************
namespace EgMReset
{
    public class Reset
    {
        EdgeService EGS = EdgeService.GetInstance();

        public Reset()
        {

        }

        /********************************************************
         * リセット実行機能
         * ******************************************************/
        public void Execute(Int32 mode, String ScriptPath)
        {
            try
            {

                String Arguments1 = "";
                String Arguments2 = "";

                Arguments1 = "-m=" + mode.ToString();
                if (ScriptPath.Length > 0)
                {
                    // Example: mode 1 and the path x "y".txt give the arguments -m=1 -f="x y.txt";
                    // embedded quotes are removed so the path stays one quoted argument. With an
                    // empty path only -m=1 and a trailing space are passed.
                    Arguments2 = "-f=" + @"""" + ScriptPath.Replace("\"", "") + @"""";
                }

                Process proc = new Process();
                proc.StartInfo.FileName = "MtnReset.exe";
                proc.StartInfo.Arguments = Arguments1 + " " + Arguments2;   // 引数
                // Exited is only raised when EnableRaisingEvents is set; its handler disposes the
                // process.
                proc.EnableRaisingEvents = true;
                proc.Exited += new EventHandler(proc_Exited);

                // Start throws when the file cannot be found, so that case lands in the catch
                // below, which sets ErrorID as well.
                if (!proc.Start())
                {
                    EGS.SetErrorID(CDefine.ERR_NOT_START_PROCESS);
                    EGS.PrintLog("ERR", "MtnReset.exe の起動に失敗しました。 ファイルが存在するか確認してください");
                }

            }
            catch (Exception e)
            {
                EGS.SetErrorID(CDefine.ERR_NOT_START_PROCESS);
                EGS.PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
            }
        }
        public void proc_Exited(object sender, EventArgs e)
        {
            ((Process)sender).Dispose();
        }
    }

}
