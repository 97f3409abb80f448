using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/**
 * 命令行工具类
 */
public class CommandExecuter
{
    /// <summary>
    /// An empty or null command skips the run and leaves both outputs null; seconds is passed to
    /// WaitForExit in milliseconds, and 0 waits without a limit.
    /// </summary>
    public static void Execute(string filename, string command, out string output, out string error, int seconds = 0)
    {
        output = null;
        error = null;

        if (command != null && !command.Equals(string.Empty))
        {
            var p = new Process();
            var pStartInfo = new ProcessStartInfo
            {
                FileName = filename,
                Arguments = command,
                UseShellExecute = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            p.StartInfo = pStartInfo;

            if (p.Start())
            {
                if (seconds == 0)
                {
                    // Output is read only after exit, so a child that fills a redirected pipe can
                    // block and never exit.
                    p.WaitForExit();
                }
                else
                {
                    p.WaitForExit(seconds);
                }

                output = p.StandardOutput.ReadToEnd();
                error = p.StandardError.ReadToEnd();

                // An empty error string is turned into null, so callers test only for null.
                if (string.IsNullOrEmpty(error))
                {
                    error = null;
                }
            }

            if (p != null)
            {
                p.Close();
            }
        }
    }
}
