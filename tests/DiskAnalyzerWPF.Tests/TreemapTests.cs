/*
 * Checks Treemap.Layout: tiles keep the input order, their areas follow each node's share of the
 * total size, and they stay inside the area. Zero-size nodes, no children or no area give no
 * tiles, and children past maxItems are merged into one tile.
 */
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF.Tests;

public class TreemapTests
{
    private static DiskNode Node(string name, long size) => new() { Name = name, FullPath = "/" + name, SizeBytes = size };

    [Fact]
    public void TilesFillTheAreaInProportionToSize()
    {
        var rects = Treemap.Layout(new[] { Node("a", 600), Node("b", 300), Node("c", 100) }, 200, 100);

        Assert.Equal(new[] { "a", "b", "c" }, rects.Select(r => r.Node.Name));
        // The area is 200 by 100, so 20000 in all. Node a has 600 of 1000 bytes, giving 12000, and
        // c has 100, giving 2000; each is checked to six decimal places.
        Assert.Equal(20000, rects.Sum(r => r.Width * r.Height), 6);
        Assert.Equal(12000, rects[0].Width * rects[0].Height, 6);
        Assert.Equal(2000, rects[2].Width * rects[2].Height, 6);
        // The 1e-9 slack allows for rounding in the layout arithmetic at the right and bottom
        // edges.
        Assert.All(rects, r => Assert.True(r.X >= 0 && r.Y >= 0 && r.X + r.Width <= 200 + 1e-9 && r.Y + r.Height <= 100 + 1e-9));
    }

    [Fact]
    public void ZeroSizeChildrenAreLeftOut()
    {
        var rects = Treemap.Layout(new[] { Node("full", 10), Node("empty", 0) }, 50, 50);

        Assert.Equal("full", Assert.Single(rects).Node.Name);
    }

    [Fact]
    public void ChildrenPastMaxItemsEndInOneMergedTile()
    {
        var children = Enumerable.Range(1, 10).Select(i => Node("n" + i, i * 10)).ToList();

        var rects = Treemap.Layout(children, 100, 100, maxItems: 4);

        Assert.Equal(4, rects.Count);
        var merged = Assert.Single(rects, r => r.Node.Name == "…");
        // The three largest keep their own tiles; the seven others (10..70) add up to 280.
        Assert.Equal(280, merged.Node.SizeBytes);
        // The merged node gets an empty FullPath, not the path of any child it stands for.
        Assert.Equal("", merged.Node.FullPath);
    }

    [Fact]
    public void NoChildrenOrNoAreaGiveNoTiles()
    {
        Assert.Empty(Treemap.Layout(Array.Empty<DiskNode>(), 100, 100));
        // Zero width or zero height gives an empty list even when a node has size.
        Assert.Empty(Treemap.Layout(new[] { Node("a", 5) }, 0, 100));
        Assert.Empty(Treemap.Layout(new[] { Node("a", 5) }, 100, 0));
    }
}
