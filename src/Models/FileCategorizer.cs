using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace DiskAnalyzerWPF.Models;

/// <summary>
/// Sorts files into categories by extension and gives each category its colour and translation
/// key. Colours are made on demand, never held in static state, so Categorize runs without WPF.
/// </summary>
public static class FileCategorizer
{
    private static readonly Dictionary<string, FileCategory> ByExtension = Build(
        (FileCategory.Images, new[] { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "webp", "svg", "ico", "heic", "raw", "cr2", "nef", "psd" }),
        (FileCategory.Video, new[] { "mp4", "mkv", "avi", "mov", "wmv", "flv", "webm", "m4v", "mpg", "mpeg", "3gp" }),
        (FileCategory.Audio, new[] { "mp3", "wav", "flac", "aac", "ogg", "wma", "m4a", "opus", "aiff", "mid" }),
        (FileCategory.Documents, new[] { "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "odt", "ods", "odp", "txt", "rtf", "md", "csv", "epub" }),
        (FileCategory.Archives, new[] { "zip", "rar", "7z", "tar", "gz", "bz2", "xz", "iso", "cab", "tgz" }),
        (FileCategory.Code, new[] { "cs", "xaml", "js", "ts", "py", "java", "c", "cpp", "h", "hpp", "go", "rs", "php", "rb", "html", "css", "json", "xml", "sql", "sh", "ps1" }),
        (FileCategory.Executables, new[] { "exe", "dll", "msi", "bat", "cmd", "com", "sys", "appx", "msix" }));

    private static Dictionary<string, FileCategory> Build(params (FileCategory Category, string[] Extensions)[] lists)
    {
        var map = new Dictionary<string, FileCategory>(StringComparer.OrdinalIgnoreCase);
        foreach (var (category, extensions) in lists)
            foreach (var ext in extensions) map["." + ext] = category;
        return map;
    }

    /// <summary>
    /// By extension, ignoring case; no extension or an unknown one gives Other.
    /// </summary>
    public static FileCategory Categorize(string name)
        => ByExtension.TryGetValue(Path.GetExtension(name), out var category) ? category : FileCategory.Other;

    /// <summary>
    /// Each category has its own colour, none of them the treemap's folder colour.
    /// </summary>
    public static Color GetColor(FileCategory category) => category switch
    {
        FileCategory.Images => Color.FromRgb(0x8B, 0x5C, 0xF6),
        FileCategory.Video => Color.FromRgb(0xEF, 0x44, 0x44),
        FileCategory.Audio => Color.FromRgb(0xF5, 0x9E, 0x0B),
        FileCategory.Documents => Color.FromRgb(0x3B, 0x82, 0xF6),
        FileCategory.Archives => Color.FromRgb(0x84, 0xCC, 0x16),
        FileCategory.Code => Color.FromRgb(0x14, 0xB8, 0xA6),
        FileCategory.Executables => Color.FromRgb(0xEC, 0x48, 0x99),
        _ => Color.FromRgb(0x94, 0xA3, 0xB8),
    };

    public static Brush GetBrush(FileCategory category) => new SolidColorBrush(GetColor(category));

    /// <summary>
    /// The key of MainWindow's TR table, e.g. Images gives "cat_images".
    /// </summary>
    public static string TranslationKey(FileCategory category) => "cat_" + category.ToString().ToLowerInvariant();

    /// <summary>
    /// Moves each channel that fraction of the way toward white; 0 leaves it, 1 gives white.
    /// </summary>
    public static Color Lighten(Color color, double amount)
        => Color.FromArgb(color.A, Mix(color.R, 255, amount), Mix(color.G, 255, amount), Mix(color.B, 255, amount));

    /// <summary>
    /// Moves each channel that fraction of the way toward black.
    /// </summary>
    public static Color Darken(Color color, double amount)
        => Color.FromArgb(color.A, Mix(color.R, 0, amount), Mix(color.G, 0, amount), Mix(color.B, 0, amount));

    private static byte Mix(byte from, byte to, double amount) => (byte)Math.Round(from + (to - from) * amount);
}
