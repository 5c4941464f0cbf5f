/*
 * Gives each test its own temp folder holding a shell launcher named MtnReset.exe, which runs the
 * real program under mono with the preload library and PATH taken from the repository's stubs
 * folder. Script writes executable scripts, and Run starts the launcher and waits for it. Lines
 * and WaitFor let tests read and poll the files it leaves, and Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ResetTests
{
    /// <summary>
    /// 一時作業フォルダ。README の起動コマンド(LD_PRELOAD, PATH, mono)で本物の MtnReset.exe を
    /// 起動するランチャーを "MtnReset.exe" の名前で置く。
    /// </summary>
    public sealed class WorkDir : IDisposable
    {
        public readonly string Path;

        public WorkDir()
        {
            Path = Directory.CreateTempSubdirectory("mtnreset").FullName;
            string root = AppContext.BaseDirectory;
            while (!System.IO.File.Exists(System.IO.Path.Combine(root, "EgMReset.slnx")))
            {
                // BaseDirectory ends in '/', and GetDirectoryName of a path ending in '/' returns
                // that same folder. Without TrimEnd the walk up toward EgMReset.slnx would never
                // climb.
                root = System.IO.Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string stubs = System.IO.Path.Combine(root, "stubs");
            string exe = System.IO.Path.Combine(AppContext.BaseDirectory, "MtnReset.exe");
            // "$@" passes the arguments through unchanged, and exec replaces the shell, so the
            // process that Run waits for is mono itself.
            Script("MtnReset.exe",
                $"LD_PRELOAD={stubs}/kernel32/bin/libkernel32.so PATH={stubs}:$PATH exec mono {exe} \"$@\"");
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>実行できるシェルスクリプトを書き、そのパスを返す</summary>
        public string Script(string name, string body)
        {
            string path = File(name);
            System.IO.File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Only the user gets read, write and execute permission. Execute permission is needed
            // because Run and the service start these files directly as programs.
            System.IO.File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        /// <summary>このフォルダで MtnReset を起動し、終了を待つ</summary>
        public void Run(params string[] args)
        {
            var info = new ProcessStartInfo(File("MtnReset.exe")) { WorkingDirectory = Path };
            foreach (string arg in args)
            {
                // ArgumentList hands each string over as one argument, so paths with spaces need
                // no quoting.
                info.ArgumentList.Add(arg);
            }
            using (Process p = Process.Start(info))
            {
                // After 60 seconds the child is killed and an exception is thrown, so a hung
                // MtnReset cannot stall the test run.
                if (!p.WaitForExit(60000))
                {
                    p.Kill();
                    throw new TimeoutException("MtnReset did not end");
                }
            }
        }

        /// <summary>ファイルの行を読む(無ければ空)</summary>
        public string[] Lines(string name)
        {
            // A missing file gives an empty array, so a WaitFor condition can poll before the file
            // has been written.
            return System.IO.File.Exists(File(name)) ? System.IO.File.ReadAllLines(File(name)) : new string[0];
        }

        /// <summary>条件が満たされるまで待つ(共有マシン向けに期限は長め)</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked at least once and then every 50 ms. On timeout the method
            // returns false instead of throwing, leaving the failure to the caller's Assert.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                // Only IOException is ignored, for example a file still open in a child process;
                // any other exception from the delete propagates.
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
