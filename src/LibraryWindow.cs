/*
 * A Windows Forms window for browsing a book catalog. It loads a catalog from an INPX index found
 * beside the executable, then searches it. Matches are sorted and paged 200 at a time into a grid.
 * Marked books are kept in a set that survives searches and can be exported to a folder. A `busy`
 * flag stops overlapping background work, and every async step ends through `UpdateButtons` and
 * `RefreshStatus`. Theme and language choices are read at startup and saved to small text files
 * beside the executable. Custom row, cell and label types give screen readers one spoken
 * description per book.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Main and only window: it owns the catalog, the full match list, the current page, the sort state
/// and the set of marked books, and all dialogs are built on demand as modal children of it.
/// </summary>
internal sealed class LibraryWindow : Form
{
    /// <summary>
    /// Folder of the executable; the index is looked for here and the `Books` export folder and the
    /// language file are created here.
    /// </summary>
    private readonly string directory = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Stays null until `LoadCatalog` succeeds, so `search` stays disabled and `Search` returns
    /// early until then.
    /// </summary>
    private Catalog catalog;
    private readonly TextBox query = new TextBox();
    private readonly StatusLabel status = new StatusLabel { AutoSize = true };
    private readonly DataGridView results = new DataGridView { Dock = DockStyle.Fill, AccessibleName = UiText.T("Результаты поиска") };
    private readonly Button search = new Button(), previous = new Button(), next = new Button(), details = new Button(), toggle = new Button(), export = new Button(), basket = new Button(), about = new Button();
    private const int PageSize = 200;
    /// <summary>
    /// Marked books; kept across searches, pages and sorting, and shrunk only by toggling, the
    /// basket dialog or a finished export.
    /// </summary>
    private readonly HashSet<Book> selected = new HashSet<Book>();
    /// <summary>
    /// Every match of the last search in display order; the grid only ever holds one page of it.
    /// </summary>
    private List<Book> matches = new List<Book>();
    /// <summary>
    /// `page` is zero-based; `sortColumn` -1 means matches keep the order `catalog.Find` returned.
    /// </summary>
    private int page, sortColumn = -1;
    /// <summary>
    /// `busy` is true while a load, search or sort runs in the background, and user actions return
    /// early or are disabled while it is set.
    /// </summary>
    private bool descending, busy;
    private readonly ComboBox interfaceLanguage = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 165 };
    private readonly Label themeLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left }, languageLabel = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
    private Label searchLabel;
    /// <summary>
    /// Set while `ApplyLanguage` rewrites combo items, so the `SelectedIndexChanged` handlers it
    /// triggers neither re-theme nor rewrite the preference files.
    /// </summary>
    private bool translating;
    private readonly ComboBox theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly string themeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library.theme");
    /// <summary>
    /// Native calls used for the title bar colors, the scroll bar theme, the search box hint and
    /// accessibility notifications; each needs a control whose handle already exists.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("dwmapi.dll", PreserveSig = true)] private static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);
    [System.Runtime.InteropServices.DllImport("uxtheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] private static extern int SetWindowTheme(IntPtr window, string application, string subId);
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)] private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr parameter, string text);
    [System.Runtime.InteropServices.DllImport("user32.dll")] private static extern void NotifyWinEvent(uint eventId, IntPtr window, int objectId, int childId);
    /// <summary>
    /// Windows Forms and the common dialogs need a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        // Falls back to 0 when the file is missing, unreadable or not a number, because `TryParse`
        // writes 0 on failure.
        int startupLanguage = 0;
        try
        {
            string languageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library.language");
            if (File.Exists(languageFile)) int.TryParse(File.ReadAllText(languageFile), out startupLanguage);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        // Clamped to the three entries of the language combo, so a saved "7" gives 2 and "-1"
        // gives 0.
        UiText.Language = Math.Max(0, Math.Min(2, startupLanguage));
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new LibraryWindow());
    }
    public LibraryWindow()
    {
        Text = "BookUnbox " + Application.ProductVersion;
        Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        // Layout sizes below are in 96-DPI units and are scaled to the monitor's DPI.
        AutoScaleDimensions = new System.Drawing.SizeF(96, 96); AutoScaleMode = AutoScaleMode.Dpi;
        Font = new System.Drawing.Font("Segoe UI", 13f);
        Size = new System.Drawing.Size(1120, 760); WindowState = FormWindowState.Maximized; MinimumSize = new System.Drawing.Size(580, 460);
        // Rows from top to bottom: search bar, status, results, paging buttons, command buttons,
        // then the theme/language bar.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(14), ColumnCount = 1, RowCount = 6 };
        // Only the results row (index 2) takes the spare height; all other rows size to their
        // contents.
        for (int i = 0; i < layout.RowCount; i++) layout.RowStyles.Add(i == 2 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
        Controls.Add(layout);
        var searchBar = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 2 }; searchBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); searchBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        // The returned label is kept so `ApplyLanguage` can retranslate it later.
        searchLabel = AddField(searchBar, 0, UiText.T("&Поиск"), query); query.AccessibleDescription = UiText.T("Автор, название или жанр");
        // Sends the description through `SendMessage`, which needs the native handle, so it is
        // done when the handle is created rather than here.
        query.HandleCreated += (_, __) => SendMessage(query.Handle, 0x1501, new IntPtr(1), query.AccessibleDescription);
        // The search bar gets a third column later in this line; the export button is added to it
        // now and given its text and handler further down.
        Configure(search, UiText.T("&Найти"), async (_, __) => await Search()); searchBar.Controls.Add(search, 1, 0); searchBar.ColumnCount = 3; searchBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); searchBar.Controls.Add(export, 2, 0);
        layout.Controls.Add(searchBar, 0, 0);
        var settingsBar = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        settingsBar.Controls.Add(themeLabel);
        theme.AccessibleName = UiText.T("Тема оформления"); theme.Width = 220; ConfigureComboAppearance(theme); ConfigureComboAppearance(interfaceLanguage); theme.Items.AddRange(new object[] { UiText.T("Тёмная"), UiText.T("Светлая"), UiText.T("Высокий контраст"), UiText.T("Системная") }); settingsBar.Controls.Add(theme);
        settingsBar.Controls.Add(languageLabel);
        // Index 0 follows the system language and 1 and 2 are fixed languages, which is why `Main`
        // clamps the saved value to 0..2 before this assignment.
        interfaceLanguage.Margin = new Padding(3, 3, 3, 6); interfaceLanguage.Items.AddRange(new object[] { UiText.T("Системный язык"), "Русский", "English" }); interfaceLanguage.SelectedIndex = UiText.Language; settingsBar.Controls.Add(interfaceLanguage);
        Configure(about, UiText.T("&О программе"), (_, __) => ShowAbout()); settingsBar.Controls.Add(about);
        var bottomBar = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 2, TabIndex = 5 }; bottomBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));bottomBar.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));bottomBar.Controls.Add(settingsBar, 0, 0);
        bottomBar.Controls.Add(new Label { Text = "© Alex Sample 2026 · GNU GPL v3", AutoSize=true, Anchor=AnchorStyles.Right }, 1, 0);
        settingsBar.Padding=new Padding(0,4,0,6); theme.Margin=new Padding(3,3,3,6);
        layout.Controls.Add(bottomBar, 0, 5);
        status.Margin = new Padding(3, 10, 3, 5);
        layout.Controls.Add(status, 0, 1);
        // Every added row becomes a `BookRow`, which `StyleMarkedRow` and the cell accessibility
        // objects cast to.
        results.RowTemplate = new BookRow();
        results.ReadOnly = true; results.AllowUserToAddRows = false; results.AllowUserToDeleteRows = false; results.AllowUserToResizeRows = false;
        // A single current cell is allowed, and any move of it repaints the grid so both the old
        // and the new current row redraw their highlight.
        results.MultiSelect = false; results.RowHeadersVisible = false; results.SelectionMode = DataGridViewSelectionMode.CellSelect; results.CurrentCellChanged += (_, __) => results.Invalidate();
        // Paint the whole current row in the selection colors.
        results.CellPainting += (sender, e) =>
        {
            // Only cells of the current row are custom painted; all others keep the grid's default
            // painting.
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || results.CurrentCell == null || e.RowIndex != results.CurrentCell.RowIndex) return;
            // Draws background and borders first, without text and focus, so they can be drawn
            // last on top of the fill.
            e.Paint(e.ClipBounds, e.PaintParts & ~(DataGridViewPaintParts.Focus | DataGridViewPaintParts.ContentForeground));
            using (var brush = new System.Drawing.SolidBrush(e.CellStyle.SelectionBackColor))
            {
                // Shrinks the fill by one pixel each way so the right and bottom grid lines stay
                // visible.
                var rectangle = e.CellBounds; rectangle.Width -= 1; rectangle.Height -= 1;
                e.Graphics.FillRectangle(brush, rectangle);
            }
            // After these two assignments both colors hold the selection foreground, so the text
            // reads the same whether the cell counts as selected or not.
            e.CellStyle.ForeColor = e.CellStyle.SelectionForeColor; e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.Focus);
            e.Handled = true;
        };
        // Clicks on other columns move the current cell back to the first column. It is deferred
        // with `BeginInvoke` so it runs after the grid has handled the click. The index is checked
        // again because the rows may have been rebuilt meanwhile.
        results.CellMouseDown += (sender, e) => { if (e.RowIndex >= 0 && e.ColumnIndex > 0 && e.Button == MouseButtons.Left) BeginInvoke(new Action(() => { if (e.RowIndex < results.Rows.Count) results.CurrentCell = results.Rows[e.RowIndex].Cells[0]; })); };
        results.EnableHeadersVisualStyles = false;
        results.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        results.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
        results.DefaultCellStyle.Padding = new Padding(5, 1, 5, 1);
        // Each column uses `BookCell`, so every cell reports the whole row's description to
        // accessibility tools.
        results.Columns.Add(new DataGridViewColumn(new BookCell()) { Name = "author", HeaderText = UiText.T("Автор") });
        results.Columns.Add(new DataGridViewColumn(new BookCell()) { Name = "title", HeaderText = UiText.T("Название") });
        results.Columns.Add(new DataGridViewColumn(new BookCell()) { Name = "date", HeaderText = UiText.T("Дата добавления") });
        results.Columns.Add(new DataGridViewColumn(new BookCell()) { Name = "language", HeaderText = UiText.T("Язык") });
        // Programmatic sort mode stops the grid from sorting only the visible page; `SortResults`
        // reorders the whole match list instead.
        foreach (DataGridViewColumn column in results.Columns) { column.SortMode = DataGridViewColumnSortMode.Programmatic; column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells; }
        // Keep author/title flexible; the remaining columns already fit their contents.
        results.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill; results.Columns[0].FillWeight = 28;
        // With weights 28 and 72 the author column gets about 28% and the title about 72% of the
        // width left after the auto-sized columns.
        results.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill; results.Columns[1].FillWeight = 72;
        results.Columns[0].DefaultCellStyle.WrapMode = DataGridViewTriState.True; results.Columns[1].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
        layout.Controls.Add(results, 0, 2);
        var paging = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        Configure(previous, UiText.T("&Назад"), (_, __) => { page--; ShowPage(); results.Focus(); }); previous.AccessibleName = UiText.T("Предыдущая страница");
        Configure(next, UiText.T("&Далее"), (_, __) => { page++; ShowPage(); results.Focus(); }); next.AccessibleName = UiText.T("Следующая страница");
        paging.Controls.AddRange(new Control[] { previous, next }); layout.Controls.Add(paging, 0, 3);
        var commands = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        Configure(details, UiText.T("&Карточка"), (_, __) => ShowBook()); details.AccessibleDescription = UiText.T("Enter в списке книг");
        Configure(toggle, UiText.T("&Отметить / снять"), (_, __) => ToggleBook()); toggle.AccessibleDescription = UiText.T("Пробел в списке книг");
        Configure(basket, UiText.T("Выбранные &книги"), (_, __) => ShowBasket());
        Configure(export, UiText.T("Экспорт"), (_, __) => Export()); export.AccessibleName = UiText.T("Экспорт контрол плюс эс");
        commands.Controls.AddRange(new Control[] { details, toggle, basket });
        layout.Controls.Add(commands, 0, 4);
        // Moves the bottom bar to the end of the layout's control collection, after every other
        // row.
        layout.Controls.SetChildIndex(bottomBar, layout.Controls.Count - 1);
        // Controls are created in the visual order above for screen readers, but
        // Tab must search before moving to the result list.
        searchBar.TabIndex=0; results.TabIndex=2; paging.TabIndex=3; commands.TabIndex=4;
        // Any read failure or non-number leaves 0, and the next line clamps the value to the four
        // theme entries.
        int savedTheme = 0; try { if (File.Exists(themeFile)) int.TryParse(File.ReadAllText(themeFile), out savedTheme); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        theme.SelectedIndex = Math.Max(0, Math.Min(theme.Items.Count - 1, savedTheme));
        // Saves the new index only after re-theming the window and the title bar; write failures
        // are ignored so a read-only folder does not break theme switching.
        theme.SelectedIndexChanged += (_, __) => { if (translating) return; ApplyTheme(this); ApplyTitleTheme(); try { File.WriteAllText(themeFile, theme.SelectedIndex.ToString()); } catch (IOException) { } catch (UnauthorizedAccessException) { } };
        ApplyTheme(this); ApplyTitleTheme();
        // Enter in the query box starts a search, while `ProcessCmdKey` catches Enter in the grid
        // before it reaches this button.
        AcceptButton = search;
        status.AccessibleRole = AccessibleRole.StatusBar;
        // F6 opens the status text in a scrollable dialog from anywhere in the window, because
        // `KeyPreview` lets the form see the key first.
        KeyPreview = true; KeyDown += (sender, e) => { if (e.KeyCode == Keys.F6) { e.SuppressKeyPress = true; ShowText(UiText.T("Состояние библиотеки"), status.Text); } };
        results.SelectionChanged += (_, __) => UpdateButtons();
        results.ColumnHeaderMouseClick += async (_, e) => { if (e.Button == MouseButtons.Left) await SortResults(e.ColumnIndex); };
        results.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) ShowBook(); };
        // The index check skips the moments when replacing item texts leaves no selection; the new
        // language is applied to all texts before it is saved.
        interfaceLanguage.SelectedIndexChanged += (_, __) => { if (translating || interfaceLanguage.SelectedIndex < 0) return; UiText.Language = interfaceLanguage.SelectedIndex; ApplyLanguage(); try { File.WriteAllText(Path.Combine(directory, "Library.language"), UiText.Language.ToString()); } catch (IOException) { } catch (UnauthorizedAccessException) { } };
        ApplyLanguage();
        // The catalog is loaded only after the window is shown, so the window and its loading
        // status appear before the slow work starts.
        Shown += async (_, __) => { await LoadCatalog(); };
        UpdateButtons();
    }
    /// <summary>
    /// Repeats the title bar theming once a handle exists, because the DWM call needs one.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyTitleTheme(); }
    private void ApplyTitleTheme() { ApplyTitleTheme(this); }
    private void ApplyTitleTheme(Form window)
    {
        if (!window.IsHandleCreated) return;
        // The value is 1 only for the dark (0) and high contrast (2) themes, and always 0 when
        // Windows high contrast is on.
        int dark = SystemInformation.HighContrast || (theme.SelectedIndex != 0 && theme.SelectedIndex != 2) ? 0 : 1;
        // Tries attribute 20 first, and when that call returns a non-zero code tries attribute 19
        // with the same value.
        if (DwmSetWindowAttribute(window.Handle, 20, ref dark, 4) != 0) DwmSetWindowAttribute(window.Handle, 19, ref dark, 4);
    }
    private void ApplyTheme(Control control)
    {
        // The "system" theme (3) and Windows high contrast both switch to `SystemColors`; the
        // app's own high contrast palette (2) is black with yellow text.
        bool accessibility = SystemInformation.HighContrast || theme.SelectedIndex == 3;
        bool light = theme.SelectedIndex == 1;
        bool highContrast = theme.SelectedIndex == 2;
        var windowColor = light ? Color.FromArgb(240, 244, 249) : highContrast ? Color.Black : Color.FromArgb(24, 28, 36);
        var controlColor = light ? Color.White : highContrast ? Color.Black : Color.FromArgb(38, 44, 56);
        var textColor = light ? Color.FromArgb(18, 27, 43) : highContrast ? Color.Yellow : Color.FromArgb(247, 249, 255);
        // Input controls get the lighter control color; other controls get the window color,
        // except buttons, which share the input color.
        bool input = control is TextBoxBase || control is ListBox || control is ComboBox;
        control.BackColor = accessibility ? (input ? SystemColors.Window : SystemColors.Control) : input || control is Button ? controlColor : windowColor;
        control.ForeColor = accessibility ? (input ? SystemColors.WindowText : SystemColors.ControlText) : textColor;
        // `ScrollableControl` also matches forms and panels, so containers get themed scroll bars
        // as well.
        if (control is DataGridView || control is TextBoxBase || control is ListBox || control is ComboBox || control is ScrollBar || control is ScrollableControl) SetScrollTheme(control);
        if (control == results)
        {
            results.BackgroundColor = accessibility ? SystemColors.Window : controlColor;
            results.GridColor = accessibility ? SystemColors.ControlDark : light ? Color.FromArgb(190, 203, 220) : highContrast ? textColor : Color.FromArgb(78, 93, 116);
            results.DefaultCellStyle.BackColor = results.BackgroundColor; results.DefaultCellStyle.ForeColor = control.ForeColor; results.DefaultCellStyle.SelectionBackColor = accessibility ? SystemColors.Highlight : highContrast ? Color.Yellow : Color.FromArgb(27, 83, 154); results.DefaultCellStyle.SelectionForeColor = accessibility ? SystemColors.HighlightText : highContrast ? Color.Black : Color.White;
            results.ColumnHeadersDefaultCellStyle.BackColor = accessibility ? SystemColors.Control : windowColor;
            results.ColumnHeadersDefaultCellStyle.ForeColor = control.ForeColor;
        }
        if (control is Button button)
        {
            button.FlatStyle = accessibility ? FlatStyle.System : FlatStyle.Flat;
            button.UseVisualStyleBackColor = accessibility;
            button.FlatAppearance.BorderColor = accessibility ? SystemColors.ControlDark : highContrast ? textColor : light ? Color.FromArgb(109, 128, 151) : Color.FromArgb(116, 137, 167);
            // Search and export keep a blue accent in the dark and light themes, which replaces
            // the colors set above for them.
            if (!accessibility && !highContrast && (button == search || button == export))
            { button.BackColor = Color.FromArgb(27, 83, 154); button.ForeColor = Color.White; }
            button.FlatAppearance.MouseOverBackColor = light ? Color.FromArgb(214, 226, 242) : Color.FromArgb(67, 75, 93);
        }
        // Recurses through all children, so calling this on a form or dialog themes everything
        // inside it.
        foreach (Control child in control.Controls) ApplyTheme(child);
        // Marked rows carry their own colors, so they are restyled after the grid colors they are
        // drawn against change.
        if (control == results) foreach (DataGridViewRow row in results.Rows) StyleMarkedRow(row);
    }
    private void SetScrollTheme(Control control)
    { control.HandleCreated -= ScrollHandleCreated; control.HandleCreated += ScrollHandleCreated; if (control.IsHandleCreated) ScrollHandleCreated(control, EventArgs.Empty); }
    private void ScrollHandleCreated(object sender, EventArgs e)
    {
        var control = (Control)sender;
        // Uses the same dark rule as the title bar: themes 0 and 2, unless Windows high contrast
        // is on.
        bool dark = !SystemInformation.HighContrast && (theme.SelectedIndex == 0 || theme.SelectedIndex == 2);
        SetWindowTheme(control.Handle, dark ? "DarkMode_Explorer" : null, null);
    }
    private void StyleMarkedRow(DataGridViewRow row)
    {
        // Recomputes the mark from `selected` on every call, so the row always follows the set;
        // the cast relies on `RowTemplate` being a `BookRow`.
        var bookRow = (BookRow)row; bookRow.Marked = selected.Contains((Book)row.Tag);
        bool accessibility = SystemInformation.HighContrast || theme.SelectedIndex == 3;
        var marked = accessibility ? SystemColors.Highlight : theme.SelectedIndex == 1 ? Color.FromArgb(214, 240, 226) : theme.SelectedIndex == 2 ? Color.FromArgb(0, 66, 52) : Color.FromArgb(19, 73, 64);
        // `Color.Empty` lets an unmarked row fall back to the grid's `DefaultCellStyle` colors set
        // in `ApplyTheme`.
        row.DefaultCellStyle.BackColor = bookRow.Marked ? marked : Color.Empty;
        row.DefaultCellStyle.ForeColor = bookRow.Marked && accessibility ? SystemColors.HighlightText : Color.Empty;
        row.DefaultCellStyle.SelectionBackColor = bookRow.Marked && !accessibility ? Color.FromArgb(0, 96, 76) : Color.Empty;
        row.DefaultCellStyle.SelectionForeColor = bookRow.Marked && !accessibility ? Color.White : Color.Empty;
    }
    private void StyleDialog(Form dialog)
    {
        dialog.Font = Font; dialog.AutoScaleMode = AutoScaleMode.Dpi; dialog.AutoScaleDimensions = new System.Drawing.SizeF(96, 96);
        // Dialogs share the main window's font, DPI scaling and theme; the title bar is themed
        // when the dialog's handle is created, since it has none yet.
        ApplyTheme(dialog); dialog.HandleCreated += (_, __) => ApplyTitleTheme(dialog);
    }
    protected override bool ProcessCmdKey(ref Message message, Keys keys)
    {
        // Ctrl+S exports from anywhere in the window.
        if (keys == (Keys.S | Keys.Control)) { Export(); return true; }
        // Left and Right are swallowed in the grid so the current cell stays in the first column.
        if (results.ContainsFocus && ((keys & Keys.KeyCode) == Keys.Left || (keys & Keys.KeyCode) == Keys.Right)) return true;
        // Enter in the grid opens the card instead of reaching `AcceptButton`, which would start a
        // new search.
        if (results.ContainsFocus && keys == Keys.Enter) { ShowBook(); return true; }
        if (results.ContainsFocus && keys == Keys.Space) { ToggleBook(); return true; }
        return base.ProcessCmdKey(ref message, keys);
    }
    private static Label AddField(TableLayoutPanel layout, int row, string caption, TextBox field)
    {
        var panel = new TableLayoutPanel { AutoSize = true, Dock = DockStyle.Fill, ColumnCount = 2 }; panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        // The accessible name drops the mnemonic ampersand, so "&Поиск" is announced as "Поиск".
        var label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }; panel.Controls.Add(label, 0, 0); field.AccessibleName = caption.Replace("&", ""); field.Dock = DockStyle.Fill; panel.Margin = new Padding(3, 5, 3, 5); panel.Controls.Add(field, 1, 0);
        layout.Controls.Add(panel, 0, row); return label;
    }
    private static void Configure(Button button, string text, EventHandler handler)
    {
        button.Text = text; button.AutoSize = true; button.Padding = new Padding(8, 4, 8, 4); button.Click += handler;
    }
    // Draw the drop-down items in the combo box's own colors.
    private static void ConfigureComboAppearance(ComboBox combo)
    {
        combo.FlatStyle = FlatStyle.Flat; combo.DrawMode = DrawMode.OwnerDrawFixed;
        combo.DrawItem += (sender, e) =>
        {
            if (e.Index < 0) return;
            bool selectedItem = (e.State & DrawItemState.Selected) != 0;
            using (var background = new System.Drawing.SolidBrush(selectedItem ? SystemColors.Highlight : combo.BackColor)) e.Graphics.FillRectangle(background, e.Bounds);
            TextRenderer.DrawText(e.Graphics, combo.Items[e.Index].ToString(), combo.Font, e.Bounds,
                selectedItem ? SystemColors.HighlightText : combo.ForeColor, TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
        };
        // Item height follows the font, e.g. a font 20 pixels high gives 26-pixel items. It is set
        // once now and again on every font change.
        combo.FontChanged += (sender, e) => combo.ItemHeight = combo.Font.Height + 6; combo.ItemHeight = combo.Font.Height + 6;
    }
    private void ApplyLanguage()
    {
        translating = true;
        try
        {
            // The hint is re-sent only when the handle exists; otherwise the `HandleCreated`
            // handler from the constructor sends the new text later.
            searchLabel.Text = UiText.T("&Поиск"); query.AccessibleName = searchLabel.Text.Replace("&", ""); query.AccessibleDescription = UiText.T("Автор, название или жанр"); if (query.IsHandleCreated) SendMessage(query.Handle, 0x1501, new IntPtr(1), query.AccessibleDescription);
            search.Text = UiText.T("&Найти"); themeLabel.Text = UiText.T("&Тема"); theme.AccessibleName = UiText.T("Тема оформления");
            // The selection is set again because replacing item 0's text can clear it.
            languageLabel.Text = UiText.T("&Язык"); interfaceLanguage.AccessibleName = UiText.T("Язык интерфейса"); interfaceLanguage.Items[0] = UiText.T("Системный язык"); interfaceLanguage.SelectedIndex = UiText.Language;
            // The index is saved before the items are replaced and restored afterwards, for the
            // same reason.
            string[] values = { "Тёмная", "Светлая", "Высокий контраст", "Системная" }; int selectedTheme = theme.SelectedIndex;
            for (int i = 0; i < values.Length; i++) theme.Items[i] = UiText.T(values[i]);
            theme.SelectedIndex = selectedTheme;
            string[] columns = { "Автор", "Название", "Дата добавления", "Язык" };
            for (int i = 0; i < columns.Length; i++) results.Columns[i].HeaderText = UiText.T(columns[i]);
            previous.Text = UiText.T("&Назад"); previous.AccessibleName = UiText.T("Предыдущая страница"); next.Text = UiText.T("&Далее"); next.AccessibleName = UiText.T("Следующая страница");
            details.Text = UiText.T("&Карточка"); details.AccessibleDescription = UiText.T("Enter в списке книг"); toggle.Text = UiText.T("&Отметить / снять"); toggle.AccessibleDescription = UiText.T("Пробел в списке книг"); basket.Text = UiText.T("Выбранные &книги");
            about.Text = UiText.T("&О программе"); export.Text = UiText.T("Экспорт"); export.AccessibleName = UiText.T("Экспорт контрол плюс эс");
            // Titles are rebuilt because `BookTitle` appends a translated suffix for books without
            // an archive.
            foreach (DataGridViewRow row in results.Rows) row.Cells[1].Value = BookTitle((Book)row.Tag);
            results.AccessibleName = UiText.T("Результаты поиска");
            // Skipped while busy so a running load, search or sort keeps its progress message.
            if (catalog != null && !busy) RefreshStatus();
        }
        finally { translating = false; }
    }
    /// <summary>
    /// The status text also becomes its accessible name, and a notification is raised so assistive
    /// tools can pick up the change.
    /// </summary>
    private void SetStatus(string text) { status.Text = text; status.AccessibleName=text; AccessibleStatusChanged(); }
    /// <summary>
    /// Raises event 0x800C on the status handle through `NotifyWinEvent`, only once the handle
    /// exists.
    /// </summary>
    private void AccessibleStatusChanged() { if (status.IsHandleCreated) NotifyWinEvent(0x800C, status.Handle, -4, 0); }
    private void UpdateButtons()
    {
        interfaceLanguage.Enabled = !busy;
        search.Enabled = !busy && catalog != null; results.Enabled = !busy;
        // With 450 matches, page 1 enables `next` (400 < 450) and page 2 disables it (600 ≥ 450).
        previous.Enabled = !busy && page > 0; next.Enabled = !busy && (page + 1) * PageSize < matches.Count;
        details.Enabled = toggle.Enabled = !busy && results.CurrentRow != null; basket.Enabled = !busy && selected.Count > 0; export.Enabled = !busy && (selected.Count > 0 || results.CurrentRow != null);
    }
    private async System.Threading.Tasks.Task LoadCatalog()
    {
        // Focus goes to the status label, which `StatusLabel` makes focusable, so the loading
        // message is what has focus.
        busy = true; UpdateButtons(); SetStatus(UiText.T("Загружаем каталог библиотеки. Пожалуйста, подождите немного.")); status.Focus();
        try
        {
            // A missing index raises an exception, so it is reported by the same catch as a failed
            // load.
            string[] indexes = Directory.GetFiles(directory, "*.inpx"); if (indexes.Length == 0) throw new FileNotFoundException(UiText.T("Положите программу рядом с индексом INPX и запустите снова."));
            // With several indexes the user picks one; cancelling that dialog closes the main
            // window.
            string path = indexes[0]; if (indexes.Length > 1) using (var dialog = new OpenFileDialog { Title = UiText.T("Выберите индекс библиотеки"), Filter = UiText.T("Индекс INPX") + "|*.inpx", InitialDirectory = directory, FileName = Path.GetFileName(path) }) { if (dialog.ShowDialog(this) != DialogResult.OK) { Close(); return; } path = dialog.FileName; }
            // The catalog is built and loaded on a worker thread and assigned only when loading
            // finishes. It gets the folder of the chosen index.
            catalog = await System.Threading.Tasks.Task.Run(() => { var result = new Catalog(Path.GetDirectoryName(path)); result.Load(path); return result; });
        }
        catch (Exception e) { SetStatus(UiText.T("Ошибка чтения индекса.")); ShowText(UiText.T("Ошибка чтения каталога"), e.Message); }
        finally { busy = false; UpdateButtons(); }
        // The first search runs with the initial query text and without moving focus or showing a
        // "not found" dialog.
        if (catalog != null) { await Search(false); query.Focus(); }
    }
    private async System.Threading.Tasks.Task Search(bool focusResults = true)
    {
        // A search started while another task runs, or before the catalog exists, is ignored
        // rather than queued.
        if (busy || catalog == null) return;
        string text = query.Text; busy = true; UpdateButtons(); SetStatus(UiText.T("Поиск…"));
        // The current sort is applied to the new matches, so a chosen column order carries over to
        // later searches.
        try { matches = await System.Threading.Tasks.Task.Run(() => OrderBooks(catalog.Find(text))); page = 0; } finally { busy = false; }
        // `ShowPage` runs after `busy` is cleared and calls `UpdateButtons`, which re-enables the
        // controls.
        ShowPage(); if (focusResults)
        {
            if (matches.Count > 0) results.Focus(); else ShowText(UiText.T("Результаты поиска"), UiText.T("Книги не найдены."));
        }
    }
    /// <summary>
    /// A book whose archive `catalog.Available` reports missing gets a translated suffix after its
    /// title.
    /// </summary>
    private string BookTitle(Book book) { return book.Title + (catalog.Available(book) ? "" : UiText.T(". Архив отсутствует")); }
    private async System.Threading.Tasks.Task SortResults(int column)
    {
        if (busy || column < 0) return;
        // Clicking the same column again flips the direction; a new column always starts
        // ascending. Clicking column 1 three times gives ascending, descending, then ascending
        // again.
        descending = sortColumn == column && !descending; sortColumn = column;
        foreach (DataGridViewColumn head in results.Columns) head.HeaderCell.SortGlyphDirection = head.Index == column ? (descending ? SortOrder.Descending : SortOrder.Ascending) : SortOrder.None;
        busy = true; UpdateButtons(); SetStatus(UiText.T("Сортировка…"));
        // `OrderBooks` reads `sortColumn` and `descending` on the worker thread; both are set
        // above, before the task starts.
        try { matches = await System.Threading.Tasks.Task.Run(() => OrderBooks(matches)); page = 0; }
        finally { busy = false; UpdateButtons(); }
        // After sorting the view returns to page 1 with the first row current.
        ShowPage(); if (results.Rows.Count > 0) { results.CurrentCell = results.Rows[0].Cells[0]; results.Focus(); }
    }
    private List<Book> OrderBooks(List<Book> books)
    {
        // With no sort chosen, the list is returned as it is, so `Search` keeps the catalog's
        // order.
        if (sortColumn < 0) return books;
        Func<Book, string> key = sortColumn == 0 ? b => b.Author : sortColumn == 1 ? b => b.Title : sortColumn == 2 ? (Func<Book, string>)(b => b.Date) : b => b.Language;
        // The date column is compared ordinally; the other columns use the current culture and
        // ignore case.
        var comparer = sortColumn == 2 ? StringComparer.Ordinal : StringComparer.CurrentCultureIgnoreCase;
        // `OrderBy` is stable, so books with equal keys keep the order they had before this sort.
        return (descending ? books.OrderByDescending(key, comparer) : books.OrderBy(key, comparer)).ToList();
    }
    private void ShowPage()
    {
        // The grid is rebuilt from scratch; page 2 shows matches 400 to 599.
        results.Rows.Clear();
        foreach (Book book in matches.Skip(page * PageSize).Take(PageSize))
        {
            int i = results.Rows.Add(book.ShortAuthor, BookTitle(book), book.Date, book.Language);
            // The `Book` is stored in the row's `Tag`, which `Current`, `StyleMarkedRow` and the
            // accessibility objects read back.
            results.Rows[i].Tag = book; StyleMarkedRow(results.Rows[i]);
        }
        if (results.Rows.Count > 0) results.CurrentCell = results.Rows[0].Cells[0];
        RefreshStatus(); UpdateButtons();
    }
    private void RefreshStatus()
    {
        string text = UiText.T("Найдено: ") + matches.Count + UiText.T(". Выбрано: ") + selected.Count + ".";
        // The page count is (count − 1) / 200 + 1, so 450 matches give 3 pages and exactly 200
        // give 1.
        if (matches.Count > 0) text += UiText.T(" Страница ") + (page + 1) + UiText.T(" из ") + ((matches.Count - 1) / PageSize + 1) + ".";
        SetStatus(text);
        results.AccessibleName = UiText.T("Результаты поиска. ") + text;
    }
    /// <summary>
    /// Null when the grid is empty; every caller checks for that.
    /// </summary>
    private Book Current() { return results.CurrentRow == null ? null : (Book)results.CurrentRow.Tag; }
    private void ToggleBook()
    {
        Book book = Current(); if (busy || book == null) return;
        // `Remove` returns false when the book was not marked, so one call either unmarks it or
        // falls through to marking it.
        if (!selected.Remove(book)) selected.Add(book);
        StyleMarkedRow(results.CurrentRow);
        // The row's spoken name includes its mark, so the grid raises the same event used for
        // status changes.
        NotifyWinEvent(0x800C, results.Handle, -4, 0);
        RefreshStatus(); UpdateButtons(); results.Focus();
    }
    private void ShowAbout()
    {
        // Every control is disposed when the dialog closes, because each is created in the `using`
        // chain.
        using (var dialog = new Form { Text = UiText.T("О программе"), Size = new System.Drawing.Size(560, 290), MinimumSize = new System.Drawing.Size(400, 250), StartPosition = FormStartPosition.CenterParent })
        using (var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true })
        using (var version = new Label { Text = "BookUnbox " + Application.ProductVersion, AutoSize = true, Margin = new Padding(3, 3, 3, 12) })
        using (var repository = new Button())
        using (var copyright = new Label { Text = "© 2026 Alex Sample", AutoSize = true, Margin = new Padding(3, 8, 3, 12) })
        using (var close = new Button())
        {
            Configure(repository, "AlexSample · GitHub", (_, __) =>
            {
                // Opens the address through the shell; if that fails, the error message is shown
                // instead.
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "https://code.example/AlexSample?tab=repositories", UseShellExecute = true }); }
                catch (Exception error) { ShowText(UiText.T("Не удалось открыть ссылку"), error.Message); }
            });
            repository.AccessibleDescription = UiText.T("Открывает список репозиториев в браузере");
            Configure(close, UiText.T("&Закрыть"), (_, __) => dialog.Close()); close.DialogResult = DialogResult.Cancel;
            panel.Controls.Add(version); panel.Controls.Add(repository); panel.Controls.Add(copyright); panel.Controls.Add(close);
            dialog.Controls.Add(panel); dialog.CancelButton = close; dialog.ActiveControl = repository;
            StyleDialog(dialog); dialog.ShowDialog(this);
        }
    }
    private void ShowBook()
    {
        // Guarded like `ToggleBook`, so Enter or a double click on an empty grid or during a
        // search does nothing.
        Book book = Current(); if (busy || book == null) return;
        using (var titleFont = new System.Drawing.Font(Font.FontFamily, 17, System.Drawing.FontStyle.Bold))
        using (var dialog = new Form { Text = UiText.T("Карточка книги"), Size = new System.Drawing.Size(740, 490), MinimumSize = new System.Drawing.Size(420, 300), StartPosition = FormStartPosition.CenterParent })
        using (var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(18), ColumnCount = 1, RowCount = 3 })
        using (var title = new Label { AutoSize = true, Text = book.Title })
        using (var body = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, TabStop = true, AccessibleName = UiText.T("Сведения о книге"), Padding = new Padding(4) })
        using (var close = new Button { DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right })
        {
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            title.Font = titleFont; body.Controls.Add(title);
            // Each CRLF-separated line of the details becomes its own label under the bold title.
            foreach (string part in book.Details(catalog.Available(book)).Split(new[] { "\r\n" }, StringSplitOptions.None))
                body.Controls.Add(new Label { AutoSize = true, Text = part, Margin = new Padding(3, 5, 3, 5) });
            // Caps label widths to the panel minus a scroll bar and 18 pixels, at least 80, so
            // auto-sized labels wrap instead of scrolling sideways.
            body.SizeChanged += (_, __) => { foreach (Control item in body.Controls) item.MaximumSize = new System.Drawing.Size(Math.Max(80, body.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 18), 0); };
            // The panel itself is a tab stop whose description holds the whole card, so focusing
            // it gives the full text in one piece.
            body.AccessibleDescription = book.Title + ". " + book.Details(catalog.Available(book)).Replace("\r\n", ". ");
            Configure(close, UiText.T("&Закрыть"), (_, __) => dialog.Close());
            layout.Controls.Add(body, 0, 1); layout.Controls.Add(close, 0, 2); dialog.Controls.Add(layout); dialog.CancelButton = close; dialog.AcceptButton = close;
            dialog.ActiveControl = body; StyleDialog(dialog); dialog.ShowDialog(this);
        }
    }
    private void ShowBasket()
    {
        using (var dialog = new Form { Text = UiText.T("Выбранные книги"), Size = new System.Drawing.Size(730, 440), StartPosition = FormStartPosition.CenterParent })
        using (var list = new ListBox { Dock = DockStyle.Fill, AccessibleName = UiText.T("Выбранные книги") })
        using (var commands = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true })
        using (var remove = new Button()) using (var close = new Button())
        {
            // `books` is a snapshot kept index-aligned with the list items; the remove handler
            // deletes from both, and from `selected`, at the same index.
            List<Book> books = selected.ToList();
            foreach (Book book in books) list.Items.Add(book.Label);
            // After a removal, the selection moves to the same position or to the new last item.
            Configure(remove, UiText.T("&Убрать из выбранных"), (_, __) => { int index = list.SelectedIndex; if (index < 0) return; selected.Remove(books[index]); books.RemoveAt(index); list.Items.RemoveAt(index); if (list.Items.Count > 0) list.SelectedIndex = Math.Min(index, list.Items.Count - 1); list.Focus(); });
            Configure(close, UiText.T("&Закрыть"), (_, __) => dialog.Close()); close.DialogResult = DialogResult.Cancel;
            // Index 0 exists because the basket button is enabled only when `selected` is not
            // empty.
            dialog.CancelButton = close; commands.Controls.AddRange(new Control[] { remove, close }); dialog.Controls.Add(list); dialog.Controls.Add(commands); list.SelectedIndex = 0;
            dialog.ActiveControl = list; StyleDialog(dialog); dialog.ShowDialog(this);
        }
        // The page is rebuilt afterwards so rows unmarked in the dialog lose their styling; the
        // same row index is kept when it still exists.
        int current = results.CurrentRow == null ? -1 : results.CurrentRow.Index; ShowPage();
        if (current >= 0 && current < results.Rows.Count) results.CurrentCell = results.Rows[current].Cells[0];
    }
    private void ShowText(string title, string text)
    {
        using (var dialog = new Form { Text = title, Size = new System.Drawing.Size(700, 430), StartPosition = FormStartPosition.CenterParent })
        using (var scroll = new Panel { Dock = DockStyle.Fill, AutoScroll = true, TabStop = true, AccessibleName = title, AccessibleDescription = text, Padding = new Padding(14) })
        using (var content = new Label { AutoSize = true, Text = text, UseMnemonic = false, Location = new System.Drawing.Point(14, 14) })
        using (var close = new Button { Text = UiText.T("&Закрыть"), Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel })
        {
            close.AutoSize = true; close.Padding = new Padding(8, 4, 8, 4);
            // Keeps the label 28 pixels plus a scroll bar narrower than the panel, at least 80, so
            // long text wraps.
            scroll.Controls.Add(content); Action fitText = () => content.MaximumSize = new System.Drawing.Size(Math.Max(80, scroll.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 28), 0);
            scroll.SizeChanged += (_, __) => fitText();
            dialog.Controls.Add(scroll); dialog.Controls.Add(close); dialog.CancelButton = close; dialog.AcceptButton = close; dialog.ActiveControl = scroll;
            StyleDialog(dialog);
            // Sized once before showing, since `SizeChanged` may not fire until the user resizes
            // the dialog.
            fitText(); dialog.ShowDialog(this);
        }
    }
    private void Export()
    {
        if (busy) return;
        // With nothing marked, only the current row is exported; an empty grid gives a null entry
        // and the method returns.
        var books = selected.Count > 0 ? selected.ToArray() : new[] { Current() };
        if (books[0] == null) return;
        // The export always goes to a `Books` folder beside the executable.
        string destination = Path.Combine(directory, "Books");
        using (var cancel = new CancellationTokenSource())
        using (var dialog = new Form { Text = UiText.T("Экспорт книг"), Size = new System.Drawing.Size(480, 210), StartPosition = FormStartPosition.CenterParent })
        using (var counter = new TextBox { Dock = DockStyle.Top, ReadOnly = true, AccessibleName = UiText.T("Ход экспорта") })
        using (var close = new Button { Text = UiText.T("&Отменить"), Dock = DockStyle.Bottom })
        {
            close.Click += (_, __) => { cancel.Cancel(); counter.Text = UiText.T("Отмена…"); }; dialog.CancelButton = close;
            var written = new List<Book>(); string report = null; bool finished = false;
            // Closing is refused until the export task ends; a close attempt only requests
            // cancellation, so the dialog cannot go away while `ExportBatch` still runs.
            dialog.FormClosing += (sender, args) => { if (!finished) { args.Cancel = true; cancel.Cancel(); } };
            dialog.Controls.Add(counter); dialog.Controls.Add(close); dialog.ActiveControl = counter;
            counter.Text = UiText.T("Подготовка экспорта");
            // The export starts only after the dialog is visible, and the dialog closes itself
            // once the task ends, whether it finished, failed or was cancelled.
            dialog.Shown += async (_, __) =>
            {
                try
                {
                    // The `Progress` is created on the UI thread, so its callback runs there and
                    // can update the text box; updates stop once cancellation is requested or the
                    // task has finished.
                    var exportProgress = new Progress<int>(count => { if (!finished && !cancel.IsCancellationRequested) counter.Text = UiText.T("Обработано ") + count + UiText.T(" из ") + books.Length; });
                    report = await System.Threading.Tasks.Task.Run(() => catalog.ExportBatch(books, destination, cancel.Token, exportProgress, written));
                }
                catch (Exception error) { report = UiText.T("Ошибка экспорта: ") + error.Message; }
                finally { finished = true; dialog.Close(); }
            };
            StyleDialog(dialog); dialog.ShowDialog(this);
            // Only books that `ExportBatch` added to `written` are unmarked; the others stay
            // selected for another try.
            selected.ExceptWith(written);
            foreach (DataGridViewRow row in results.Rows) StyleMarkedRow(row);
            RefreshStatus(); UpdateButtons();
            ShowText(UiText.T("Результат экспорта"), UiText.T("Папка: ") + destination + "\r\n\r\n" + report);
        }
    }
    /// <summary> Строка результатов: хранит отметку и составляет озвучиваемое описание книги; </summary>
    private sealed class BookRow: DataGridViewRow
    {
        /// <summary>
        /// Set by `StyleMarkedRow` from `selected`; `SpokenName` adds a "marked" phrase when it is
        /// true.
        /// </summary>
        public bool Marked;
        protected override AccessibleObject CreateAccessibilityInstance() {return new BookRowAccessibility(this);}
        /// <summary>
        /// Builds the phrase from author, title, date and spoken language, and gives an empty
        /// string when `Tag` holds no `Book`.
        /// </summary>
        public string SpokenName {get {Book item=Tag as Book; return item==null?"":item.Author+" — "+item.Title+UiText.T(" — добавлена ")+item.Date+UiText.T(" — язык ")+item.SpokenLanguage+(Marked?UiText.T(" — отмечено"):"");}}
        private sealed class BookRowAccessibility: DataGridViewRow.DataGridViewRowAccessibleObject
        {
            public BookRowAccessibility(BookRow row): base(row) {}
            /// <summary> Пустое имя строки: полное описание озвучивают её ячейки; </summary>
            public override string Name {get {return "";}set {}}
            /// <summary>
            /// The value is also emptied, and the selection states are removed so tools are not
            /// told about row selection on each move.
            /// </summary>
            public override string Value {get {return "";}set {}}
            public override AccessibleStates State {get {return base.State&~(AccessibleStates.Selected|AccessibleStates.Selectable);}}
        }
    }
    /// <summary> Ячейка, которая озвучивает описание всей строки книги; </summary>
    private sealed class BookCell: DataGridViewTextBoxCell
    {
        protected override AccessibleObject CreateAccessibilityInstance() {return new BookCellAccessibility(this);}
        private sealed class BookCellAccessibility: DataGridViewCell.DataGridViewCellAccessibleObject
        {
            private readonly BookCell cell;
            public BookCellAccessibility(BookCell cell): base(cell) {this.cell=cell;}
            /// <summary>
            /// Every cell returns the row's `SpokenName`, so moving to any cell announces the whole
            /// book; cells outside a `BookRow` keep the base name.
            /// </summary>
            public override string Name {get {BookRow row=cell.OwningRow as BookRow; return row==null?base.Name:row.SpokenName;} set {base.Name=value;}}
            public override string Value {get {return "";} set {}}
            public override AccessibleStates State {get {return base.State&~(AccessibleStates.Selected|AccessibleStates.Selectable);}}
        }
    }
    /// <summary> Метка состояния, которая может получать фокус; </summary>
    private sealed class StatusLabel: Label
    {
        /// <summary>
        /// `Selectable` lets `Focus()` put focus on the label, and `TabStop` false keeps Tab from
        /// stopping on it.
        /// </summary>
        public StatusLabel() {SetStyle(ControlStyles.Selectable, true); TabStop=false;}
    }
}
