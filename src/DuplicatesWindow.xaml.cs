/*
 * Shows groups of duplicate files, one card per group with a checkbox beside each file, and lets
 * the user send the checked files to the recycle bin. Every copy after the first starts checked,
 * so by default one file per group is kept. A label keeps a running total of the checked sizes.
 * After a Yes/No confirmation, each checked file goes through RecycleBinHelper, FileDeleted is
 * raised for each one that succeeds, and the window closes. All visible text comes from the
 * translation function passed in.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF;

public partial class DuplicatesWindow : Window
{
    /// <summary>
    /// Maps each checkbox to its file. BuildGroups fills it, and both the size total and the
    /// recycle list are read from it.
    /// </summary>
    private readonly Dictionary<CheckBox, FileEntry> _checkboxes = new();
    private readonly List<List<FileEntry>> _groups;
    private readonly Func<string, string> _t;

    public event Action<string>? FileDeleted;

    public DuplicatesWindow(List<List<FileEntry>> groups, Func<string, string> t)
    {
        InitializeComponent();
        _groups = groups;
        _t = t;

        Title              = _t("dup_title");
        tbTitle.Text       = _t("dup_title");
        btnRecycleSelected.Content = _t("dup_recycle_selected");
        btnClose.Content           = _t("dup_close");

        if (_groups.Count == 0)
        {
            tbSubtitle.Text = _t("dup_none_found");
            btnRecycleSelected.IsEnabled = false;
        }
        else
        {
            // Uses the first file's size for the whole group and counts only the copies beyond
            // one. For example, three 2 MB files add 4 MB of wasted space.
            long wasted = _groups.Sum(g => g[0].SizeBytes * (g.Count - 1));
            tbSubtitle.Text = string.Format(_t("dup_subtitle"), _groups.Count, FormatSize(wasted));
            BuildGroups();
        }
        // Runs even when there are no groups, so the label shows 0 B instead of staying blank.
        UpdateReclaimableLabel();
    }

    private void BuildGroups()
    {
        groupsPanel.Children.Clear();
        foreach (var group in _groups)
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)Application.Current.Resources["ThemeBorder"],
                Background = (Brush)Application.Current.Resources["ThemeCard"],
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var stack = new StackPanel();

            // Header row: size + file count
            var header = new TextBlock
            {
                Text = $"{FormatSize(group[0].SizeBytes)} × {group.Count} — {Path.GetFileName(group[0].Name)}",
                FontWeight = FontWeights.SemiBold,
                FontSize = 12.5,
                Margin = new Thickness(0, 0, 0, 6)
            };
            stack.Children.Add(header);

            for (int i = 0; i < group.Count; i++)
            {
                var f = group[i];
                var row = new Grid { Margin = new Thickness(0, 2, 0, 2) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Because of i > 0, every file except the first starts checked, which keeps one
                // copy of each group selected for keeping.
                var cb = new CheckBox()
                {
                    IsChecked = i > 0,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                _checkboxes[cb] = f;
                // Both handlers recompute the total, so the label follows every toggle.
                cb.Checked += (_, __) => UpdateReclaimableLabel();
                cb.Unchecked += (_, __) => UpdateReclaimableLabel();
                Grid.SetColumn(cb, 0);

                var icon = new Image
                {
                    Source = f.IconImage,
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(icon, 1);

                var path = new TextBlock
                {
                    Text = f.FullPath,
                    FontSize = 11,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Opacity = i == 0 ? 1.0 : 0.85,
                    ToolTip = f.FullPath,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(path, 2);

                row.Children.Add(cb);
                row.Children.Add(icon);
                row.Children.Add(path);
                stack.Children.Add(row);
            }

            border.Child = stack;
            groupsPanel.Children.Add(border);
        }
    }

    private void UpdateReclaimableLabel()
    {
        // IsChecked is a nullable bool, and comparing it with true counts only boxes that are
        // definitely checked.
        long total = _checkboxes.Where(kv => kv.Key.IsChecked == true).Sum(kv => kv.Value.SizeBytes);
        tbReclaimable.Text = _t("dup_selected_reclaim") + ": " + FormatSize(total);
    }

    private void BtnRecycleSelected_Click(object sender, RoutedEventArgs e)
    {
        var selected = _checkboxes.Where(kv => kv.Key.IsChecked == true).Select(kv => kv.Value).ToList();
        // With nothing checked, the method returns without showing a confirmation.
        if (selected.Count == 0) return;

        var result = MessageBox.Show(
            string.Format(_t("dup_confirm_recycle"), selected.Count),
            _t("dup_title"),
            MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result != MessageBoxResult.Yes) return;

        foreach (var f in selected)
        {
            // FileDeleted is raised only when the send succeeds, so listeners drop only files that
            // actually left their folder.
            if (RecycleBinHelper.Send(f.FullPath))
                FileDeleted?.Invoke(f.FullPath);
        }
        Close();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Uses 1024-based units with precision that shrinks as the unit grows. For example, 1,572,864
    /// bytes gives "1.5 MB", and 1,023 bytes stays "1023 B".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes >= 1_073_741_824) return $"{bytes / 1_073_741_824.0:F2} GB";
        if (bytes >= 1_048_576) return $"{bytes / 1_048_576.0:F1} MB";
        if (bytes >= 1_024) return $"{bytes / 1_024.0:F0} KB";
        return $"{bytes} B";
    }
}
