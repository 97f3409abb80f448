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
    /// An empty or null command skips the run and leaves both outputs null; a child still running
    /// after the given seconds is ended, and 0 waits without a limit.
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
                // Both streams are read while the child runs, so it never blocks on a full pipe.
                var outputTask = p.StandardOutput.ReadToEndAsync();
                var errorTask = p.StandardError.ReadToEndAsync();
                if (seconds == 0)
                {
                    p.WaitForExit();
                }
                else if (!p.WaitForExit(seconds * 1000))
                {
                    // Ended, so the reads below end too, with what it wrote until then.
                    p.Kill();
                }

                output = outputTask.Result;
                error = errorTask.Result;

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
