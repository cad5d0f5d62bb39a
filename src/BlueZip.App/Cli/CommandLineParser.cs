namespace BlueZip.App.Cli;

public enum Verb { Open, ExtractHere, ExtractHereSmart, ExtractToFolder, ExtractDialog, CompressZip, CompressDialog, CompressFolder, RefreshShell }

public sealed record CommandLine(Verb Verb, IReadOnlyList<string> Paths);

// Parses the shell invocations built by Shell verbs:
//   BlueZip.exe extract-here <archive>...
//   BlueZip.exe extract-here-smart <archive>...
//   BlueZip.exe extract-to-folder <archive>...
//   BlueZip.exe extract-dialog <archive>...
//   BlueZip.exe compress-zip <path>...
//   BlueZip.exe compress-dialog|compress-folder <path>...
//   BlueZip.exe --refresh-shell
//   BlueZip.exe <archive>          (double-click / "Open")
//   BlueZip.exe                    (empty generic launch)
public static class CommandLineParser
{
    public static CommandLine Parse(string[] args)
    {
        // No arguments means a plain launch: Open with an empty path list.
        if (args.Length == 0) { return new CommandLine(Verb.Open, Array.Empty<string>()); }

        // Matching is exact and case-sensitive. Any other first argument is treated as a path to
        // open.
        var verb = args[0] switch
        {
            "extract-here" => Verb.ExtractHere,
            "extract-here-smart" => Verb.ExtractHereSmart,
            "extract-to-folder" => Verb.ExtractToFolder,
            "extract-dialog" => Verb.ExtractDialog,
            "compress-zip" => Verb.CompressZip,
            "compress-dialog" => Verb.CompressDialog,
            "compress-folder" => Verb.CompressFolder,
            "--refresh-shell" => Verb.RefreshShell,
            _ => Verb.Open,
        };

        // For Open the first argument is itself a path, so nothing is skipped.
        var rest = verb == Verb.Open ? args : args.Skip(1);
        // Blank arguments are dropped, so a verb followed only by blanks yields an empty path
        // list.
        var paths = rest.Where(a => !string.IsNullOrWhiteSpace(a)).Select(NormalizePath).ToList();
        return new CommandLine(verb, paths);
    }

    private static string NormalizePath(string p)
    {
        p = p.Trim().Trim('"');
        // Relative paths resolve against this process's current directory. A path GetFullPath
        // rejects is kept as given rather than failing the parse.
        try { return Path.GetFullPath(p); } catch { return p; }
    }
}
