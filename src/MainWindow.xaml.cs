/*
 * Runs the main window of a disk-usage analyzer. The user picks a drive, folder or recent path,
 * and the scan walks the directory tree on background tasks. It builds a DiskNode tree for the
 * tree view and treemap, plus a flat FileEntry list in _scannedFiles. The file list, type
 * breakdown, SHA-256 duplicate search and Excel export read _scannedFiles and _rootNode, so a
 * deletion updates tree sizes, the flat list and the drawn panels together. Text comes from the TR
 * table through T, and language, theme and recent paths are kept as small files under the user's
 * application-data folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using System.Diagnostics;
using DiskAnalyzerWPF.Models;

namespace DiskAnalyzerWPF;

public partial class MainWindow : Window
{
    private const string AppVersion = "1.2.4";
    /// <summary>
    /// One HttpClient is shared for the whole process; the 8-second timeout bounds the startup
    /// update check, so a slow or missing network ends in CheckForUpdateAsync's silent catch
    /// instead of hanging.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Folder name under ApplicationData that holds lang.dat, recent.dat and settings.dat; each
    /// save method creates it on demand.
    /// </summary>
    private const string AppDataDir = "DiskAnalyzer";

    /// <summary>
    /// Path the next scan will use, set by the drive combo, the browse dialog and the recent menu;
    /// while it is empty BtnScan_Click does nothing.
    /// </summary>
    private string _scanPath = "";
    /// <summary>
    /// Most-recent-first list of scanned paths, capped at 8 entries and mirrored to recent.dat.
    /// </summary>
    private List<string> _recentPaths = new();
    /// <summary>
    /// Theme flag read from settings.dat; ApplyTheme picks the dark or light theme dictionary from
    /// it.
    /// </summary>
    private bool _isDark;
    /// <summary>
    /// Treemap drill-down stack: index 0 is the scan root and the last entry is the node whose
    /// children are drawn. RenderBreadcrumb shows one crumb per entry, while RenderTreemap reads
    /// only the last.
    /// </summary>
    private List<DiskNode> _treemapPath = new();
    /// <summary>
    /// Flat list of every file found by the last completed scan; it backs the file list, the type
    /// breakdown, the duplicate search and the export summary, and deletions prune it.
    /// </summary>
    private List<FileEntry> _scannedFiles = new();
    /// <summary>
    /// Token source of the running scan; a new scan cancels the previous one, and Stop or Escape
    /// cancels the current one.
    /// </summary>
    private CancellationTokenSource? _scanCts;
    /// <summary>
    /// Current language code, one of LangCodes; T looks strings up under it.
    /// </summary>
    private string _lang = "sk";
    private string LangPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir, "lang.dat");
    /// <summary>
    /// Accepted values for lang.dat; LoadLanguage ignores a saved value that is not in this list.
    /// </summary>
    private static readonly string[] LangCodes = { "sk", "en", "cz", "de" };

    // Auto-update banner — zobrazuje sa ihneď, ak bola na pozadí zistená
    // vyššia verzia. `_bannerShown` chráni pred dvojitým zobrazením.
    private string? _updateVersion;
    private bool _bannerShown;

    /// <summary>
    /// Root of the last completed scan, assigned only after every child task has been merged, so a
    /// cancelled scan keeps the previous value. While it is null, the treemap and the export do
    /// nothing.
    /// </summary>
    private DiskNode? _rootNode;

    // State
    private bool _treemapMode;
    /// <summary>
    /// True when the side list shows the oldest files by modification time instead of the largest
    /// ones.
    /// </summary>
    private bool _showOldest;

    /// <summary>
    /// Translation table keyed by language code, then by string key. A key missing from the current
    /// language falls back to English in T. Entries containing {0} or {1} are format strings filled
    /// by string.Format.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> TR = new()
    {
        ["sk"] = new()
        {
            ["title"] = "Disk Analyzer", ["subtitle"] = "Analýza využitia disku — vizualizácia priečinkov a súborov",
            ["ready"] = "Pripravené — vyberte priečinok alebo disk na skenovanie",
            ["scanning"] = "Skenuje sa...", ["files_count_suffix"] = "súborov",
            ["access_warning"] = "niektoré priečinky sa nepodarilo úplne prečítať (chýba oprávnenie)",
            ["no_recent"] = "Žiadne nedávne priečinky", ["recent_tooltip"] = "Nedávne priečinky",
            ["update_msg"] = "↑ Dostupná nová verzia v{0}  —", ["update_download"] = "Stiahnuť ↗",
            ["done"] = "Hotovo", ["cancelled"] = "Skenovanie zastavené", ["scan_btn"] = "Skenovať", ["stop"] = "Zastaviť",
            ["browse"] = "Prehľadať...", ["drives_ph"] = "Vyberte disk…",
            ["col_name"] = "NÁZOV", ["col_size"] = "VEĽKOSŤ", ["col_pct"] = "%",
            ["drive_stats"] = "ŠTATISTIKY DISKU", ["lbl_total"] = "Celková kapacita", ["lbl_used"] = "Obsadené",
            ["lbl_free"] = "Voľné", ["largest_files"] = "NAJVÄČŠIE SÚBORY", ["col_file"] = "Súbor", ["col_file_size"] = "Veľkosť",
            ["cm_open"] = "Otvoriť priečinok", ["cm_recycle"] = "Presunúť do koša", ["cm_delete"] = "Vymazať natrvalo",
            ["confirm_delete_msg"] = "Naozaj chcete natrvalo vymazať?", ["confirm_delete_title"] = "Vymazať",
            ["deleted"] = "Vymazané", ["donate"] = "♥ Podporte vývoj", ["mode_tree"] = "Strom", ["mode_treemap"] = "Mapa",
            ["breakdown_title"] = "ROZDELENIE PODĽA TYPU", ["duplicates_btn"] = "Duplicity", ["export_btn"] = "Export",
            ["list_largest"] = "Najväčšie", ["list_oldest"] = "Najstaršie", ["col_date"] = "Upravené",
            ["cat_images"] = "Obrázky", ["cat_video"] = "Video", ["cat_audio"] = "Audio", ["cat_documents"] = "Dokumenty",
            ["cat_archives"] = "Archívy", ["cat_code"] = "Kód", ["cat_executables"] = "Programy", ["cat_other"] = "Ostatné",
            ["scanning_duplicates"] = "Hľadám duplicity...", ["dup_title"] = "Duplicitné súbory",
            ["dup_subtitle"] = "{0} skupín duplicít — možno uvoľniť {1}", ["dup_none_found"] = "Neboli nájdené žiadne duplicitné súbory.",
            ["dup_recycle_selected"] = "Presunúť vybrané do koša", ["dup_close"] = "Zavrieť",
            ["dup_selected_reclaim"] = "Vybrané na uvoľnenie", ["dup_confirm_recycle"] = "Naozaj presunúť {0} súborov do koša?",
            ["export_sheet_report"] = "Sken", ["export_sheet_summary"] = "Súhrn", ["export_col_path"] = "Cesta",
            ["export_col_type"] = "Typ", ["export_col_category"] = "Kategória", ["export_col_size_bytes"] = "Veľkosť (B)",
            ["export_col_size"] = "Veľkosť", ["export_col_percent"] = "% z celku", ["export_type_folder"] = "Priečinok",
            ["export_type_file"] = "Súbor", ["export_total"] = "Spolu"
        },
        ["en"] = new()
        {
            ["title"] = "Disk Analyzer", ["subtitle"] = "Disk usage analysis — visualize folders and files",
            ["ready"] = "Ready — select a folder or drive to scan",
            ["scanning"] = "Scanning...", ["files_count_suffix"] = "files",
            ["access_warning"] = "some folders could not be fully read (access denied)",
            ["no_recent"] = "No recent folders", ["recent_tooltip"] = "Recent folders",
            ["update_msg"] = "↑ New version v{0} available  —", ["update_download"] = "Download ↗",
            ["done"] = "Done", ["cancelled"] = "Scan cancelled",
            ["scan_btn"] = "Scan", ["stop"] = "Stop", ["browse"] = "Browse...", ["drives_ph"] = "Select drive…",
            ["col_name"] = "NAME", ["col_size"] = "SIZE", ["col_pct"] = "%",
            ["drive_stats"] = "DRIVE STATS", ["lbl_total"] = "Total capacity", ["lbl_used"] = "Used", ["lbl_free"] = "Free",
            ["largest_files"] = "LARGEST FILES", ["col_file"] = "File", ["col_file_size"] = "Size",
            ["cm_open"] = "Open Folder", ["cm_recycle"] = "Move to Recycle Bin", ["cm_delete"] = "Delete Permanently",
            ["confirm_delete_msg"] = "Permanently delete?", ["confirm_delete_title"] = "Delete",
            ["deleted"] = "Deleted", ["donate"] = "♥ Support us", ["mode_tree"] = "Tree", ["mode_treemap"] = "Map",
            ["breakdown_title"] = "BREAKDOWN BY TYPE", ["duplicates_btn"] = "Duplicates", ["export_btn"] = "Export",
            ["list_largest"] = "Largest", ["list_oldest"] = "Oldest", ["col_date"] = "Modified",
            ["cat_images"] = "Images", ["cat_video"] = "Video", ["cat_audio"] = "Audio", ["cat_documents"] = "Documents",
            ["cat_archives"] = "Archives", ["cat_code"] = "Code", ["cat_executables"] = "Programs", ["cat_other"] = "Other",
            ["scanning_duplicates"] = "Finding duplicates...", ["dup_title"] = "Duplicate files",
            ["dup_subtitle"] = "{0} duplicate groups — up to {1} reclaimable", ["dup_none_found"] = "No duplicate files found.",
            ["dup_recycle_selected"] = "Move selected to Recycle Bin", ["dup_close"] = "Close",
            ["dup_selected_reclaim"] = "Selected to reclaim", ["dup_confirm_recycle"] = "Really move {0} files to the Recycle Bin?",
            ["export_sheet_report"] = "Scan", ["export_sheet_summary"] = "Summary", ["export_col_path"] = "Path",
            ["export_col_type"] = "Type", ["export_col_category"] = "Category", ["export_col_size_bytes"] = "Size (bytes)",
            ["export_col_size"] = "Size", ["export_col_percent"] = "% of total", ["export_type_folder"] = "Folder",
            ["export_type_file"] = "File", ["export_total"] = "Total"
        },
        ["cz"] = new() 
        {
            ["title"] = "Disk Analyzer", ["subtitle"] = "Analýza využití disku — vizualizace složek a souborů",
            ["ready"] = "Připraveno — vyberte složku nebo disk ke skenování",
            ["scanning"] = "Prohledávám...", ["files_count_suffix"] = "souborů",
            ["access_warning"] = "některé složky se nepodařilo úplně přečíst (chybí oprávnění)",
            ["no_recent"] = "Žádné nedávné složky", ["recent_tooltip"] = "Nedávné složky",
            ["update_msg"] = "↑ Dostupná nová verze v{0}  —", ["update_download"] = "Stáhnout ↗",
            ["done"] = "Hotovo", ["cancelled"] = "Skenování zastaveno",
            ["scan_btn"] = "Skenovat", ["stop"] = "Zastavit", ["browse"] = "Procházet...", ["drives_ph"] = "Vyberte disk…",
            ["col_name"] = "NÁZEV", ["col_size"] = "VELIKOST", ["col_pct"] = "%",
            ["drive_stats"] = "STATISTIKY DISKU", ["lbl_total"] = "Celková kapacita", ["lbl_used"] = "Obsazeno", ["lbl_free"] = "Volné",
            ["largest_files"] = "NEJVĚTŠÍ SOUBORY", ["col_file"] = "Soubor", ["col_file_size"] = "Velikost",
            ["cm_open"] = "Otevřít složku", ["cm_recycle"] = "Přesunout do koše", ["cm_delete"] = "Trvale smazat",
            ["confirm_delete_msg"] = "Trvale smazat?", ["confirm_delete_title"] = "Smazat",
            ["deleted"] = "Smazáno", ["donate"] = "♥ Podpořte vývoj", ["mode_tree"] = "Strom", ["mode_treemap"] = "Mapa",
            ["breakdown_title"] = "ROZDĚLENÍ PODLE TYPU", ["duplicates_btn"] = "Duplicity", ["export_btn"] = "Export",
            ["list_largest"] = "Největší", ["list_oldest"] = "Nejstarší", ["col_date"] = "Upraveno",
            ["cat_images"] = "Obrázky", ["cat_video"] = "Video", ["cat_audio"] = "Audio", ["cat_documents"] = "Dokumenty",
            ["cat_archives"] = "Archivy", ["cat_code"] = "Kód", ["cat_executables"] = "Programy", ["cat_other"] = "Ostatní",
            ["scanning_duplicates"] = "Hledám duplicity...", ["dup_title"] = "Duplicitní soubory",
            ["dup_subtitle"] = "{0} skupin duplicit — lze uvolnit {1}", ["dup_none_found"] = "Nebyly nalezeny žádné duplicitní soubory.",
            ["dup_recycle_selected"] = "Přesunout vybrané do koše", ["dup_close"] = "Zavřít",
            ["dup_selected_reclaim"] = "Vybráno k uvolnění", ["dup_confirm_recycle"] = "Opravdu přesunout {0} souborů do koše?",
            ["export_sheet_report"] = "Sken", ["export_sheet_summary"] = "Souhrn", ["export_col_path"] = "Cesta",
            ["export_col_type"] = "Typ", ["export_col_category"] = "Kategorie", ["export_col_size_bytes"] = "Velikost (B)",
            ["export_col_size"] = "Velikost", ["export_col_percent"] = "% z celku", ["export_type_folder"] = "Složka",
            ["export_type_file"] = "Soubor", ["export_total"] = "Celkem"
        },
        ["de"] = new()
        { 
            ["title"] = "Disk Analyzer", ["subtitle"] = "Festplattennutzung analysieren — Ordner und Dateien visualisieren",
            ["ready"] = "Bereit — Ordner oder Laufwerk zum Scannen auswählen",
            ["scanning"] = "Wird gescannt...", ["files_count_suffix"] = "Dateien",
            ["access_warning"] = "manche Ordner konnten nicht vollständig gelesen werden (Zugriff verweigert)",
            ["no_recent"] = "Keine letzten Ordner", ["recent_tooltip"] = "Letzte Ordner",
            ["update_msg"] = "↑ Neue Version v{0} verfügbar  —", ["update_download"] = "Herunterladen ↗",
            ["done"] = "Fertig", ["cancelled"] = "Scan abgebrochen",
            ["scan_btn"] = "Scannen", ["stop"] = "Stopp", ["browse"] = "Durchsuchen...", ["drives_ph"] = "Laufwerk wählen…",
            ["col_name"] = "NAME", ["col_size"] = "GRÖSSE", ["col_pct"] = "%",
            ["drive_stats"] = "LAUFWERK-STATS", ["lbl_total"] = "Gesamtkapazität", ["lbl_used"] = "Belegt", ["lbl_free"] = "Frei",
            ["largest_files"] = "GRÖSSTE DATEIEN", ["col_file"] = "Datei", ["col_file_size"] = "Grösse",
            ["cm_open"] = "Ordner öffnen", ["cm_recycle"] = "In Papierkorb", ["cm_delete"] = "Endgültig löschen",
            ["confirm_delete_msg"] = "Endgültig löschen?", ["confirm_delete_title"] = "Löschen",
            ["deleted"] = "Gelöscht", ["donate"] = "♥ Unterstützen", ["mode_tree"] = "Baum", ["mode_treemap"] = "Karte",
            ["breakdown_title"] = "AUFTEILUNG NACH TYP", ["duplicates_btn"] = "Duplikate", ["export_btn"] = "Export",
            ["list_largest"] = "Größte", ["list_oldest"] = "Älteste", ["col_date"] = "Geändert",
            ["cat_images"] = "Bilder", ["cat_video"] = "Video", ["cat_audio"] = "Audio", ["cat_documents"] = "Dokumente",
            ["cat_archives"] = "Archive", ["cat_code"] = "Code", ["cat_executables"] = "Programme", ["cat_other"] = "Sonstiges",
            ["scanning_duplicates"] = "Suche Duplikate...", ["dup_title"] = "Doppelte Dateien",
            ["dup_subtitle"] = "{0} Duplikatgruppen — bis zu {1} freigebbar", ["dup_none_found"] = "Keine doppelten Dateien gefunden.",
            ["dup_recycle_selected"] = "Ausgewählte in den Papierkorb verschieben", ["dup_close"] = "Schließen",
            ["dup_selected_reclaim"] = "Ausgewählt zum Freigeben", ["dup_confirm_recycle"] = "Wirklich {0} Dateien in den Papierkorb verschieben?",
            ["export_sheet_report"] = "Scan", ["export_sheet_summary"] = "Zusammenfassung", ["export_col_path"] = "Pfad",
            ["export_col_type"] = "Typ", ["export_col_category"] = "Kategorie", ["export_col_size_bytes"] = "Größe (B)",
            ["export_col_size"] = "Größe", ["export_col_percent"] = "% der Summe", ["export_type_folder"] = "Ordner",
            ["export_type_file"] = "Datei", ["export_total"] = "Summe"
        }
    };

    /// <summary>
    /// Looks the key up in the current language, then in English, and finally returns the key
    /// itself, so an unknown key such as "xyz" comes back as "xyz" instead of throwing.
    /// </summary>
    private string T(string key) => TR.TryGetValue(_lang, out var d) && d.TryGetValue(key, out var v) ? v : TR["en"].GetValueOrDefault(key, key);
    /// <summary>
    /// Order matters here: controls must exist before anything touches them, and the language and
    /// theme flag are read before they are applied. ApplyTheme runs before ApplyLanguage because
    /// the button restyling there reads brushes from the merged theme dictionary.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        _lang = LoadLanguage();
        LoadSettings();
        LoadRecentPaths();
        ApplyTheme();
        ApplyLanguage();
        PopulateDrives();
        // The update check is started without being awaited, so a slow network never delays the
        // window; the method catches its own failures.
        _ = CheckForUpdateAsync();
    }

    // ===== Auto-update banner =====
    private async Task CheckForUpdateAsync()
    {
        // Fetches a small JSON document and compares its version with AppVersion; any failure
        // (timeout, no network, HTTP error, unparsable text) lands in the empty catch and the
        // banner stays hidden.
        try
        {
            var content = await _http.GetStringAsync("https://diskanalyzer.maker.example/version.json");
            // The version is pulled out with a regular expression instead of a JSON parser: the
            // first "version" : "..." pair in the text wins, and its quoted value becomes group 1.
            var vMatch = Regex.Match(content, @"""version""\s*:\s*""([^""]+)""");
            if (!vMatch.Success) return;
            var latest = vMatch.Groups[1].Value.Trim();
            // Both strings must parse as System.Version, which needs two to four numeric parts.
            // The comparison is numeric per component, so a 10 in one position beats a 9 even
            // though "10" sorts before "9" as text.
            if (Version.TryParse(latest, out var lv) && Version.TryParse(AppVersion, out var cv) && lv > cv)
            {
                // The banner touches controls, so showing it is marshalled to the UI thread with
                // Dispatcher.Invoke.
                Dispatcher.Invoke(() => ShowUpdateBanner(latest));
            }
        }
        catch { }
    }

    /// <summary>
    /// Shows the banner at most once until it is hidden. The version is kept in _updateVersion so
    /// ApplyLanguage can rebuild the message in another language later.
    /// </summary>
    private void ShowUpdateBanner(string version)
    {
        if (_bannerShown) return;
        _updateVersion = version;
        lblBannerMsg.Text = string.Format(T("update_msg"), version);
        lblBannerDownload.Text = T("update_download");
        bannerPanel.Visibility = Visibility.Visible;
        _bannerShown = true;
    }

    /// <summary>
    /// Collapses the banner and clears _bannerShown, so a later ShowUpdateBanner call can display
    /// it again; _updateVersion is kept.
    /// </summary>
    private void HideUpdateBanner()
    {
        bannerPanel.Visibility = Visibility.Collapsed;
        _bannerShown = false;
    }

    private void BtnBannerClose_Click(object sender, RoutedEventArgs e)
    {
        HideUpdateBanner();
    }

    /// <summary>
    /// Opens the download page through the shell, which hands the address to the default browser;
    /// on .NET Core and later UseShellExecute must be true for an address to open this way.
    /// </summary>
    private void BannerDownload_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        Process.Start(new ProcessStartInfo("https://diskanalyzer.maker.example") { UseShellExecute = true });
    }

    // ===== Drives =====
    private void PopulateDrives()
    {
        // The selected index is remembered because the list is rebuilt on every language change.
        // Drive_Selected is detached meanwhile, so reselecting the drive leaves the scan path alone.
        comboDrives.SelectionChanged -= Drive_Selected;
        // The index is read before Items.Clear, because clearing resets the selection.
        var sel = comboDrives.SelectedIndex; comboDrives.Items.Clear();
        // Index 0 is a disabled placeholder in the current language, so drives start at index 1
        // and Drive_Selected ignores the placeholder.
        comboDrives.Items.Add(new ComboBoxItem { Content = T("drives_ph"), IsEnabled = false });
        // Drives that are not ready, such as an empty card reader or optical drive, are left out
        // of the list.
        foreach (var d in DriveInfo.GetDrives().Where(x => x.IsReady))
            comboDrives.Items.Add(new ComboBoxItem { Content = d.Name });
        // An index that no longer fits, for example after a drive was removed, falls back to the
        // placeholder.
        comboDrives.SelectedIndex = sel >= 0 && sel < comboDrives.Items.Count ? sel : 0;
        comboDrives.SelectionChanged += Drive_Selected;
    }

    private void Drive_Selected(object sender, SelectionChangedEventArgs e)
    {
        // Only enabled items count, so the placeholder never becomes a scan path; the item's
        // Content is the drive root name, such as C:\.
        if (comboDrives.SelectedItem is ComboBoxItem item && item.IsEnabled)
        { _scanPath = (string)item.Content; lblPath.Text = _scanPath; }
    }

    private void BtnBrowse_Click(object sender, RoutedEventArgs e)
    {
        // Uses the Windows Forms folder picker, disposed by using; a cancelled dialog leaves the
        // previous path untouched.
        using var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = "Select Folder to Analyze" };
        if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
        _scanPath = dlg.SelectedPath; lblPath.Text = _scanPath;
    }

    private void BtnScan_Click(object sender, RoutedEventArgs e)
    {
        // Nothing is scanned until a drive, folder or recent path has been chosen.
        if (string.IsNullOrEmpty(_scanPath)) return;
        // The path is recorded before the scan starts, so it shows in the recent menu even if the
        // scan is later stopped.
        AddRecentPath(_scanPath);
        // Any scan still running is cancelled first, and the new scan gets a fresh token source,
        // so two scans never share a token.
        _scanCts?.Cancel();
        _scanCts = new CancellationTokenSource();
        // The task is not awaited: ScanAsync reports its own errors in the status bar and restores
        // the buttons when it ends.
        _ = ScanAsync(_scanPath, _scanCts.Token);
    }

    /// <summary>
    /// Cancellation is cooperative: the scan notices it at its next ThrowIfCancellationRequested
    /// call or loop test.
    /// </summary>
    private void BtnStop_Click(object sender, RoutedEventArgs e) => _scanCts?.Cancel();

    // ===== Keyboard =====
    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // F5 and Escape mirror the buttons only while those buttons are enabled, so F5 cannot
        // start a second scan mid-scan and Escape does nothing when idle. Handled keeps the key
        // from reaching the focused control.
        if (e.Key == System.Windows.Input.Key.F5 && btnScan.IsEnabled) { BtnScan_Click(this, new RoutedEventArgs()); e.Handled = true; }
        else if (e.Key == System.Windows.Input.Key.Escape && btnStop.IsEnabled) { BtnStop_Click(this, new RoutedEventArgs()); e.Handled = true; }
    }

    // ===== Recent paths =====
    private string RecentPathsFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir, "recent.dat");

    private void LoadRecentPaths()
    {
        // Blank lines are dropped and at most 8 paths are kept; a missing or unreadable file
        // leaves the list empty.
        try { if (File.Exists(RecentPathsFile)) _recentPaths = File.ReadAllLines(RecentPathsFile).Where(l => !string.IsNullOrWhiteSpace(l)).Take(8).ToList(); }
        catch { }
    }

    /// <summary>
    /// The folder is created first because WriteAllLines does not create it. Write errors are
    /// ignored, so the list then lives only in memory for this session.
    /// </summary>
    private void SaveRecentPaths() { try { Directory.CreateDirectory(Path.GetDirectoryName(RecentPathsFile)!); File.WriteAllLines(RecentPathsFile, _recentPaths); } catch { } }

    private void AddRecentPath(string path)
    {
        // MRU: remove duplicates, prepend. Capped at 8 entries.
        _recentPaths.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
        _recentPaths.Insert(0, path);
        // Example: with [A, B, C] and a new b that equals B ignoring case, the list becomes [b, A,
        // C]; a ninth distinct path pushes out the oldest.
        if (_recentPaths.Count > 8) _recentPaths.RemoveRange(8, _recentPaths.Count - 8);
        SaveRecentPaths();
    }

    /// <summary>
    /// Builds a fresh context menu on every click so it reflects the current list; choosing an
    /// entry only sets the scan path and does not start a scan.
    /// </summary>
    private void BtnRecent_Click(object sender, RoutedEventArgs e)
    {
        var menu = new ContextMenu { PlacementTarget = btnRecent };
        if (_recentPaths.Count == 0)
        {
            menu.Items.Add(new MenuItem { Header = T("no_recent"), IsEnabled = false });
        }
        else
        {
            foreach (var p in _recentPaths)
            {
                var item = new MenuItem { Header = p };
                // p is the foreach variable, which C# creates anew for each iteration, so every
                // item's handler keeps its own path.
                item.Click += (_, _) => { _scanPath = p; lblPath.Text = p; };
                menu.Items.Add(item);
            }
        }
        menu.IsOpen = true;
    }

    // ===== Scan =====
    private async Task ScanAsync(string path, CancellationToken ct)
    {
        // Runs on the UI thread. It resets the panels, fills the drive stats, reads the root's own
        // files on a worker thread, then starts one task per top-level folder and merges each
        // finished subtree into the root as it arrives. Controls are touched only between awaits,
        // which resume on the UI thread because the method was started from it.
        btnScan.IsEnabled = false; btnStop.IsEnabled = true; pbScan.Visibility = Visibility.Visible;
        scanOverlay.Visibility = Visibility.Visible;
        tbScanOverlay.Text = T("scanning");
        tbScanPercentOverlay.Text = "";
        tbScanPercent.Text = ""; tbScanPath.Text = path;
        lblStatus.Text = T("scanning") + " " + path;
        // The old tree is dropped at once, but _rootNode and _scannedFiles keep the previous
        // results until the new scan completes.
        treeView.Items.Clear(); listLargest.Items.Clear();
        // Shared by every worker task, so each Add goes through lock(largestFiles).
        var largestFiles = new List<FileEntry>();
        var progress = new ScanProgress();

        // Pri skenovaní koreňa disku je total pre percentuálny progress bar
        // obsadené miesto disku; inak total nepoznáme.
        try
        {
            // Path.GetPathRoot gives the drive root, such as C:\. DriveInfo can throw for a path
            // it cannot map to a drive; the empty catch absorbs that, and the drive stats stay as
            // they were.
            var rootPath = Path.GetPathRoot(path) ?? path;
            var di = new DriveInfo(rootPath);
            if (di.IsReady)
            {
                var driveTotal = di.TotalSize;
                var driveFree = di.TotalFreeSpace;
                var driveUsed = driveTotal - driveFree;
                lblTotal.Text = FormatSize(driveTotal);
                lblUsed.Text = FormatSize(driveUsed);
                lblFree.Text = FormatSize(driveFree);
                // Used share in percent; a zero total would divide by zero, so the bar shows 0
                // instead.
                pbDrive.Value = driveTotal > 0 ? (double)driveUsed / driveTotal * 100 : 0;
                // Example: for D:\Photos the root is D:\, so only the stats are filled; for D:\
                // itself both trimmed strings are D:, so the used space becomes the progress
                // total.
                if (string.Equals(path.TrimEnd('\\'), rootPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                {
                    progress.Total = driveUsed;
                }
            }
        }
        catch { }

        // Indeterminate pri unknow total — WPF ProgressBar má IsIndeterminate.
        pbScan.IsIndeterminate = !progress.HasTotal;
        pbScanOverlay.IsIndeterminate = !progress.HasTotal;

        // Path.GetFileName of a drive root such as C:\ is empty, so the root node then falls back
        // to the full path as its name.
        var rootNode = new DiskNode { Name = Path.GetFileName(path) is string n && !string.IsNullOrEmpty(n) ? n : path, FullPath = path, IsDirectory = true };
        // The root goes into the tree before any child exists, so the view fills in as subtrees
        // are attached.
        treeView.Items.Add(rootNode);

        // Timer pre UI — aktualizuje priebeh kazde 150 ms namiesto per-file,
        // inak by dispatcher queue bol zaplneny tisicami per-file updateov.
        var progressTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        // DispatcherTimer raises Tick through the dispatcher, so the handler may touch controls
        // directly.
        progressTimer.Tick += (_, _) => UpdateScanProgressUI(progress);
        progressTimer.Start();

        // Root s vnútri súbormi ako `DiskNode`-y priamo deti rootu, aby sa
        // dali rovnako otvárať/mazať.
        bool rootOwnError = false;
        // rootOwnError is set when the root's own files or its folder list cannot be read, and it
        // ends up in the root's HasAccessError.
        try
        {
            long rootFilesSize = 0;
            var rootFileNodes = new List<DiskNode>();
            // The root's files are read on a worker thread. rootFileNodes and rootFilesSize are
            // used only by this one task and read after the await, so they need no lock;
            // largestFiles is locked because the folder tasks add to it too.
            await Task.Run(() =>
            {
                // Cancellation is rethrown so the outer handler reports it; any other failure only
                // marks the access error and keeps the files already read.
                try
                {
                    foreach (var f in Directory.GetFiles(path))
                    {
                        // Checked for each file, so Stop takes effect even inside a folder with
                        // many files.
                        ct.ThrowIfCancellationRequested();
                        var fi = new FileInfo(f);
                        rootFileNodes.Add(new DiskNode
                        {
                            Name = fi.Name, FullPath = f, SizeBytes = fi.Length, IsDirectory = false,
                            LastWriteTime = fi.LastWriteTime
                        });
                        rootFilesSize += fi.Length;
                        lock (largestFiles)
                        {
                            largestFiles.Add(new FileEntry
                            {
                                Name = fi.Name, FullPath = f, SizeBytes = fi.Length,
                                LastWriteTime = fi.LastWriteTime
                            });
                        }
                        progress.AddFile(fi.Length);
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch { rootOwnError = true; }
            }, ct);
            // Each file's ParentBytes is set from the root total at this point, which covers only
            // the root's own files; it is raised again as folders are merged and in the final
            // pass.
            rootNode.SizeBytes += rootFilesSize;
            foreach (var f in rootFileNodes)
            {
                f.Parent = rootNode; f.ParentBytes = rootNode.SizeBytes;
                rootNode.Children.Add(f);
            }

            // Subdirs scan in parallel as background tasks.
            IEnumerable<string> dirs;
            // A root whose folder list cannot be read is treated as having no folders and is
            // flagged, so its own files still form the result.
            try { dirs = Directory.GetDirectories(path); }
            catch { dirs = Array.Empty<string>(); rootOwnError = true; }
            // ToList makes every task start now instead of lazily on first enumeration, and the
            // loop below needs a real list to remove finished tasks from.
            var childTasks = dirs.Select(dir =>
                Task.Run(() => ScanDir(dir, ct, largestFiles, progress), ct)
            ).ToList();

            // Process children incrementally as each task completes — so the
            // treeview fills in while the scan is still running (subtree totals
            // stay incomplete until the parent task finishes, but the user gets
            // live feedback). Final sort pass happens after all tasks complete.
            while (childTasks.Count > 0 && !ct.IsCancellationRequested)
            {
                // WhenAny returns the first task to finish, whether it completed or faulted; the
                // task is removed before being awaited, so a failed one is never picked again.
                var completed = await Task.WhenAny(childTasks);
                childTasks.Remove(completed);
                // A cancelled child rethrows as TaskCanceledException, which is an
                // OperationCanceledException. The remaining tasks are then dropped from the list;
                // they watch the same token and stop on their own. Any other child failure is
                // skipped.
                try
                {
                    // Awaiting the finished task yields its DiskNode or rethrows its exception.
                    // Attaching happens here on the UI thread, so a subtree built off-thread
                    // becomes visible only once it is whole.
                    var child = await completed;
                    child.Parent = rootNode;
                    // Example: with 10 MB of root files and a 30 MB folder arriving first, the
                    // root becomes 40 MB and every child's ParentBytes is set to 40 MB; a later 60
                    // MB folder raises all of them to 100 MB.
                    rootNode.SizeBytes += child.SizeBytes;
                    child.ParentBytes = rootNode.SizeBytes;
                    foreach (var sib in rootNode.Children) sib.ParentBytes = rootNode.SizeBytes;
                    rootNode.Children.Add(child);
                }
                catch (OperationCanceledException) { childTasks.Clear(); break; }
                catch { /* one child's scan failure shouldn't kill the rest */ }
            }
            // A stop during the loop ends in the cancelled path below, keeping the last results.
            ct.ThrowIfCancellationRequested();

            // Final size-desc sort on root's children (folders + files together now).
            var sorted = rootNode.Children.OrderByDescending(x => x.SizeBytes).ToList();
            rootNode.Children.Clear();
            foreach (var c in sorted) rootNode.Children.Add(c);
            // After sorting, every child gets the final root total as ParentBytes, so their bars
            // are relative to the complete size.
            foreach (var c in rootNode.Children) c.ParentBytes = rootNode.SizeBytes;
            // The root is flagged if its own reads failed or if any merged child carries the flag,
            // matching what ScanDir does at deeper levels.
            rootNode.HasAccessError = rootOwnError || rootNode.Children.Any(c => c.HasAccessError);

            // Only now are the results published to the fields that the list, breakdown, duplicate
            // search and export read.
            _rootNode = rootNode;
            _scannedFiles = largestFiles;
            RefreshFileList();
            RenderBreakdown();

            btnDuplicates.IsEnabled = true;
            btnExport.IsEnabled = true;

            // A new scan resets the treemap to the root, so any drill-down into the old tree is
            // discarded.
            _treemapPath = new List<DiskNode> { rootNode };
            RenderBreadcrumb();
            if (_treemapMode) RenderTreemap();

            // Example status: "Done — 12.34 GB in C:\", with the access warning appended when any
            // folder was unreadable; the decimal separator follows the current culture.
            lblStatus.Text = $"{T("done")} — {FormatSize(rootNode.SizeBytes)} in {path}";
            if (rootNode.HasAccessError)
                lblStatus.Text += "  ⚠ " + T("access_warning");
        }
        catch (OperationCanceledException) { lblStatus.Text = T("cancelled"); }
        catch (Exception ex) { lblStatus.Text = $"Error: {ex.Message}"; }

        // These lines run after success, cancellation and caught errors alike; a cancelled or
        // failed scan leaves _rootNode and _scannedFiles as they were, and the buttons and
        // overlays are restored either way.
        progressTimer.Stop();
        UpdateScanProgressUI(progress); // final state
        pbScan.Visibility = Visibility.Collapsed;
        scanOverlay.Visibility = Visibility.Collapsed;
        btnScan.IsEnabled = true; btnStop.IsEnabled = false;
    }

    /// <summary>
    /// Called by the timer every 150 ms and once at the end. With a known total it shows a rounded
    /// percentage; otherwise it shows the bytes and file count so far, such as "3.2 GB • 45,210
    /// files", with separators from the current culture.
    /// </summary>
    private void UpdateScanProgressUI(ScanProgress progress)
    {
        // CurrentPath is whichever folder a ScanDir call entered last, so with parallel tasks it
        // jumps between branches.
        tbScanPath.Text = progress.CurrentPath;
        if (progress.HasTotal)
        {
            var pct = progress.Percent;
            pbScan.Value = pct;
            pbScanOverlay.Value = pct;
            var pctText = $"{pct:F0}%";
            tbScanPercent.Text = pctText;
            tbScanPercentOverlay.Text = pctText;
        }
        else
        {
            var info = $"{FormatSize(progress.ProcessedBytes)} • {progress.ProcessedFiles:N0} {T("files_count_suffix")}";
            tbScanPercent.Text = info;
            tbScanPercentOverlay.Text = info;
        }
    }

    /// <summary>
    /// Recursively builds the subtree for one directory on a worker thread. Direct files become
    /// leaf children, each subfolder that is not a reparse point is scanned by a recursive call,
    /// and the node's size is the sum of both. It touches no UI and shares only largestFiles (under
    /// its lock) and progress with the other tasks. On cancellation it throws
    /// OperationCanceledException, which unwinds the whole recursion.
    /// </summary>
    private static DiskNode ScanDir(string path, CancellationToken ct, List<FileEntry> largestFiles,
        ScanProgress progress)
    {
        ct.ThrowIfCancellationRequested();
        progress.CurrentPath = path;
        // A name that comes back empty falls back to the full path, the same rule as for the root.
        var node = new DiskNode { Name = Path.GetFileName(path) is string n && !string.IsNullOrEmpty(n) ? n : path, FullPath = path, IsDirectory = true };
        bool ownError = false;
        try
        {
            // Direct files of this directory are added as child leaves so they
            // appear in the tree and are openable/deletable via context menu.
            foreach (var f in Directory.EnumerateFiles(path))
            {
                ct.ThrowIfCancellationRequested();
                // EnumerateFiles yields names lazily, so an error part-way through keeps the files
                // already added and only sets ownError.
                var fi = new FileInfo(f);
                var fileNode = new DiskNode
                {
                    Name = fi.Name, FullPath = f, SizeBytes = fi.Length,
                    IsDirectory = false, Parent = node,
                    LastWriteTime = fi.LastWriteTime
                };
                node.Children.Add(fileNode);
                node.SizeBytes += fi.Length;
                // The flat-list entry is separate from the tree leaf; it feeds the file list, the
                // breakdown and the duplicate search.
                lock (largestFiles)
                {
                    largestFiles.Add(new FileEntry
                    {
                        Name = fi.Name, FullPath = f, SizeBytes = fi.Length,
                        LastWriteTime = fi.LastWriteTime
                    });
                }
                progress.AddFile(fi.Length);
            }
        }
        catch (OperationCanceledException) { throw; }
        catch { ownError = true; } // permission denied etc. — non-fatal

        try
        {
            foreach (var d in Directory.EnumerateDirectories(path))
            {
                ct.ThrowIfCancellationRequested();
                // Skip reparse points (junctions/symlinks) so loops can't happen.
                try
                {
                    // A subfolder whose attributes cannot be read is skipped without setting
                    // ownError.
                    var attrs = File.GetAttributes(d);
                    if ((attrs & FileAttributes.ReparsePoint) != 0) continue;
                }
                catch { continue; }
                // Recursion depth follows the folder depth. Each call catches its own read errors,
                // so one unreadable branch does not stop its siblings.
                var child = ScanDir(d, ct, largestFiles, progress);
                child.Parent = node;
                // A child's size is already final when it is added here, because the recursive
                // call returns only after its whole subtree is done.
                node.SizeBytes += child.SizeBytes;
                node.Children.Add(child);
            }
        }
        catch (OperationCanceledException) { throw; }
        catch { ownError = true; }

        // Sort children by size descending
        var sorted = node.Children.OrderByDescending(x => x.SizeBytes).ToList();
        node.Children.Clear();
        foreach (var c in sorted) node.Children.Add(c);

        // ParentBytes lets each child draw its bar relative to this folder; for example, children
        // of 75 MB and 25 MB under a 100 MB folder both get ParentBytes of 100 MB.
        foreach (var c in node.Children) c.ParentBytes = node.SizeBytes;
        // Propagate access-error marker upward so the UI can show a hint.
        // A subtree flag bubbles up to every ancestor, including the root.
        node.HasAccessError = ownError || node.Children.Any(c => c.HasAccessError);
        return node;
    }

    private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) { }

    // ===== Treemap =====
    private void BtnModeTree_Click(object sender, RoutedEventArgs e)
    {
        // Switching back only toggles visibility; the treemap path is kept, so returning to the
        // map shows the same level.
        _treemapMode = false;
        treeView.Visibility = Visibility.Visible;
        colHeaderBar.Visibility = Visibility.Visible;
        treemapHost.Visibility = Visibility.Collapsed;
        UpdateModeButtons();
    }
    /// <summary>
    /// Shows the treemap and, if a scan exists, draws it at once, seeding the path with the root
    /// when the path is empty.
    /// </summary>
    private void BtnModeTreemap_Click(object sender, RoutedEventArgs e)
    {
        _treemapMode = true;
        treeView.Visibility = Visibility.Collapsed;
        colHeaderBar.Visibility = Visibility.Collapsed;
        treemapHost.Visibility = Visibility.Visible;
        UpdateModeButtons();
        if (_rootNode != null)
        {
            if (_treemapPath.Count == 0) _treemapPath.Add(_rootNode);
            RenderTreemap();
        }
    }
    /// <summary>
    /// Restyles the two mode buttons: the active one is filled with white text, the other is
    /// transparent with the ThemeText2 brush, which is read fresh on each call so it follows the
    /// current theme.
    /// </summary>
    private void UpdateModeButtons()
    {
        var active = new SolidColorBrush(Color.FromRgb(0x0F, 0x76, 0x6E));
        var textBrush = (Brush)Application.Current.Resources["ThemeText2"];
        (Button Btn, bool IsActive)[] modes = {
            (btnModeTree, !_treemapMode),
            (btnModeTreemap, _treemapMode)
        };
        foreach (var (btn, isActive) in modes)
        {
            btn.Background = isActive ? active : Brushes.Transparent;
            btn.Foreground = isActive ? Brushes.White : textBrush;
        }
    }
    /// <summary>
    /// Every resize recomputes the whole layout, because cell positions depend on the host's actual
    /// size.
    /// </summary>
    private void TreemapHost_SizeChanged(object sender, SizeChangedEventArgs e) { if (_treemapMode && _rootNode != null) RenderTreemap(); }

    /// <summary>
    /// Rebuilds one clickable crumb per _treemapPath entry, with separators between them; the last
    /// crumb is the current level, drawn bolder and ignoring clicks.
    /// </summary>
    private void RenderBreadcrumb()
    {
        treemapBreadcrumb.Children.Clear();
        for (int i = 0; i < _treemapPath.Count; i++)
        {
            if (i > 0) treemapBreadcrumb.Children.Add(new TextBlock { Text = "  ›  ", VerticalAlignment = VerticalAlignment.Center, Foreground = (Brush)Application.Current.Resources["ThemeSubtitle"], FontSize = 11 });
            // i is copied into idx because a for-loop variable is shared across iterations, and
            // each handler must remember its own position.
            int idx = i; var node = _treemapPath[i];
            var tb = new TextBlock
            {
                Text = string.IsNullOrEmpty(node.Name) ? node.FullPath : node.Name,
                VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Cursor = System.Windows.Input.Cursors.Hand,
                Foreground = idx == _treemapPath.Count - 1 ? (Brush)Application.Current.Resources["ThemeText"] : (Brush)Application.Current.Resources["ThemeSubtitle"],
                FontWeight = idx == _treemapPath.Count - 1 ? FontWeights.SemiBold : FontWeights.Normal,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 160
            };
            tb.MouseLeftButtonUp += (_, args) =>
            {
                if (idx == _treemapPath.Count - 1) return; // leaf
                // Example: with the path [root, A, B], clicking A (idx 1) removes one entry from
                // index 2, leaving [root, A].
                _treemapPath.RemoveRange(idx + 1, _treemapPath.Count - idx - 1);
                RenderBreadcrumb(); RenderTreemap();
            };
            treemapBreadcrumb.Children.Add(tb);
        }
    }

    /// <summary>
    /// Draws the children of the last breadcrumb node as rectangles placed by Treemap.Layout to
    /// fill the host. Each cell carries its DiskNode in Tag for the context-menu handlers, a
    /// tooltip with name and size, and a click handler that drills into folders; labels are added
    /// only where they fit.
    /// </summary>
    private void RenderTreemap()
    {
        treemapCanvas.Children.Clear();
        if (_treemapPath.Count == 0) return;
        var cur = _treemapPath[^1];
        double hw = treemapHost.ActualWidth, hh = treemapHost.ActualHeight;
        // Before the first layout pass ActualWidth and ActualHeight are 0, so nothing is drawn;
        // TreemapHost_SizeChanged redraws once a size is known.
        if (hw <= 0 || hh <= 0) return;
        treemapCanvas.Width = hw; treemapCanvas.Height = hh;

        // Treemap.Layout receives the children, the host size and 300; each result supplies X, Y,
        // Width, Height and Node for one cell.
        var rects = Treemap.Layout(cur.Children.ToList(), hw, hh, 300);

        var cellStyle = (Style)FindResource("TreemapCellStyle");
        // One shadow effect is shared by every label drawn in this pass.
        var labelShadow = new DropShadowEffect
        {
            Color = Colors.Black, BlurRadius = 3, ShadowDepth = 0, Opacity = 0.85
        };

        foreach (var r in rects)
        {
            // Cells narrower or shorter than half a pixel are skipped.
            if (r.Width < 0.5 || r.Height < 0.5) continue;
            // Folders get one fixed color; files get the color of their category.
            var baseColor = r.Node.IsDirectory
                ? Color.FromRgb(0x4B, 0x5A, 0x70)
                : FileCategorizer.GetColor(r.Node.Category);

            var rect = new System.Windows.Shapes.Rectangle
            {
                Width = r.Width,
                Height = r.Height,
                Fill = BuildCellBrush(baseColor),
                Style = cellStyle,
                Tag = r.Node,
                Cursor = r.Node.IsDirectory && !string.IsNullOrEmpty(r.Node.FullPath)
                    ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow
            };
            // Nodes with an empty FullPath get neither a context menu nor a label, and their
            // cursor stays an arrow.
            if (!string.IsNullOrEmpty(r.Node.FullPath))
                rect.ContextMenu = (ContextMenu)FindResource("NodeCtx");
            ToolTipService.SetToolTip(rect, r.Node.Name + "\n" + FormatSize(r.Node.SizeBytes)
                + (r.Node.IsDirectory ? "" : " — " + T(FileCategorizer.TranslationKey(r.Node.Category))));
            Canvas.SetLeft(rect, r.X); Canvas.SetTop(rect, r.Y);
            // Only folders with at least one child drill in; file cells and empty folders ignore
            // the click. Handled stops the click from bubbling further.
            rect.MouseLeftButtonUp += (_, args) =>
            {
                if (!r.Node.IsDirectory)
                    return;
                if (r.Node.Children.Count == 0)
                    return;
                _treemapPath.Add(r.Node);
                RenderBreadcrumb();
                RenderTreemap();
                args.Handled = true;
            };
            treemapCanvas.Children.Add(rect);

            // A name label needs a cell wider than 40 and taller than 16. A second line with the
            // size appears when the cell is taller than 34, and its top margin of 18 places it
            // below the name.
            if (r.Width > 40 && r.Height > 16 && !string.IsNullOrEmpty(r.Node.FullPath))
            {
                var icon = r.Node.IsDirectory ? "📁 " : "";
                var label = new TextBlock
                {
                    Text = icon + r.Node.Name,
                    FontSize = 10.5,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.White,
                    Effect = labelShadow,
                    IsHitTestVisible = false,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Width = r.Width - 6,
                    Margin = new Thickness(4, 3, 3, 0)
                };
                Canvas.SetLeft(label, r.X); Canvas.SetTop(label, r.Y);
                treemapCanvas.Children.Add(label);

                if (r.Height > 34)
                {
                    var sub = new TextBlock
                    {
                        Text = FormatSize(r.Node.SizeBytes),
                        FontSize = 9.5,
                        Foreground = new SolidColorBrush(Color.FromArgb(225, 255, 255, 255)),
                        Effect = labelShadow,
                        IsHitTestVisible = false,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        Width = r.Width - 6,
                        Margin = new Thickness(4, 18, 3, 0)
                    };
                    Canvas.SetLeft(sub, r.X); Canvas.SetTop(sub, r.Y);
                    treemapCanvas.Children.Add(sub);
                }
            }
        }
    }

    /// <summary>
    /// Vertical gradient: the lightened base at the top, the base color at 55% of the height, and
    /// the darkened base at the bottom.
    /// </summary>
    private static LinearGradientBrush BuildCellBrush(Color baseColor)
    {
        return new LinearGradientBrush
        {
            StartPoint = new System.Windows.Point(0, 0),
            EndPoint = new System.Windows.Point(0, 1),
            GradientStops =
            {
                new GradientStop(FileCategorizer.Lighten(baseColor, 0.18), 0),
                new GradientStop(baseColor, 0.55),
                new GradientStop(FileCategorizer.Darken(baseColor, 0.12), 1)
            }
        };
    }

    // ===== Breakdown =====
    private void RenderBreakdown()
    {
        // The bar and legend are cleared first, so with no scan or only zero-byte files the panel
        // stays empty.
        breakdownBarStack.Children.Clear();
        breakdownBarStack.ColumnDefinitions.Clear();
        breakdownLegend.Children.Clear();

        // Sums file sizes per category, drops zero-byte categories and orders the rest largest
        // first, which also sets the legend order.
        var groups = _scannedFiles
            .GroupBy(f => f.Category)
            .Select(g => (Category: g.Key, Bytes: g.Sum(f => f.SizeBytes)))
            .Where(g => g.Bytes > 0)
            .OrderByDescending(g => g.Bytes)
            .ToList();
        var total = groups.Sum(g => g.Bytes);
        if (total <= 0) return;

        foreach (var g in groups)
        {
            // Proportional width via star-sizing columns.
            var col = new ColumnDefinition { Width = new GridLength(g.Bytes, GridUnitType.Star) };
            // Star widths are proportional: with 3 GB of images and 1 GB of video, the segments
            // take 75% and 25% of the bar.
            breakdownBarStack.ColumnDefinitions.Add(col);

            var seg = new Border { Background = FileCategorizer.GetBrush(g.Category) };
            // The segment goes into the column just added, which is the last one.
            Grid.SetColumn(seg, breakdownBarStack.ColumnDefinitions.Count - 1);
            breakdownBarStack.Children.Add(seg);

            // Legend row
            var row = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            // Legend row layout: swatch, then the stretching name, then the size at the right.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var swatch = new Border
            {
                Width = 8, Height = 8, CornerRadius = new CornerRadius(2),
                Background = FileCategorizer.GetBrush(g.Category),
                Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(swatch, 0);

            var nameTxt = new TextBlock
            {
                Text = T(FileCategorizer.TranslationKey(g.Category)),
                FontSize = 11, Foreground = (Brush)Application.Current.Resources["ThemeText2"]
            };
            Grid.SetColumn(nameTxt, 1);

            var valueTxt = new TextBlock
            {
                Text = FormatSize(g.Bytes), FontSize = 11, FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)Application.Current.Resources["ThemeText"]
            };
            Grid.SetColumn(valueTxt, 2);

            row.Children.Add(swatch); row.Children.Add(nameTxt); row.Children.Add(valueTxt);
            breakdownLegend.Children.Add(row);
        }
    }

    // ===== List mode =====
    private void BtnListMode_Click(object sender, RoutedEventArgs e)
    {
        // Both list buttons share this handler, and the sender decides the mode.
        _showOldest = sender == btnListOldest;
        UpdateListModeButtons();
        RefreshFileList();
    }

    private void UpdateListModeButtons()
    {
        var active = new SolidColorBrush(Color.FromRgb(0x0F, 0x76, 0x6E));
        (Button Btn, bool IsActive)[] list = {
            (btnListLargest, !_showOldest),
            (btnListOldest,  _showOldest)
        };
        foreach (var (btn, isActive) in list)
        {
            btn.Background = isActive ? active : Brushes.Transparent;
            btn.Foreground = isActive ? Brushes.White : (Brush)Application.Current.Resources["ThemeSubtitle"];
        }
    }

    /// <summary>
    /// Shows the first 50 entries of _scannedFiles. In Oldest mode, files with a default
    /// LastWriteTime are left out and the rest are sorted ascending by date; otherwise files are
    /// sorted by size, largest first.
    /// </summary>
    private void RefreshFileList()
    {
        listLargest.Items.Clear();
        // A width of 0 hides the date column in Largest mode.
        colDate.Width = _showOldest ? 70 : 0;
        var sorted = _showOldest
            ? _scannedFiles.Where(f => f.LastWriteTime != default).OrderBy(f => f.LastWriteTime)
            : _scannedFiles.OrderByDescending(f => f.SizeBytes);
        foreach (var f in sorted.Take(50))
            listLargest.Items.Add(f);
        // Re-trigger column width recalc — existing sizing only runs on SizeChanged,
        // so dataset changes (Largest↔Oldest, new scan) won't reflow.
        ListLargest_SizeChanged(listLargest, null!);
    }

    // ===== Duplicates =====
    private async void BtnDuplicates_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while hashing, so a second click cannot start a parallel
        // search.
        btnDuplicates.IsEnabled = false;
        lblStatus.Text = T("scanning_duplicates");

        // Only files that share a non-zero size with at least one other file can be duplicates, so
        // every other file is skipped before any hashing; sizes 10, 10 and 20 leave only the two
        // 10-byte files. This runs on the UI thread, so the background task never reads
        // _scannedFiles.
        var candidates = _scannedFiles
            .Where(f => f.SizeBytes > 0)
            .GroupBy(f => f.SizeBytes)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .ToList();

        // Hashes the full content of each candidate with SHA-256 on a worker thread and groups
        // files by hash; unreadable files return null and are skipped.
        var dupGroups = await Task.Run(() =>
        {
            var hashGroups = new Dictionary<string, List<FileEntry>>();
            foreach (var file in candidates)
            {
                var hash = TryHashFile(file.FullPath);
                if (hash is null) continue;
                if (!hashGroups.TryGetValue(hash, out var list))
                    hashGroups[hash] = list = new List<FileEntry>();
                list.Add(file);
            }
            // Groups are ordered by the bytes freed if one copy is kept: three copies of a 100 MB
            // file give 100 MB × 2 = 200 MB.
            return hashGroups
                .Where(kv => kv.Value.Count > 1)
                .OrderByDescending(kv => kv.Value[0].SizeBytes * (kv.Value.Count - 1))
                .Select(kv => kv.Value)
                .ToList();
        });

        btnDuplicates.IsEnabled = true;
        lblStatus.Text = T("ready");

        // The dialog receives the groups and the translation function T; each file it reports
        // through FileDeleted is removed from the scan data.
        var win = new DuplicatesWindow(dupGroups, T) { Owner = this };
        win.Background = (Brush)Application.Current.Resources["ThemeBg"];
        win.FileDeleted += path =>
        {
            RemoveScannedFile(path);
        };
        win.ShowDialog();
    }

    /// <summary>
    /// Returns the SHA-256 of the whole file as an uppercase hex string, or null when the file
    /// cannot be opened or read; the stream and hash object are disposed either way.
    /// </summary>
    private static string? TryHashFile(string path)
    {
        try
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(sha.ComputeHash(stream));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Removes one file from the flat list and the tree, then redraws the list, the breakdown and,
    /// in map mode, the treemap, so every view drops it.
    /// </summary>
    private void RemoveScannedFile(string fullPath)
    {
        _scannedFiles.RemoveAll(f => f.FullPath.Equals(fullPath, StringComparison.OrdinalIgnoreCase));
        RemoveNodeByPath(fullPath);
        RefreshFileList();
        RenderBreakdown();
        if (_treemapMode) RenderTreemap();
    }

    // ===== Export =====
    private void BtnExport_Click(object sender, RoutedEventArgs e)
    {
        // Export needs a completed scan.
        if (_rootNode is null) return;

        // Suggests a file name stamped with the current local date and time to the minute; only
        // .xlsx is offered.
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Excel Workbook (*.xlsx)|*.xlsx",
            FileName = $"disk-report-{DateTime.Now:yyyyMMdd-HHmm}.xlsx"
        };
        if (dlg.ShowDialog() != true) return;

        try
        {
            // The workbook is built in memory and written once by SaveAs; any failure shows a
            // message box, and the status is not set to done.
            using var wb = new XLWorkbook();
            BuildReportSheet(wb);
            BuildSummarySheet(wb);
            wb.SaveAs(dlg.FileName);
            lblStatus.Text = $"{T("done")} — {Path.GetFileName(dlg.FileName)}";
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Error: {ex.Message}", "Error",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Header fill shared by both sheets.
    /// </summary>
    private static readonly XLColor HeaderFill = XLColor.FromHtml("#0F766E");

    // Report sheet: one row per node (folders + files). Path, Type, Category, Size bytes, Size human.
    // Folder rows have an empty Category since a directory is a mix of categories.
    private void BuildReportSheet(XLWorkbook wb)
    {
        // Sheet names and headers come from T, so the workbook follows the UI language at export
        // time.
        var ws = wb.Worksheets.Add(T("export_sheet_report"));
        string[] headers = { T("export_col_path"), T("export_col_type"), T("export_col_category"), T("export_col_size_bytes"), T("export_col_size") };
        for (int i = 0; i < headers.Length; i++) ws.Cell(1, i + 1).Value = headers[i];
        var headerRange = ws.Range(1, 1, 1, headers.Length);
        headerRange.Style.Font.Bold = true;
        headerRange.Style.Font.FontColor = XLColor.White;
        headerRange.Style.Fill.BackgroundColor = HeaderFill;
        headerRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
        // Freezing row 1 keeps the headers visible while scrolling.
        ws.SheetView.FreezeRows(1);

        int row = 2;
        // row is passed by ref so the recursion writes each node on the next free row; _rootNode
        // is not null here because BtnExport_Click checked it.
        WriteReportNode(_rootNode!, ws, ref row);

        // Only the raw byte column gets a thousands-separator format; column 5 holds the
        // FormatSize text.
        ws.Column(4).Style.NumberFormat.Format = "#,##0";
        // RangeUsed returns null on an empty sheet; here it holds at least the header row.
        ws.RangeUsed()?.SetAutoFilter();
        // Column widths are fitted to their content within 6 and 60 characters.
        ws.Columns().AdjustToContents(6.0, 60.0);
        ws.Column(1).Width = Math.Min(ws.Column(1).Width, 80);
    }

    /// <summary>
    /// Writes the node, then its children in their stored order, depth first, so each folder's
    /// contents follow it directly: the root on row 2, its first child on row 3, that child's first
    /// entry on row 4, and so on. Only file rows get a category cell, colored with the category
    /// color.
    /// </summary>
    private void WriteReportNode(DiskNode node, IXLWorksheet ws, ref int row)
    {
        ws.Cell(row, 1).Value = node.FullPath;
        ws.Cell(row, 2).Value = node.IsDirectory ? T("export_type_folder") : T("export_type_file");
        ws.Cell(row, 4).Value = node.SizeBytes;
        ws.Cell(row, 5).Value = FormatSize(node.SizeBytes);
        if (!node.IsDirectory)
        {
            var catColor = FileCategorizer.GetColor(node.Category);
            var catCell = ws.Cell(row, 3);
            catCell.Value = T(FileCategorizer.TranslationKey(node.Category));
            // The Excel color is built from the WPF color's red, green and blue; alpha is not
            // used.
            catCell.Style.Fill.BackgroundColor = XLColor.FromArgb(catColor.R, catColor.G, catColor.B);
            catCell.Style.Font.FontColor = XLColor.White;
            catCell.Style.Font.Bold = true;
        }
        row++;
        foreach (var child in node.Children)
            WriteReportNode(child, ws, ref row);
    }

    // Summary sheet: one row per category with total bytes, percent of tree, and colored swatch.
    private void BuildSummarySheet(XLWorkbook wb)
    {
        // Builds one row per category from _scannedFiles, so deletions made since the scan are
        // reflected, followed by a bold total row.
        var ws = wb.Worksheets.Add(T("export_sheet_summary"));
        string[] headers = { T("export_col_category"), T("export_col_size_bytes"), T("export_col_size"), T("export_col_percent") };
        for (int i = 0; i < headers.Length; i++) ws.Cell(1, i + 1).Value = headers[i];
        var headerRange = ws.Range(1, 1, 1, headers.Length);
        headerRange.Style.Font.Bold = true;
        headerRange.Style.Font.FontColor = XLColor.White;
        headerRange.Style.Fill.BackgroundColor = HeaderFill;
        ws.SheetView.FreezeRows(1);

        // Same grouping as RenderBreakdown, so the sheet and the on-screen bar list the same
        // categories in the same order.
        var groups = _scannedFiles
            .GroupBy(f => f.Category)
            .Select(g => (Category: g.Key, Bytes: g.Sum(f => f.SizeBytes)))
            .Where(g => g.Bytes > 0)
            .OrderByDescending(g => g.Bytes)
            .ToList();
        long total = groups.Sum(g => g.Bytes);

        int row = 2;
        foreach (var g in groups)
        {
            var color = FileCategorizer.GetColor(g.Category);
            var catCell = ws.Cell(row, 1);
            catCell.Value = T(FileCategorizer.TranslationKey(g.Category));
            catCell.Style.Fill.BackgroundColor = XLColor.FromArgb(color.R, color.G, color.B);
            catCell.Style.Font.FontColor = XLColor.White;
            catCell.Style.Font.Bold = true;
            ws.Cell(row, 2).Value = g.Bytes;
            ws.Cell(row, 3).Value = FormatSize(g.Bytes);
            // The share is stored as a fraction and shown through the 0.0% format: 1.5 GB out of 6
            // GB is 0.25 and displays as 25.0%.
            ws.Cell(row, 4).Value = total > 0 ? (double)g.Bytes / total : 0;
            ws.Cell(row, 4).Style.NumberFormat.Format = "0.0%";
            row++;
        }

        // The total row comes right after the last category and has no percent cell.
        var totalRow = ws.Row(row);
        ws.Cell(row, 1).Value = T("export_total");
        ws.Cell(row, 2).Value = total;
        ws.Cell(row, 3).Value = FormatSize(total);
        totalRow.Style.Font.Bold = true;
        totalRow.Style.Border.TopBorder = XLBorderStyleValues.Medium;

        // Byte totals get thousands separators; widths are fitted without limits on this sheet.
        ws.Column(2).Style.NumberFormat.Format = "#,##0";
        ws.Columns().AdjustToContents();
    }

    // ===== List Autosize =====
    private void ListLargest_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The name column gets whatever width is left after the size column (90) and the date
        // column (70 in Oldest mode, 0 otherwise), never less than 60. A 400-pixel list with a
        // 17-pixel scrollbar leaves 379, so the name column gets 289 in Largest mode and 219 in
        // Oldest mode. The event argument is unused, which lets RefreshFileList pass null.
        if (listLargest.View is GridView gv && gv.Columns.Count >= 2)
        {
            var available = listLargest.ActualWidth - SystemParameters.VerticalScrollBarWidth - 4;
            var sizeWidth = 90.0;
            var dateWidth = _showOldest ? 70.0 : 0;
            gv.Columns[0].Width = Math.Max(60, available - sizeWidth - dateWidth);
            gv.Columns[1].Width = sizeWidth;
            if (gv.Columns.Count >= 3)
                gv.Columns[2].Width = dateWidth;
        }
    }

    // ===== Context Menu =====
    private void CtxMenu_Opened(object sender, RoutedEventArgs e)
    {
        // Headers are set each time a menu opens, picked by the item's Tag, so a language change
        // takes effect without rebuilding the menus; items with other tags keep their header.
        if (sender is not ContextMenu menu) return;
        foreach (var item in menu.Items.OfType<MenuItem>())
        {
            item.Header = item.Tag switch
            {
                "open" => T("cm_open"),
                "recycle" => T("cm_recycle"),
                "delete" => T("cm_delete"),
                _ => item.Header
            };
        }
    }

    /// <summary>
    /// Walks from the clicked item to its ContextMenu and the element it was opened on, and returns
    /// the DiskNode stored in that element's Tag; returns null when any link in that chain does not
    /// match.
    /// </summary>
    private DiskNode? NodeFromMenu(object sender)
        => sender is MenuItem { Parent: ContextMenu { PlacementTarget: FrameworkElement { Tag: DiskNode node } } } ? node : null;

    /// <summary>
    /// Same walk for the file list: the placement target must be a ListViewItem whose DataContext
    /// is a FileEntry.
    /// </summary>
    private FileEntry? FileFromMenu(object sender)
        => sender is MenuItem { Parent: ContextMenu { PlacementTarget: ListViewItem { DataContext: FileEntry fe } } } ? fe : null;

    private void CM_Node_Open(object sender, RoutedEventArgs e) { var n = NodeFromMenu(sender); if (n is not null) OpenInExplorer(n.FullPath, n.IsDirectory); }

    /// <summary>
    /// The views change only if the recycle-bin helper reports success.
    /// </summary>
    private void CM_Node_Recycle(object sender, RoutedEventArgs e)
    {
        var n = NodeFromMenu(sender); if (n is null) return;
        if (SendToRecycleBin(n.FullPath)) RemoveNodeFromUI(n);
    }
    /// <summary>
    /// Asks for confirmation and deletes; the views change only when the deletion happened.
    /// </summary>
    private void CM_Node_Delete(object sender, RoutedEventArgs e)
    {
        var n = NodeFromMenu(sender); if (n is null) return;
        if (ConfirmAndDelete(n.FullPath, n.IsDirectory)) RemoveNodeFromUI(n);
    }

    private void CM_File_Open(object sender, RoutedEventArgs e) { var f = FileFromMenu(sender); if (f is not null) OpenInExplorer(f.FullPath, false); }
    /// <summary>
    /// Once the file is in the recycle bin, it is removed from the list, the tree and the flat
    /// list, and the breakdown is redrawn; the treemap is redrawn only in map mode.
    /// </summary>
    private void CM_File_Recycle(object sender, RoutedEventArgs e)
    {
        var f = FileFromMenu(sender); if (f is null) return;
        if (SendToRecycleBin(f.FullPath)) { listLargest.Items.Remove(f); RemoveNodeByPath(f.FullPath); PruneScannedFiles(f.FullPath); RenderBreakdown(); if (_treemapMode) RenderTreemap(); }
    }
    private void CM_File_Delete(object sender, RoutedEventArgs e)
    {
        var f = FileFromMenu(sender); if (f is null) return;
        if (ConfirmAndDelete(f.FullPath, false)) { listLargest.Items.Remove(f); RemoveNodeByPath(f.FullPath); PruneScannedFiles(f.FullPath); RenderBreakdown(); if (_treemapMode) RenderTreemap(); }
    }

    /// <summary>
    /// Removes the path itself and every file beneath it, ignoring case. Appending the separator
    /// keeps C:\Data from also matching C:\Data2\x.txt.
    /// </summary>
    private void PruneScannedFiles(string fullPath) =>
        _scannedFiles.RemoveAll(f => f.FullPath.Equals(fullPath, StringComparison.OrdinalIgnoreCase)
                                   || f.FullPath.StartsWith(fullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Directories open in Explorer; for a file, the /select switch opens the containing folder
    /// with the file highlighted. Launch errors are ignored.
    /// </summary>
    private void OpenInExplorer(string path, bool isDir)
    {
        var arg = isDir ? $"\"{path}\"" : $"/select,\"{path}\"";
        try { Process.Start(new ProcessStartInfo("explorer.exe", arg) { UseShellExecute = true }); } catch { }
    }

    /// <summary>
    /// Detaches a node after it was deleted or recycled and brings every view in line: tree sizes
    /// up to the root, the file list, the flat list, the breakdown and, in map mode, the treemap.
    /// </summary>
    private void RemoveNodeFromUI(DiskNode node)
    {
        // Odber z rodiča (alebo z root TreeView items)
        if (node.Parent is not null)
        {
            // The node is removed from its parent's child list and its size is subtracted from the
            // parent and every ancestor up to the root.
            node.Parent.Children.Remove(node);
            // Example: removing a 5 MB file from folder A (20 MB) under the root (100 MB) leaves A
            // at 15 MB and the root at 95 MB.
            for (var a = node.Parent; a is not null; a = a.Parent)
            {
                a.SizeBytes -= node.SizeBytes;
                // Each level's bar maximums are updated to the reduced size.
                foreach (var s in a.Children) s.ParentBytes = a.SizeBytes;
            }
        }
        else
        {
            // A node without a parent is a top-level item of the tree view.
            treeView.Items.Remove(node);
        }
        // Rovnako aj zo zoznamu najväčších súborov, ak sa tam objaví
        foreach (var f in listLargest.Items.Cast<FileEntry>().Where(f =>
            f.FullPath.Equals(node.FullPath, StringComparison.OrdinalIgnoreCase) ||
            f.FullPath.StartsWith(node.FullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)).ToList())
            listLargest.Items.Remove(f);
        // The matching list entries are copied to a separate list before removal, so Items is not
        // changed while it is being enumerated. The flat list is then pruned with the same prefix
        // rule, and the breakdown is redrawn from it.
        PruneScannedFiles(node.FullPath);
        RenderBreakdown();
        if (_treemapMode) RenderTreemap();
        // The status bar shows the removed entry's name.
        lblStatus.Text = $"{T("deleted")} — {Path.GetFileName(node.FullPath)}";
    }

    /// <summary>
    /// Searches the descendants of each top-level item and stops at the first match; a path equal
    /// to a top-level item itself is not matched.
    /// </summary>
    private void RemoveNodeByPath(string fullPath)
    {
        foreach (var topNode in treeView.Items.Cast<DiskNode>())
            if (FindAndRemoveNode(topNode, fullPath)) return;
    }

    /// <summary>
    /// Depth-first search by path, ignoring case; it returns right after a removal, so the loop
    /// does not go on over the Children collection it just changed.
    /// </summary>
    private bool FindAndRemoveNode(DiskNode node, string fullPath)
    {
        foreach (var child in node.Children)
        {
            if (child.FullPath.Equals(fullPath, StringComparison.OrdinalIgnoreCase))
            {
                RemoveNodeFromUI(child);
                return true;
            }
            if (FindAndRemoveNode(child, fullPath)) return true;
        }
        return false;
    }

    /// <summary>
    /// Delegates to RecycleBinHelper.Send and passes on its success flag.
    /// </summary>
    private static bool SendToRecycleBin(string path) => RecycleBinHelper.Send(path);

    private bool ConfirmAndDelete(string path, bool isDirectory)
    {
        // Any answer other than Yes cancels; the path is shown in the message so the user sees
        // what will be deleted.
        if (System.Windows.MessageBox.Show(T("confirm_delete_msg") + "\n\n" + path, T("confirm_delete_title"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes) return false;
        try
        {
            // Directories are deleted recursively with all their contents. On an error the message
            // is shown and false is returned, so the caller leaves the views untouched.
            if (isDirectory) Directory.Delete(path, true); else File.Delete(path);
            return true;
        }
        catch (Exception ex) { System.Windows.MessageBox.Show($"Error: {ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error); return false; }
    }

    // ===== Helpers =====
    private static string FormatSize(long bytes)
    {
        // Binary units with decreasing precision: 3221225472 gives 3.00 GB, 1572864 gives 1.5 MB,
        // 2048 gives 2 KB, and 1023 stays 1023 B. The decimal separator follows the current
        // culture.
        if (bytes >= 1024 * 1024 * 1024L) return $"{bytes / (1024.0 * 1024 * 1024):F2} GB";
        if (bytes >= 1024 * 1024L) return $"{bytes / (1024.0 * 1024):F1} MB";
        if (bytes >= 1024L) return $"{bytes / 1024.0:F0} KB";
        return $"{bytes} B";
    }

    /// <summary>
    /// Reapplies every translated text, then redraws the parts built in code, so it serves both at
    /// startup and on each language switch; it also resets the status bar to the ready message.
    /// </summary>
    private void ApplyLanguage()
    {
        lblVersion.Text = $"v{AppVersion}";
        btnDonate.Content = T("donate");
        btnStop.Content = $"⏹ {T("stop")}";
        lblStatus.Text = T("ready");
        tbSubtitle.Text = T("subtitle");
        btnScan.Content = $"🔍 {T("scan_btn")}";
        btnBrowse.Content = $"📂 {T("browse")}";
        btnRecent.ToolTip = T("recent_tooltip");
        tbColName.Text = T("col_name");
        tbColSize.Text = T("col_size");
        tbColPct.Text = T("col_pct");
        tbDriveStats.Text = T("drive_stats");
        tbLblTotal.Text = T("lbl_total");
        tbLblUsed.Text = T("lbl_used");
        tbLblFree.Text = T("lbl_free");
        tbLargestFiles.Text = T("largest_files");
        colFile.Header = T("col_file");
        colSize.Header = T("col_file_size");
        colDate.Header = T("col_date");
        btnModeTree.Content = T("mode_tree");
        btnModeTreemap.Content = T("mode_treemap");
        tbBreakdown.Text = T("breakdown_title");
        btnDuplicates.Content = T("duplicates_btn");
        btnExport.Content = T("export_btn");
        btnListLargest.Content = T("list_largest");
        btnListOldest.Content = T("list_oldest");
        // RenderBreakdown and PopulateDrives run again because they build text in code: the
        // category names and the drive placeholder.
        RenderBreakdown();
        PopulateDrives();
        UpdateLangButtons();
        UpdateModeButtons();
        UpdateListModeButtons();
        // A banner found earlier is rewritten in the new language.
        if (_updateVersion != null)
        {
            lblBannerMsg.Text = string.Format(T("update_msg"), _updateVersion);
            lblBannerDownload.Text = T("update_download");
        }
    }

    /// <summary>
    /// Fills the button whose code matches _lang; the others are transparent, with the theme's
    /// subtitle brush and a translucent border.
    /// </summary>
    private void UpdateLangButtons()
    {
        var active = new SolidColorBrush(Color.FromRgb(0x0F, 0x76, 0x6E));
        var textBrush = (Brush)Application.Current.Resources["ThemeSubtitle"];
        var inactiveBorder = new SolidColorBrush(Color.FromArgb(80, 0x2D, 0xD4, 0xBF));
        var normalThickness = new System.Windows.Thickness(1);

        (Button Btn, string Code)[] langs = {
            (btnLangSK, "sk"),
            (btnLangEN, "en"),
            (btnLangCZ, "cz"),
            (btnLangDE, "de")
        };
        foreach (var (btn, code) in langs)
        {
            bool isActive = code == _lang;
            btn.Background = isActive ? active : Brushes.Transparent;
            btn.Foreground = isActive ? Brushes.White : textBrush;
            btn.BorderBrush = isActive ? active : inactiveBorder;
            btn.BorderThickness = normalThickness;
        }
    }

    /// <summary>
    /// The choice is saved before the UI is updated.
    /// </summary>
    private void SetLang(string lang)
    {
        _lang = lang;
        SaveLanguage();
        ApplyLanguage();
    }

    /// <summary>
    /// The Tag of each language button holds its language code.
    /// </summary>
    private void BtnLang_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is string code)
            SetLang(code);
    }

    /// <summary>
    /// A saved code is used only if it is one of LangCodes; otherwise the OS UI language decides.
    /// Czech has the ISO code cs but is stored as cz, and any language other than German, Czech or
    /// English maps to sk, so a French system starts in sk.
    /// </summary>
    private string LoadLanguage()
    {
        // Trim removes whitespace and line breaks around the stored code.
        try { if (File.Exists(LangPath)) { var s = File.ReadAllText(LangPath).Trim(); if (Array.IndexOf(LangCodes, s) >= 0) return s; } } catch { }
        var sys = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
        return sys switch { "de" => "de", "cs" => "cz", "en" => "en", _ => "sk" };
    }

    private void SaveLanguage()
    {
        try
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir));
            // The file holds only the language code.
            File.WriteAllText(LangPath, _lang, Encoding.UTF8);
        }
        catch { }
    }

    /// <summary>
    /// Opens the support page in the default browser.
    /// </summary>
    private void BtnDonate_Click(object sender, RoutedEventArgs e) => OpenUrl("https://ko-fi.com/exampleauthor");
    private void LblEvneviaLink_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) => OpenUrl("https://maker.example");

    /// <summary>
    /// Opens an address through the shell so the default browser handles it; launch failures are
    /// ignored.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
        catch { }
    }

    // ===== Theme =====
    private void BtnTheme_Click(object sender, RoutedEventArgs e)
    {
        // The theme flips, is applied at once, and is saved so the next start uses it.
        _isDark = !_isDark;
        ApplyTheme();
        SaveSettings();
    }

    private void ApplyTheme()
    {
        // The theme dictionary replaces every merged dictionary, so resources such as ThemeText,
        // ThemeSubtitle and ThemeIcon come from it afterwards.
        var dict = new ResourceDictionary { Source = new Uri($"Themes/{(_isDark ? "Dark" : "Light")}Theme.xaml", UriKind.Relative) };
        Application.Current.Resources.MergedDictionaries.Clear();
        Application.Current.Resources.MergedDictionaries.Add(dict);
        btnTheme.Content = (string)Application.Current.Resources["ThemeIcon"];
        // The language buttons hold brushes that were copied in code, so they are restyled after a
        // swap; at startup IsLoaded is false and ApplyLanguage restyles them instead.
        if (IsLoaded) UpdateLangButtons();
    }

    // ===== Settings =====
    private string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDataDir, "settings.dat");

    /// <summary>
    /// Reads key=value lines; only the dark key is used, and any value other than 1 means the light
    /// theme. Splitting with a limit of 2 keeps any further '=' inside the value.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            if (!File.Exists(SettingsPath)) return;
            var lines = File.ReadAllLines(SettingsPath);
            foreach (var line in lines)
            {
                var parts = line.Split('=', 2);
                if (parts.Length < 2) continue;
                if (parts[0] == "dark")
                    _isDark = parts[1] == "1";
            }
        }
        catch { }
    }

    /// <summary>
    /// Overwrites the file with a single line, either dark=0 or dark=1.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllLines(SettingsPath, new[] { $"dark={( _isDark ? "1" : "0" )}" });
        }
        catch { }
    }
}
