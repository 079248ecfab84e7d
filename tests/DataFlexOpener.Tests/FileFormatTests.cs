/*
 * Checks the file-format readers: a .DR file's version, the version key in a .sws file, and where
 * a workspace's .sws file is looked for.
 */
using DataFlexOpener.Services;

namespace DataFlexOpener.Tests;

public class FileFormatTests
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void DrFileVersionIsTheFirstFourBytesLittleEndian()
    {
        var report = Path.Combine(_dir, "a.dr");
        File.WriteAllBytes(report, [0x2A, 0x01, 0x00, 0x00, 0xFF]);
        var tooShort = Path.Combine(_dir, "b.dr");
        File.WriteAllBytes(tooShort, [0x2A, 0x01, 0x00]);

        // 0x2A + 0x01 × 256 = 42 + 256 = 298. The fifth byte is ignored, and the three-byte file
        // gives null.
        Assert.Equal(298u, DrFileVersionService.ReadVersion(report));
        Assert.Null(DrFileVersionService.ReadVersion(tooShort));
    }

    [Fact]
    public void SwsVersionFollowsTheKeyOrderAndSkipsCommentsAndLinesWithoutEquals()
    {
        var sws = Path.Combine(_dir, "App.sws");
        // The "#" and ";" lines and "DFVersion" without "=" are skipped. Both Version and
        // dataflexversion are present, and the dataflexversion value wins even though it comes
        // later. It matches ignoring case, with spaces trimmed.
        File.WriteAllLines(sws, ["# DFVersion=1.0", "; DFVersion=2.0", "DFVersion", "Version=19.1", "dataflexversion = 23.0 "]);

        Assert.Equal("23.0", new SwsParserService().GetDataFlexVersion(sws));
    }

    [Fact]
    public void FindSwsFileLooksInTheFolderThenOneUp()
    {
        var src = Directory.CreateDirectory(Path.Combine(_dir, "Ws", "AppSrc")).FullName;
        // Neither AppSrc nor its parent holds a .sws file yet.
        Assert.Null(SwsParserService.FindSwsFile(src));

        var sws = Path.Combine(_dir, "Ws", "App.sws");
        File.WriteAllText(sws, "");
        Assert.Equal(sws, SwsParserService.FindSwsFile(src));
    }
}
