/*
 * Checks that setting ParentBytes on a DiskNode raises a change naming ParentBytes, and that
 * setting the same value again raises no change at all.
 */
using System.ComponentModel;
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF.Tests;

public class DiskNodeTests
{
    [Fact]
    public void ParentBytesRaisesItsOwnChangeOnlyWhenItChanges()
    {
        var node = new DiskNode { SizeBytes = 250 };
        var raised = new List<string?>();
        node.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        node.ParentBytes = 1000;
        Assert.Contains(nameof(DiskNode.ParentBytes), raised);
        // 250 of 1000 bytes is a quarter, shown as 25%.
        Assert.Equal("25%", node.PctDisplay);

        raised.Clear();
        node.ParentBytes = 1000;
        Assert.Empty(raised);
    }
}
