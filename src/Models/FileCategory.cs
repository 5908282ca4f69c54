/*
 * Categories that file names are sorted into; directories get Other.
 */
namespace DiskAnalyzerWPF.Models;

public enum FileCategory
{
    Images,
    Video,
    Audio,
    Documents,
    Archives,
    Code,
    Executables,
    Other,
}
