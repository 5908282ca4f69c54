/*
 * Checks how ScanProgress turns added file sizes into a percent of Total, capped at 100 and zero
 * when no total was set.
 */
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF.Tests;

public class ScanProgressTests
{
    [Fact]
    public void PercentFollowsProcessedBytesAgainstTotal()
    {
        var progress = new ScanProgress { Total = 400 };
        progress.AddFile(100);
        progress.AddFile(50);

        // 100 plus 50 is 150 of 400 bytes, which is 37.5.
        Assert.Equal(37.5, progress.Percent);
        Assert.Equal(2, progress.ProcessedFiles);
    }

    [Fact]
    public void PercentIsCappedAtHundred()
    {
        var progress = new ScanProgress { Total = 100 };
        // Uncapped, 250 bytes against a total of 100 would be 250%.
        progress.AddFile(250);

        Assert.Equal(100, progress.Percent);
    }

    [Fact]
    public void PercentIsZeroWithoutTotal()
    {
        var progress = new ScanProgress();
        progress.AddFile(250);

        Assert.False(progress.HasTotal);
        Assert.Equal(0, progress.Percent);
    }
}
