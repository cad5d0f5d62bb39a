/*
 * Feeds argument arrays to CommandLineParser.Parse and checks the Verb and Paths it returns. A
 * known verb in first place is taken as the verb and left out of the paths; anything else,
 * including a wrongly cased verb, is a path opened with Verb.Open. Blank arguments are dropped,
 * quotes are removed and relative paths are made absolute.
 */
using BlueZip.App.Cli;
using Xunit;

namespace BlueZip.Tests;

public class CommandLineParserTests
{
    [Theory]
    [InlineData("extract-here", Verb.ExtractHere)]
    [InlineData("extract-here-smart", Verb.ExtractHereSmart)]
    [InlineData("extract-to-folder", Verb.ExtractToFolder)]
    [InlineData("extract-dialog", Verb.ExtractDialog)]
    [InlineData("compress-zip", Verb.CompressZip)]
    [InlineData("compress-dialog", Verb.CompressDialog)]
    [InlineData("compress-folder", Verb.CompressFolder)]
    [InlineData("--refresh-shell", Verb.RefreshShell)]
    public void Each_verb_is_recognised_and_skipped_from_the_paths(string verb, Verb expected)
    {
        var cmd = CommandLineParser.Parse([verb, "/tmp/a.zip"]);
        Assert.Equal(expected, cmd.Verb);
        Assert.Equal(["/tmp/a.zip"], cmd.Paths);
    }

    [Fact]
    public void A_plain_path_opens_and_no_arguments_open_an_empty_viewer()
    {
        Assert.Equal(new[] { "/tmp/a.zip" }, CommandLineParser.Parse(["/tmp/a.zip"]).Paths);
        // Verb matching is case-sensitive: "Extract-Here" is not recognised, so the command falls
        // back to Open.
        Assert.Equal(Verb.Open, CommandLineParser.Parse(["Extract-Here"]).Verb);
        var empty = CommandLineParser.Parse([]);
        Assert.Equal(Verb.Open, empty.Verb);
        Assert.Empty(empty.Paths);
    }

    [Fact]
    public void Blank_arguments_are_dropped_and_relative_paths_made_absolute()
    {
        // Whitespace-only and empty arguments vanish, the surrounding quotes are stripped, and
        // "sub/a.zip" is resolved against the current directory.
        var cmd = CommandLineParser.Parse(["extract-here", " ", "", "\"sub/a.zip\""]);
        Assert.Equal([Path.Combine(Environment.CurrentDirectory, "sub", "a.zip")], cmd.Paths);
    }
}
