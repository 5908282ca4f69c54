/*
 * Substitutes a fallback when a string is null or empty.
 */
namespace DiskAnalyzerWPF;

internal static class StringExtensions
{
    public static string TakeNonEmpty(this string s, string fallback)
        => string.IsNullOrEmpty(s) ? fallback : s;
}
