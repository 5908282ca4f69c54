/*
 * Tests the extension lookup of FileCategorizer, the Category of file entries and nodes, and that
 * each category's translation key appears the expected number of times in MainWindow's table.
 */
using System.Runtime.CompilerServices;
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF.Tests;

public class FileCategorizerTests
{
    /// <summary>
    /// One extension per category, an upper-case extension that must still match, an unknown
    /// extension and a name with no extension, the last two both giving Other.
    /// </summary>
    [Theory]
    [InlineData("photo.jpg", FileCategory.Images)]
    [InlineData("movie.mkv", FileCategory.Video)]
    [InlineData("song.mp3", FileCategory.Audio)]
    [InlineData("report.pdf", FileCategory.Documents)]
    [InlineData("backup.zip", FileCategory.Archives)]
    [InlineData("Program.cs", FileCategory.Code)]
    [InlineData("setup.exe", FileCategory.Executables)]
    [InlineData("HOLIDAY.PNG", FileCategory.Images)]
    [InlineData("data.unknownext", FileCategory.Other)]
    [InlineData("Makefile", FileCategory.Other)]
    public void CategorizeGoesByExtensionIgnoringCase(string name, FileCategory expected)
        => Assert.Equal(expected, FileCategorizer.Categorize(name));

    [Fact]
    public void FileNodesAndEntriesAreCategorizedButFoldersAreOther()
    {
        Assert.Equal(FileCategory.Video, new FileEntry { Name = "clip.mp4" }.Category);
        Assert.Equal(FileCategory.Video, new DiskNode { Name = "clip.mp4" }.Category);
        // A directory whose name looks like a video file still comes out as Other.
        Assert.Equal(FileCategory.Other, new DiskNode { Name = "clip.mp4", IsDirectory = true }.Category);
    }

    /// <summary>
    /// MainWindow cannot be loaded without WPF, so its TR table is read from its source: every
    /// language must hold each category's key.
    /// </summary>
    [Fact]
    public void EveryCategoryKeyIsInEachLanguageOfTheTranslationTable()
    {
        var source = File.ReadAllText(Path.Combine(SourceDir(), "..", "..", "src", "MainWindow.xaml.cs"));

        foreach (var category in Enum.GetValues<FileCategory>())
        {
            var entry = $"[\"{FileCategorizer.TranslationKey(category)}\"] =";
            // Splitting on the entry text gives one more piece than there are matches, so the key
            // must occur exactly four times; a key missing somewhere or written once too often
            // fails.
            Assert.Equal(4, source.Split(entry).Length - 1);
        }
    }

    /// <summary>
    /// CallerFilePath fills in this test file's own path at compile time, so the source tree is
    /// found relative to it rather than to the build output folder.
    /// </summary>
    private static string SourceDir([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
}
