/*
 * A flat file record with no change notification. It uses the same size formatting and cached
 * category as DiskNode, and adds date and age values for display.
 */
using System;
using System.Windows.Media;

namespace DiskAnalyzerWPF.Models;

public class FileEntry
{
    public string Name { get; set; } = "";
    public string FullPath { get; set; } = "";
    public long SizeBytes { get; set; }
    public DateTime LastWriteTime { get; set; }

    private FileCategory? _category;
    public FileCategory Category =>
        _category ??= FileCategorizer.Categorize(Name);

    public ImageSource? IconImage => ShellIconProvider.GetIcon(Name, false);

    public string SizeDisplay => SizeBytes switch
    {
        >= 1024L * 1024 * 1024 => $"{SizeBytes / (1024.0 * 1024 * 1024):F1} GB",
        >= 1024L * 1024 => $"{SizeBytes / (1024.0 * 1024):F1} MB",
        >= 1024L => $"{SizeBytes / 1024.0:F0} KB",
        _ => $"{SizeBytes} B",
    };

    /// <summary>
    /// An unset (default) time shows as blank rather than as year one.
    /// </summary>
    public string LastModifiedDisplay =>
        LastWriteTime != default ? LastWriteTime.ToString("yyyy-MM-dd") : "";

    /// <summary>
    /// The cast truncates partial days, so a file changed 36 hours ago gives 1; an unset time gives
    /// 0.
    /// </summary>
    public int DaysSinceModified =>
        LastWriteTime != default ? (int)(DateTime.Now - LastWriteTime).TotalDays : 0;
}
