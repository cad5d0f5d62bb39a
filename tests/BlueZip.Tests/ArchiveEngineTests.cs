/*
 * Runs the archive engine against real files in a temporary folder of its own. Archives come from
 * the engine itself, from .NET's ZipArchive and GZipStream, or from an external zip tool, and are
 * then listed and extracted. A missing or wrong password surfaces as ArchivePasswordException.
 * Unsafe paths, damaged data and missing split parts come back as failures in the outcome, and
 * conflicts follow the overwrite mode. The file also covers which codepage decodes legacy zip
 * names.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using BlueZip.Core.Archives;
using Xunit;

namespace BlueZip.Tests;

public class ArchiveEngineTests : TempFolder
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh engine and, through
    /// TempFolder, a fresh Root.
    /// </summary>
    private readonly ArchiveEngine _engine = new();

    /// <summary>
    /// Despite its name, this also builds file paths; every path it returns lies under Root.
    /// </summary>
    private string Folder(string name) => Path.Combine(Root, name);

    /// <summary>A zip written by .NET itself, so these tests need no 7-Zip.</summary>
    private string Zip(string name, Encoding? names, params (string Name, string Content)[] items)
    {
        var path = Folder(name);
        // leaveOpen is false, so disposing the ZipArchive at the end of the method also closes the
        // file stream, and the archive is complete on disk before the caller gets the path.
        using var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create, false, names);
        foreach (var (entryName, content) in items)
        {
            // NoCompression stores the text byte for byte, which lets the damage test find and
            // corrupt an entry's data by searching the raw file.
            using var writer = new StreamWriter(zip.CreateEntry(entryName, CompressionLevel.NoCompression).Open());
            writer.Write(content);
        }

        return path;
    }

    /// <summary>
    /// Always extracts InPlace, and defaults to Overwrite so a test only sees conflict handling
    /// when it asks for it.
    /// </summary>
    private ExtractOutcome Extract(string archive, string dest, OverwriteMode mode = OverwriteMode.Overwrite, string? password = null,
        Func<string, ArchiveEntry, ConflictAction>? onConflict = null)
        => _engine.Extract(new ExtractRequest
        {
            ArchivePath = archive, Destination = dest, Layout = ExtractLayout.InPlace, Overwrite = mode, Password = password, OnConflict = onConflict,
        });

    [Theory]
    [InlineData(ArchiveType.Zip, "out.zip")]
    [InlineData(ArchiveType.SevenZip, "out.7z")]
    [InlineData(ArchiveType.Tar, "out.tar.gz")]
    [InlineData(ArchiveType.Tar, "out.tar.bz2")]
    [InlineData(ArchiveType.Tar, "out.tar.zst")]
    public void Compress_then_extract_gives_back_files_and_folders(ArchiveType format, string output)
    {
        // The file is made first so its folder chain exists; folder is src/docs/sub, and the
        // compress call passes its parent src/docs, so entries are stored as docs/....
        var folder = Path.GetDirectoryName(Make("src/docs/sub/b.txt", "world"))!;
        Make("src/docs/a.txt", "hello");
        var file = Make("src/top.txt", "top");
        var archive = Folder(output);
        // A stale file already sits at the output path, so Compress has to replace it rather than
        // fail or append.
        File.WriteAllText(archive, "an older output that must be replaced");

        _engine.Compress(new CompressRequest { Sources = [Path.GetDirectoryName(folder)!, file], OutputPath = archive, Format = format, Level = CompressionLevelOption.Fast });

        Assert.Contains(_engine.List(archive), e => e.Path.Replace('\\', '/') == "docs/sub/b.txt" && e.Size == 5);
        var outcome = Extract(archive, Folder("out"));
        Assert.Empty(outcome.Failures);
        // Three files are expected: docs/sub/b.txt, docs/a.txt and top.txt; folders are not
        // counted.
        Assert.Equal(3, outcome.Extracted);
        Assert.Equal("world", File.ReadAllText(Folder("out/docs/sub/b.txt")));
        Assert.Equal("top", File.ReadAllText(Folder("out/top.txt")));
        // Exactly one top-level file may match, namely the archive itself, so no .tmp file may
        // remain beside it.
        Assert.Single(Directory.GetFiles(Root), f => f.EndsWith(".tmp") || f == archive);
    }

    [Fact]
    public void GZip_packs_one_file_and_a_nameless_gz_extracts_under_the_archive_name()
    {
        var file = Make("report.txt", "report");
        var archive = Folder("report.txt.gz");
        _engine.Compress(new CompressRequest { Sources = [file], OutputPath = archive, Format = ArchiveType.GZip });
        Extract(archive, Folder("out"));
        Assert.Equal("report", File.ReadAllText(Folder("out/report.txt")));

        // A gzip holds a single stream, so two sources are refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => _engine.Compress(new CompressRequest { Sources = [file, file], OutputPath = archive, Format = ArchiveType.GZip }));

        // .NET's GZipStream stores no name: the file takes the archive's name less ".gz".
        using (var gz = new GZipStream(File.Create(Folder("plain.txt.gz")), CompressionLevel.Fastest))
        {
            gz.Write("plain"u8);
        }

        // The single listed entry takes its name from the archive file: "plain.txt.gz" gives
        // "plain.txt".
        Assert.Equal("plain.txt", Assert.Single(_engine.List(Folder("plain.txt.gz"))).Path);
        Extract(Folder("plain.txt.gz"), Folder("out"));
        Assert.Equal("plain", File.ReadAllText(Folder("out/plain.txt")));
    }

    [Fact]
    public void Seven_zip_with_encrypted_names_needs_the_password_to_list_and_extract()
    {
        var archive = Folder("secret.7z");
        _engine.Compress(new CompressRequest { Sources = [Make("s/a.txt", "alpha")], OutputPath = archive, Format = ArchiveType.SevenZip, Password = "pw", EncryptNames = true });

        // With no password the exception reports a missing password (false); with "bad" it reports
        // a wrong one (true).
        Assert.False(Assert.Throws<ArchivePasswordException>(() => _engine.List(archive)).WrongPassword);
        Assert.True(Assert.Throws<ArchivePasswordException>(() => _engine.List(archive, "bad")).WrongPassword);
        Assert.Equal("a.txt", Assert.Single(_engine.List(archive, "pw")).Path);
        Extract(archive, Folder("out"), password: "pw");
        Assert.Equal("alpha", File.ReadAllText(Folder("out/a.txt")));
    }

    [Theory]
    [InlineData(ArchiveType.Zip, CompressionLevelOption.Normal)]
    [InlineData(ArchiveType.SevenZip, CompressionLevelOption.Store)]
    public void A_missing_or_wrong_password_is_raised_before_anything_is_written(ArchiveType format, CompressionLevelOption level)
    {
        // A stored 7z file decodes without error under a wrong key: only its CRC tells.
        var archive = Folder("locked.archive");
        _engine.Compress(new CompressRequest { Sources = [Make("s/a.txt", "alpha"), Make("s/b.txt", "beta")], OutputPath = archive, Format = format, Level = level, Password = "pw" });

        // The names are not encrypted here, so listing works without a password and each entry is
        // still flagged as encrypted.
        Assert.True(_engine.List(archive).All(e => e.IsEncrypted));
        Assert.False(Assert.Throws<ArchivePasswordException>(() => Extract(archive, Folder("out"))).WrongPassword);
        Assert.True(Assert.Throws<ArchivePasswordException>(() => Extract(archive, Folder("out"), password: "bad")).WrongPassword);
        // Both failed attempts must leave no output folder behind, which shows the password is
        // checked before anything is created.
        Assert.False(Directory.Exists(Folder("out")));
        Assert.Equal(2, Extract(archive, Folder("out"), password: "pw").Extracted);
    }

    [Theory]
    [InlineData(OverwriteMode.Overwrite, null, "new", false, false)]
    [InlineData(OverwriteMode.Skip, null, "old", false, false)]
    [InlineData(OverwriteMode.Rename, null, "old", true, false)]
    [InlineData(OverwriteMode.Ask, ConflictAction.Overwrite, "new", false, false)]
    [InlineData(OverwriteMode.Ask, ConflictAction.Skip, "old", false, false)]
    [InlineData(OverwriteMode.Ask, ConflictAction.Rename, "old", true, false)]
    [InlineData(OverwriteMode.Ask, ConflictAction.Cancel, "old", false, true)]
    public void Conflicts_follow_the_mode_and_under_Ask_the_answer(OverwriteMode mode, ConflictAction? answer, string kept, bool renamed, bool cancelled)
    {
        var archive = Zip("a.zip", null, ("a.txt", "new"), ("b.txt", "b"));
        Make("out/a.txt", "old");
        var asked = new List<string>();

        // In the non-Ask rows answer is null, so the callback would throw if the engine called it;
        // that enforces the rule that it is only consulted under Ask.
        var outcome = Extract(archive, Folder("out"), mode, onConflict: (path, entry) => { asked.Add(entry.Path); return answer!.Value; });

        Assert.Equal(kept, File.ReadAllText(Folder("out/a.txt")));
        // Under Rename, the incoming a.txt is written as "a (2).txt" and the old file keeps its
        // content.
        Assert.Equal(renamed, File.Exists(Folder("out/a (2).txt")));
        Assert.Equal(cancelled, outcome.Cancelled);
        // Cancel stops the whole batch, so b.txt, which comes after the conflicting entry, is
        // never written.
        Assert.Equal(cancelled, !File.Exists(Folder("out/b.txt")));
        Assert.Equal(mode == OverwriteMode.Ask ? ["a.txt"] : [], asked);
    }

    [Fact]
    public void An_entry_leaving_the_destination_is_refused_and_the_rest_extracted()
    {
        // "../evil.txt" would resolve to Root/evil.txt, outside "out"; it must be refused while
        // ok.txt is still extracted.
        var archive = Zip("evil.zip", null, ("../evil.txt", "x"), ("ok.txt", "ok"));

        var outcome = Extract(archive, Folder("out"));

        Assert.Equal(new ExtractFailure("../evil.txt", FailureReason.UnsafePath), Assert.Single(outcome.Failures));
        Assert.False(File.Exists(Folder("evil.txt")));
        Assert.Equal("ok", File.ReadAllText(Folder("out/ok.txt")));
    }

    [Fact]
    public void Damage_is_classified_per_item_or_for_the_archive_not_thrown()
    {
        var archive = Zip("bad.zip", null, ("a.txt", "aaaaaaaaaaaaaaaa"), ("b.txt", "bbbb"));
        var bytes = File.ReadAllBytes(archive);
        // ASCII decoding yields one char per byte, so the string index is also the byte index;
        // flipping one bit in a.txt's stored data breaks only that entry's CRC.
        bytes[Encoding.ASCII.GetString(bytes).IndexOf("aaaa", StringComparison.Ordinal)] ^= 1;
        File.WriteAllBytes(archive, bytes);

        var outcome = Extract(archive, Folder("out"));
        Assert.Equal(new ExtractFailure("a.txt", FailureReason.CrcError), Assert.Single(outcome.Failures));
        // The CRC-failed file is still written, so it stays on disk, and it is not counted: only
        // b.txt makes Extracted 1.
        Assert.True(File.Exists(Folder("out/a.txt")));
        Assert.Equal(1, outcome.Extracted);

        // Keeping only the first half cuts off the end of the zip, so nothing can be read item by
        // item and the single failure names the archive file itself.
        File.WriteAllBytes(archive, bytes[..(bytes.Length / 2)]);
        Assert.Equal(new ExtractFailure("bad.zip", FailureReason.DataError), Assert.Single(Extract(archive, Folder("out2")).Failures));
    }

    [Fact]
    public void A_numeric_split_opens_from_its_second_part_and_a_missing_first_part_is_unavailable()
    {
        var whole = Folder("set.7z");
        // Store keeps the 5000 bytes uncompressed, so the 7z is well over 1000 bytes and splitting
        // at 1000 gives two real parts.
        _engine.Compress(new CompressRequest { Sources = [Make("s/a.txt", new string('a', 5000))], OutputPath = whole, Format = ArchiveType.SevenZip, Level = CompressionLevelOption.Store });
        var bytes = File.ReadAllBytes(whole);
        File.WriteAllBytes(whole + ".001", bytes[..1000]);
        File.WriteAllBytes(whole + ".002", bytes[1000..]);

        // Opening by ".002" must find the chain's ".001" and read the set as a whole.
        Assert.Equal("a.txt", Assert.Single(_engine.List(whole + ".002")).Path);
        Assert.Equal(1, Extract(whole + ".002", Folder("out")).Extracted);

        File.Delete(whole + ".001");
        // Once ".001" is gone, the extraction reports Unavailable as a failure instead of
        // throwing.
        Assert.Equal(FailureReason.Unavailable, Assert.Single(Extract(whole + ".002", Folder("out2")).Failures).Reason);
    }

    [Fact]
    public void A_spanned_zip_extracts_in_full_when_named_by_its_first_part()
    {
        var data = new byte[150_000];
        new Random(1).NextBytes(data);
        Make("payload/small.txt", "small");
        File.WriteAllBytes(Folder("payload/big.bin"), data);
        // Needs a zip executable on the path; "-s 64k" splits the output into 64k parts, and the
        // 150,000 random bytes barely compress, so the set spans several .z0N parts plus z.zip.
        var zip = new System.Diagnostics.ProcessStartInfo("zip", "-q -r -s 64k z.zip payload") { WorkingDirectory = Root };
        using (var process = System.Diagnostics.Process.Start(zip)!)
        {
            process.WaitForExit();
        }

        // The set is opened by its first part z.z01, and both files must come out whole.
        var outcome = Extract(Folder("z.z01"), Folder("out"));

        Assert.Empty(outcome.Failures);
        Assert.Equal(2, outcome.Extracted);
        Assert.Equal(data, File.ReadAllBytes(Folder("out/payload/big.bin")));
    }

    [Fact]
    public void Legacy_zip_names_take_the_forced_codepage_else_the_detected_one()
    {
        var korean = CodePagesEncodingProvider.Instance.GetEncoding(949)!;
        // Entry names are written with Korean codepage 949 bytes.
        var archive = Zip("kr.zip", korean, ("한글.txt", "x"));

        // Forcing codepage 949 decodes the stored name bytes back to the original text.
        Assert.Equal("한글.txt", Assert.Single(_engine.List(archive, forcedZipCodepage: 949)).Path);
        // The forced codepage is for zip names only: a tar's UTF-8 names stay.
        var tar = Folder("ru.tar");
        _engine.Compress(new CompressRequest { Sources = [Make("Привет мир.txt", "x")], OutputPath = tar, Format = ArchiveType.Tar });
        Assert.Equal("Привет мир.txt", Assert.Single(_engine.List(tar, forcedZipCodepage: 866)).Path);
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // Without a forced codepage, detection here depends on the current culture; the
            // finally block restores it so later tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            Assert.Equal("한글.txt", Assert.Single(_engine.List(archive)).Path);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
