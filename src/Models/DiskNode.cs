/*
 * Holds one entry of a scanned file tree and raises change notifications so bound views refresh.
 * Setting SizeBytes or ParentBytes also notifies the display strings built from them, and
 * ParentBytes is the denominator for the percentage. Category is worked out once and then kept,
 * and the icon comes from ShellIconProvider.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace DiskAnalyzerWPF.Models;

public class DiskNode : INotifyPropertyChanged
{
    public string Name { get; set; } = "";
    public string FullPath { get; set; } = "";
    public bool IsDirectory { get; set; }
    public DiskNode? Parent { get; set; }
    public ObservableCollection<DiskNode> Children { get; } = new();
    public DateTime LastWriteTime { get; set; }

    private FileCategory? _category;
    /// <summary>
    /// Worked out on first read and stored in _category, so later reads skip the categorizer;
    /// directories are always Other.
    /// </summary>
    public FileCategory Category =>
        _category ??= IsDirectory ? FileCategory.Other : FileCategorizer.Categorize(Name);

    private long _sizeBytes;

    public long SizeBytes
    {
        get => _sizeBytes;
        set
        {
            // Returning early on an equal value keeps bound views from refreshing for nothing;
            // SizeDisplay and PctDisplay read _sizeBytes, so they are notified as well.
            if (_sizeBytes == value) return;
            _sizeBytes = value;
            Notify(nameof(SizeBytes));
            Notify(nameof(SizeDisplay));
            Notify(nameof(PctDisplay));
        }
    }

    private double _parentBytes;
    /// <summary>
    /// Size of the containing total that PctDisplay divides by; a value of zero or less hides the
    /// percentage.
    /// </summary>
    public double ParentBytes
    {
        get => _parentBytes;
        set
        {
            if (_parentBytes == value) return;
            _parentBytes = value;
            Notify(nameof(ParentBytes));
            Notify(nameof(PctDisplay));
        }
    }

    private bool _hasAccessError;
    public bool HasAccessError
    {
        get => _hasAccessError;
        set
        {
            if (_hasAccessError == value) return;
            _hasAccessError = value;
            Notify(nameof(HasAccessError));
            Notify(nameof(AccessWarningIcon));
        }
    }

    public string AccessWarningIcon => HasAccessError ? "⚠" : "";

    // Cached, so it's cheap per row
    public ImageSource? IconImage => ShellIconProvider.GetIcon(Name, IsDirectory);

    /// <summary>
    /// Uses binary units; for example 3,000,000 bytes is not below 1024*1024, giving
    /// 3000000/1048576 ≈ 2.86, shown as "2.9 MB".
    /// </summary>
    public string SizeDisplay => _sizeBytes switch
    {
        >= 1024L * 1024 * 1024 => $"{_sizeBytes / (1024.0 * 1024 * 1024):F1} GB",
        >= 1024L * 1024 => $"{_sizeBytes / (1024.0 * 1024):F1} MB",
        >= 1024L => $"{_sizeBytes / 1024.0:F0} KB",
        _ => $"{_sizeBytes} B",
    };

    /// <summary>
    /// For example 250 bytes with ParentBytes 1000 gives "25%"; without a positive ParentBytes the
    /// text is empty.
    /// </summary>
    public string PctDisplay => _parentBytes > 0
        ? $"{_sizeBytes / _parentBytes * 100:F0}%"
        : "";

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Every call in this class passes the property name explicitly, so the caller-name default is
    /// not relied on here.
    /// </summary>
    private void Notify([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
