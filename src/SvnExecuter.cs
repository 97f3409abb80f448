using System;

/// <summary>
/// Runs the svn client through CommandExecuter, with the stored credentials when they are set.
/// svn never prompts (--non-interactive), so a missing login shows up in error instead.
/// </summary>
public class SvnExecuter
{
    public static string username;
    public static string password;

    public static void Update(string path, out string output, out string error)
    {
        Run("update " + Quote(path), out output, out error);
    }

    public static void Commit(string path, string message, out string output, out string error)
    {
        Run("commit " + Quote(path) + " -m " + Quote(message), out output, out error);
    }

    private static void Run(string arguments, out string output, out string error)
    {
        if (!string.IsNullOrEmpty(username))
        {
            arguments += " --username " + Quote(username);
        }
        if (!string.IsNullOrEmpty(password))
        {
            arguments += " --password " + Quote(password);
        }
        arguments += " --non-interactive";
        try
        {
            CommandExecuter.Execute("svn", arguments, out output, out error);
        }
        catch (Exception e)
        {
            // e.g. no svn client installed.
            output = null;
            error = e.Message;
        }
    }

    private static string Quote(string text)
    {
        return "\"" + text.Replace("\"", "\\\"") + "\"";
    }
}
