/*
 * Each counter is read and written with Interlocked, and the path is a volatile reference. Percent
 * is derived from ProcessedBytes and Total.
 */
using System.Threading;

namespace DiskAnalyzerWPF.Models;

/// <summary>
/// Thread-safe progress object. The scanning thread writes to it;
/// the UI thread polls HasTotal / Percent / CurrentPath.
/// </summary>
public sealed class ScanProgress
{
    private long _total;
    private long _processedBytes;
    private long _processedFiles;
    private volatile string _currentPath = "";

    public string CurrentPath { get => _currentPath; set => _currentPath = value; }

    public long Total { get => Interlocked.Read(ref _total); set => Interlocked.Exchange(ref _total, value); }
    public bool HasTotal => Total > 0;

    public long ProcessedBytes => Interlocked.Read(ref _processedBytes);
    public long ProcessedFiles => Interlocked.Read(ref _processedFiles);

    /// <summary>
    /// The byte and file counts are two separate atomic updates, so a reader can briefly see one
    /// without the other.
    /// </summary>
    public void AddFile(long bytes)
    {
        Interlocked.Add(ref _processedBytes, bytes);
        Interlocked.Increment(ref _processedFiles);
    }

    public double Percent
    {
        get
        {
            long t = Total;
            // The result is capped at 100, so 150 processed bytes against a Total of 100 reports
            // 100; it stays 0 until Total is set.
            return t > 0 ? System.Math.Min(100, ProcessedBytes * 100.0 / t) : 0;
        }
    }
}
