/*
 * Tests SmartExtract and NameCollision with a faked existence check, so no folder is read or
 * created. Taken lists names under Dir that count as existing, and Entries builds listings in
 * which a trailing slash marks a folder.
 */
using BlueZip.Core.Archives;
using Xunit;

namespace BlueZip.Tests;

public class SmartExtractTests
{
    private static readonly string Dir = Path.Combine(Path.GetTempPath(), "d");

    /// <summary>
    /// Only full paths directly under Dir can match, because each name is combined with Dir before
    /// comparing.
    /// </summary>
    private static Func<string, bool> Taken(params string[] names) => p => names.Select(n => Path.Combine(Dir, n)).Contains(p);

    private static ArchiveEntry[] Entries(params string[] paths) => paths.Select(p => new ArchiveEntry(p, 0, null, p.EndsWith('/'), false)).ToArray();

    [Theory]
    [InlineData("x.part1.rar", "x")]
    [InlineData("photos.tar.gz", "photos")]
    [InlineData("set.7z.002", "set")]
    [InlineData("my.notes.zip", "my.notes")]
    public void PlanToFolder_names_the_folder_for_the_archive(string archive, string folder)
        => Assert.Equal(Path.Combine(Dir, folder), SmartExtract.PlanToFolder(Path.Combine(Dir, archive), Dir, Taken()).DestinationRoot);

    [Fact]
    public void PlanToFolder_steers_clear_of_taken_names()
        => Assert.Equal(Path.Combine(Dir, "x (3)"), SmartExtract.PlanToFolder(Path.Combine(Dir, "x.zip"), Dir, Taken("x", "x (2)")).DestinationRoot);

    [Fact]
    public void Smart_extracts_one_top_level_item_in_place_unless_it_exists()
    {
        var archive = Path.Combine(Dir, "pack.zip");
        // All three entries share the top-level item "docs", which does not exist yet, so the
        // archive's own folder is chosen.
        Assert.Equal(Dir, SmartExtract.Choose(archive, Entries("docs/", "docs/a.txt", "docs/b/c.txt"), Taken()).DestinationRoot);
        // "docs" already exists beside the archive, so Choose falls back to a new folder named
        // "pack".
        Assert.Equal(Path.Combine(Dir, "pack"), SmartExtract.Choose(archive, Entries("docs/a.txt"), Taken("docs")).DestinationRoot);
    }

    [Fact]
    public void Smart_puts_several_top_level_items_into_a_new_folder()
        => Assert.Equal(Path.Combine(Dir, "pack (2)"), SmartExtract.Choose(Path.Combine(Dir, "pack.zip"), Entries("a.txt", "b.txt"), Taken("pack")).DestinationRoot);

    [Fact]
    public void UniqueFile_numbers_before_the_extension_until_free()
    {
        var path = Path.Combine(Dir, "report.txt");
        Assert.Equal(path, NameCollision.UniqueFile(path, Taken()));
        Assert.Equal(Path.Combine(Dir, "report (3).txt"), NameCollision.UniqueFile(path, Taken("report.txt", "report (2).txt")));
    }
}
