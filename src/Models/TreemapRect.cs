namespace DiskAnalyzerWPF.Models;

/// <summary>
/// One tile of the treemap: the node it stands for and its place in the drawing area.
/// </summary>
public sealed class TreemapRect
{
    public TreemapRect(DiskNode node, double x, double y, double width, double height)
    {
        Node = node; X = x; Y = y; Width = width; Height = height;
    }

    public DiskNode Node { get; }
    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }
}
