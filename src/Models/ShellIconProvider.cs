using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DiskAnalyzerWPF.Models;

/// <summary>
/// Pulls the same real icons Explorer shows.
/// Asking SHGetFileInfo by extension returns a genuine file icon even though the file doesn't exist —
/// no icon pack, no external dependency.
/// Results are cached per extension/kind, so it's cheap no matter how many rows use it.
/// </summary>
public static class ShellIconProvider
{
    private const uint SHGFI_ICON = 0x000000100;
    private const uint SHGFI_SMALLICON = 0x000000001;
    private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
    private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
    private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// Fixed lengths must match the native struct, or the size passed to SHGetFileInfo is
        /// wrong.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes,
        ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    private static readonly object Lock = new();
    private static readonly Dictionary<string, ImageSource?> Cache =
        new(StringComparer.OrdinalIgnoreCase);

    /// <param name="name">File name (with extension) or a directory name.</param>
    /// <param name="isDirectory">True for folders — folders never ask SHGetFileInfo by extension.</param>
    public static ImageSource? GetIcon(string name, bool isDirectory)
    {
        // Keys starting with "\0" can never collide with a real extension. Lowercasing is
        // redundant with the case-insensitive cache but harmless.
        string key = isDirectory ? "\0dir" : Path.GetExtension(name).ToLowerInvariant();
        if (!isDirectory && key.Length == 0) key = "\0noext";

        // The lock is released during extraction, so two threads may extract the same key; the
        // last write wins and both results are equivalent.
        lock (Lock)
        {
            if (Cache.TryGetValue(key, out var cached)) return cached;
        }

        var icon = Extract(isDirectory, key);
        lock (Lock) Cache[key] = icon;
        return icon;
    }

    private static ImageSource? Extract(bool isDirectory, string extensionKey)
    {
        var info = new SHFILEINFO();
        uint flags = SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES;
        uint attrs = isDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
        // With SHGFI_USEFILEATTRIBUTES the path need not exist; only its extension and the
        // attributes choose the icon.
        string probe = isDirectory ? "folder" : ("x" + extensionKey);

        try
        {
            IntPtr result = SHGetFileInfo(probe, attrs, ref info,
                (uint)Marshal.SizeOf<SHFILEINFO>(), flags);
            // A failed lookup caches null, so that extension isn't retried.
            if (result == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                var bmp = Imaging.CreateBitmapSourceFromHIcon(
                    info.hIcon,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                // Freezing lets the bitmap be used from threads other than the one that created
                // it.
                bmp.Freeze();
                return bmp;
            }
            finally
            {
                // The bitmap holds its own copy, so the native handle must be destroyed here or it
                // leaks.
                DestroyIcon(info.hIcon);
            }
        }
        catch { return null; }
    }
}
