/*
 * Lays out a treemap. Layout drops zero-size children, sorts the rest by size in descending order
 * and merges the tail beyond maxItems into one "…" node. Squarify then scales the sizes to the
 * area and repeatedly takes a leading row whose worst aspect ratio stops improving. LayoutRow
 * places that row as a strip and returns the leftover rectangle for the next pass. Tiles are
 * appended to the result in this order.
 */
using System.Collections.Generic;
using System.Linq;

namespace DiskAnalyzerWPF.Models;

/// <summary>Squarified treemap layout.</summary>
public static class Treemap
{
    private readonly struct Rect
    {
        public Rect(double x, double y, double w, double h) { X = x; Y = y; W = w; H = h; }
        public double X { get; }
        public double Y { get; }
        public double W { get; }
        public double H { get; }
        public double ShorterSide => System.Math.Min(W, H);
    }

    /// <summary>
    /// Computes TreemapRect for each child of parent.
    /// Automatically filters out zero-size children and limits the number of tiles to improve performance.
    /// maxItems: cap on the number of tiles — the rest is merged into one tile, since more than a few hundred tiny rectangles is not only pointless, but also clutters the rendering.
    /// </summary>
    public static List<TreemapRect> Layout(IReadOnlyList<DiskNode> children, double width, double height,
                                           int maxItems = 300)
    {
        var result = new List<TreemapRect>();
        // No children or a non-positive dimension gives an empty list.
        if (children.Count == 0 || width <= 0 || height <= 0) return result;

        var items = children
            .Where(c => c.SizeBytes > 0)
            .OrderByDescending(c => c.SizeBytes)
            .ToList();

        // With maxItems 300 and 450 items, the largest 299 are kept and the other 151 are summed
        // into one "…" node, giving 300 tiles. The merged node has no path or parent.
        if (items.Count > maxItems)
        {
            var keep = items.Take(maxItems - 1).ToList();
            long rest = items.Skip(maxItems - 1).Sum(c => c.SizeBytes);
            if (rest > 0)
                keep.Add(new DiskNode { Name = "…", FullPath = "", IsDirectory = false, SizeBytes = rest });
            items = keep;
        }

        Squarify(items, new Rect(0, 0, width, height), result);
        return result;
    }

    private static void Squarify(List<DiskNode> nodes, Rect rect, List<TreemapRect> output)
    {
        if (nodes.Count == 0) return;

        // Sizes become areas. For sizes 6, 3 and 1 in a 10×10 rect, the areas are 60, 30 and 10.
        double total = nodes.Sum(n => (double)n.SizeBytes);
        if (total <= 0) return;

        double area = rect.W * rect.H;
        var sizes = nodes.Select(n => n.SizeBytes / total * area).ToList();

        var remainingNodes = new List<DiskNode>(nodes);
        var remainingSizes = new List<double>(sizes);
        var currentRect = rect;

        while (remainingNodes.Count > 0)
        {
            // Greedy row: keep adding nodes while the worst aspect ratio improves
            int count = 1;
            var row = new List<double> { remainingSizes[0] };
            double bestWorst = WorstRatio(row, currentRect.ShorterSide);

            for (int i = 1; i < remainingSizes.Count; i++)
            {
                var candidate = new List<double>(row) { remainingSizes[i] };
                double worst = WorstRatio(candidate, currentRect.ShorterSide);
                // Growth stops at the first ratio that gets worse, and an equal ratio still joins
                // the row. In the 60/30/10 example, [60] scores 1.67 and [60,30] scores 2.7, so 60
                // is placed alone.
                if (worst > bestWorst) break;
                row = candidate;
                bestWorst = worst;
                count = i + 1;
            }

            // LayoutRow reads the first count entries, so they are removed only after it returns.
            currentRect = LayoutRow(remainingNodes, remainingSizes, count, currentRect, output);
            remainingNodes.RemoveRange(0, count);
            remainingSizes.RemoveRange(0, count);
        }
    }

    /// <summary>
    /// Computes the worst aspect ratio in a row from its sum, max and min alone, using the short
    /// side of the space. It returns MaxValue when the side or any size is not positive.
    /// </summary>
    private static double WorstRatio(List<double> row, double shortSide)
    {
        if (shortSide <= 0) return double.MaxValue;
        double sum = row.Sum();
        double max = row.Max();
        double min = row.Min();
        if (sum <= 0 || min <= 0) return double.MaxValue;

        double shortSideSq = shortSide * shortSide;
        return System.Math.Max(shortSideSq * max / (sum * sum), (sum * sum) / (shortSideSq * min));
    }

    private static Rect LayoutRow(List<DiskNode> nodes, List<double> sizes, int count, Rect rect,
                                  List<TreemapRect> output)
    {
        double sum = sizes.Take(count).Sum();
        // A wide rect gets a column of width thickness on its left; a tall one gets a strip of
        // height thickness along its top. In the example, 60 fills (0,0,6,10), and 30 then fills
        // (6,0,4,7.5) in the 4×10 leftover.
        bool horizontal = rect.W >= rect.H;

        double thickness = horizontal ? sum / rect.H : sum / rect.W;
        double offset = 0;

        for (int i = 0; i < count; i++)
        {
            // Dividing each area by the shared thickness makes every tile's area match its scaled
            // size.
            double length = thickness > 0 ? sizes[i] / thickness : 0;
            if (horizontal)
            {
                // Tiles stack from top to bottom (larger values at the top)
                output.Add(new TreemapRect(nodes[i], rect.X, rect.Y + offset, thickness, length));
            }
            else
            {
                output.Add(new TreemapRect(nodes[i], rect.X + offset, rect.Y, length, thickness));
            }
            offset += length;
        }

        // What is left after the placed strip is returned, becoming the rect for the next row.
        return horizontal
            ? new Rect(rect.X + thickness, rect.Y, rect.W - thickness, rect.H)
            : new Rect(rect.X, rect.Y + thickness, rect.W, rect.H - thickness);
    }
}
