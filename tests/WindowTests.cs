/*
 * Starts the real program through its entry point against a library written into the test
 * assembly's folder, then checks the window by finding controls by text, accessible name or role.
 * Every test shares that folder, so the constructor rewrites the 252-book library, removes the
 * second index, the saved theme and the Books folder, and selects language 2 (English). WinForms
 * timers poll for a window or a dialog and run the test steps on the UI thread. They keep ticking
 * inside the program's message loop and inside modal dialogs. WaitFor pumps messages until a
 * condition holds and throws if 20 seconds pass first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Starts the program through its entry point on a library written beside the test assembly, where
/// the program looks for it, and drives the window through what the user sees.
/// </summary>
public class WindowTests
{
    /// <summary>
    /// Per the class summary, this is where the program looks for its index.
    /// </summary>
    static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;

    public WindowTests()
    {
        Library.WriteLarge(folder);
        // Leaves exactly one index and the default theme.
        File.Delete(Path.Combine(folder, "other.inpx")); File.Delete(Path.Combine(folder, "Library.theme"));
        File.WriteAllText(Path.Combine(folder, "Library.language"), "2");
        // Clearing Books keeps exported names free of " (1)" suffixes left by an earlier test.
        if (Directory.Exists(Path.Combine(folder, "Books"))) Directory.Delete(Path.Combine(folder, "Books"), true);
    }

    [Fact]
    public void StartLoadsTheLibraryBesideTheExecutable() => Start(window =>
    {
        Assert.Equal("BookUnbox 1.0.1.0", window.Text);
        // 252 books at 200 per page gives 2 pages.
        Assert.Equal("Found: 252. Marked: 0. Page 1 of 2.", Status(window));
        Assert.Equal(new object[] { "Tolstoy L.", "War and Peace", "2020-05-01", "ru" }, Grid(window).Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
    });

    [Fact]
    public void StartWithoutOneIndexReportsItOrAsksForIt()
    {
        File.Delete(Path.Combine(folder, "lib.inpx"));
        // Without an index the status never starts with "Found", so loaded is false to skip that
        // wait.
        Assert.Contains("Place the application next to the INPX index and start it again.",
            Dialog("Could not load the catalog", () => Start(window => Assert.Equal("Could not read the index.", Status(window)), loaded: false)));
        // Two indexes now sit beside the program, which makes it ask which one to open. Dialog
        // closes the picker, which cancels it.
        Library.WriteLarge(folder); File.Copy(Path.Combine(folder, "lib.inpx"), Path.Combine(folder, "other.inpx"));
        // Cancelling the picker closes the window, so the steps never run.
        Dialog("Select a library index", () => Start(window => Assert.Fail("The window stayed open."), loaded: false));
    }

    [Fact]
    public void SearchNeedsEveryWordAndSaysWhenNothingMatches() => Start(window =>
    {
        Search(window, "PEACE tolstoy");
        Assert.Equal("Found: 1. Marked: 0. Page 1 of 1.", Status(window));
        // No single book holds both words. The status then drops its page part.
        Assert.Contains("No books found.", Dialog("Search results", () => Click(window, "&Find", "peace smith")));
        Assert.Equal("Found: 0. Marked: 0.", Status(window));
    });

    [Fact]
    public void PagesHoldTwoHundredRows() => Start(window =>
    {
        Button previous = Button(window, "&Previous"), next = Button(window, "&Next");
        Assert.False(previous.Enabled);
        next.PerformClick();
        Assert.Equal("Found: 252. Marked: 0. Page 2 of 2.", Status(window));
        // The second page holds the remainder: 252 − 200 = 52.
        Assert.Equal(52, Grid(window).Rows.Count);
        Assert.True(previous.Enabled); Assert.False(next.Enabled);
        previous.PerformClick();
        Assert.Equal(200, Grid(window).Rows.Count);
    });

    [Fact]
    public void SortFlipsOnTheSameColumnAndCarriesOverToLaterSearches() => Start(window =>
    {
        var titles = Grid(window).Columns[1];
        SortBy(window, 1);
        // Ascending by title, "Book 100" comes first. A second click on the same header reverses
        // the order and puts "Ёлка" first.
        Assert.Equal("Book 100", Grid(window).Rows[0].Cells[1].Value);
        SortBy(window, 1);
        Assert.Equal("Ёлка", Grid(window).Rows[0].Cells[1].Value);
        Assert.Equal(SortOrder.Descending, titles.HeaderCell.SortGlyphDirection);
        Search(window, "book");
        // The descending order carries over to the search results: numbers run from 100 to 349, so
        // 349 comes first.
        Assert.Equal("Book 349", Grid(window).Rows[0].Cells[1].Value);
    });

    [Fact]
    public void BookDetailsShowTheCard() => Start(window =>
    {
        // The card describes the current row, which is Tolstoy. books.zip exists, so the archive
        // is reported as available.
        var card = Dialog("Book details", () => Click(window, "Book &details"));
        Assert.Contains("War and Peace", card);
        Assert.Contains("Author: Tolstoy Leo", card);
        Assert.Contains("Archive available", card);
    });

    [Fact]
    public void MarkTogglesTheCurrentBook() => Start(window =>
    {
        // The row is captured before marking so that its highlight can be checked after each
        // toggle.
        var row = Grid(window).Rows[0];
        Click(window, "&Mark / unmark");
        Assert.Equal("Found: 252. Marked: 1. Page 1 of 2.", Status(window));
        Assert.NotEqual(Color.Empty, row.DefaultCellStyle.BackColor);
        Click(window, "&Mark / unmark");
        Assert.Equal("Found: 252. Marked: 0. Page 1 of 2.", Status(window));
        Assert.Equal(Color.Empty, row.DefaultCellStyle.BackColor);
    });

    [Fact]
    public void MarkedBooksListsThemAndUnmarksOne() => Start(window =>
    {
        MarkFirstTwo(window);
        string[] listed = null;
        Dialog("Marked books", () => Click(window, "Mar&ked books"), dialog =>
        {
            listed = Find<ListBox>(dialog, l => true).Items.Cast<string>().ToArray();
            Button(dialog, "&Unmark book").PerformClick();
        });
        // Only the contents of the list are compared, not its order, so both sides are sorted.
        Assert.Equal(new[] { "War and Peace — Tolstoy Leo", "Ёлка — Smith John" }, listed.OrderBy(t => t));
        Assert.Equal("Found: 252. Marked: 1. Page 1 of 2.", Status(window));
    });

    [Fact]
    public void ExportCopiesMarkedBooksIntoBooksAndUnmarksThem() => Start(window =>
    {
        MarkFirstTwo(window);
        // Exporting copies both marked books and then clears the marks.
        Assert.Contains("Copied: 2 of 2. Errors: 0.", Dialog("Export results", () => Click(window, "Export")));
        Assert.Equal("<book>1</book>", File.ReadAllText(Path.Combine(folder, "Books", "Tolstoy L. - War and Peace (2020-05-01).fb2")));
        Assert.True(File.Exists(Path.Combine(folder, "Books", "Smith J. - Ёлка (2024-01-01).fb2")));
        Assert.Equal("Found: 252. Marked: 0. Page 1 of 2.", Status(window));
    });

    [Fact]
    public void ThemeIsAppliedSavedAndRestored()
    {
        Start(window =>
        {
            // Index 1 is the Light theme, as the restore check further down confirms.
            Find<ComboBox>(window, c => c.AccessibleName == "Color theme").SelectedIndex = 1;
            Assert.Equal(Color.FromArgb(240, 244, 249), window.BackColor);
        });
        Assert.Equal("1", File.ReadAllText(Path.Combine(folder, "Library.theme")));
        Start(window => Assert.Equal("Light", Find<ComboBox>(window, c => c.AccessibleName == "Color theme").Text));
    }

    [Fact]
    public void LanguageRetranslatesIsSavedAndRestoredWithinRange()
    {
        File.WriteAllText(Path.Combine(folder, "Library.language"), "1");
        Start(window =>
        {
            // The Russian status never starts with "Found", so this test waits for its own prefix.
            WaitFor(() => Status(window).StartsWith("Найдено: 252."));
            Find<ComboBox>(window, c => c.AccessibleName == "Язык интерфейса").SelectedIndex = 2;
            Assert.Equal("Found: 252. Marked: 0. Page 1 of 2.", Status(window));
            Assert.Equal("Title", Grid(window).Columns[1].HeaderText);
            Assert.NotNull(Button(window, "Book &details"));
        }, loaded: false);
        Assert.Equal("2", File.ReadAllText(Path.Combine(folder, "Library.language")));
        // A saved value out of range still opens in English.
        File.WriteAllText(Path.Combine(folder, "Library.language"), "7");
        Start(window => Assert.Equal("English", Find<ComboBox>(window, c => c.AccessibleName == "Interface language").Text));
    }

    [Fact]
    public void AboutShowsTheVersion() => Start(window =>
        Assert.Contains("BookUnbox 1.0.1.0", Dialog("About", () => Click(window, "&About"))));

    [Fact]
    public void F6ShowsTheStatus() => Start(window =>
        Assert.Contains("Found: 252. Marked: 0. Page 1 of 2.", Dialog("Library status", () => Raise(window, "OnKeyDown", new KeyEventArgs(Keys.F6)))));

    [Fact]
    public void CellsSpeakTheWholeBook() => Start(window =>
    {
        var cell = Grid(window).Rows[0].Cells[3];
        // The language code "ru" is spoken as "Russian". Marking the book appends "marked".
        Assert.Equal("Tolstoy Leo — War and Peace — added 2020-05-01 — language Russian", cell.AccessibilityObject.Name);
        Click(window, "&Mark / unmark");
        Assert.Equal("Tolstoy Leo — War and Peace — added 2020-05-01 — language Russian — marked", cell.AccessibilityObject.Name);
    });

    /// <summary>
    /// Runs the program's entry point; once its window shows and, unless told otherwise, has loaded
    /// the library, runs the steps on the window's thread and closes the window.
    /// </summary>
    static void Start(Action<Form> steps, bool loaded = true)
    {
        // The steps run inside a timer tick within the program's message loop, so any failure is
        // stored here and rethrown once the entry point returns, keeping its stack trace.
        Exception failure = null;
        // Requiring exactly one open form keeps the steps from running while a dialog opened at
        // startup is still showing.
        using (Whenever(() => Application.OpenForms.Count == 1 ? Application.OpenForms.OfType<LibraryWindow>().FirstOrDefault(f => f.Visible) : null, window =>
        {
            try { if (loaded) WaitFor(() => Status(window).StartsWith("Found")); steps(window); }
            catch (Exception e) { failure = e; }
            // Closing after the tick returns ends the message loop, which lets the entry point
            // return.
            window.BeginInvoke(new Action(window.Close));
        }))
            typeof(LibraryWindow).Assembly.EntryPoint.Invoke(null, null);
        if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    /// <summary>
    /// Opens a modal dialog, waits for the one with the title, acts on it, and returns its texts
    /// after closing it.
    /// </summary>
    static string Dialog(string title, Action open, Action<Form> act = null)
    {
        string text = null;
        // The dialog's texts are captured before it closes, because Close discards its controls.
        using (Whenever(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == title && f.Visible), dialog => { act?.Invoke(dialog); text = Texts(dialog); dialog.Close(); }))
        {
            // If open shows a modal dialog, it blocks until the tick closes that dialog. WaitFor
            // then returns at once.
            open(); WaitFor(() => text != null);
        }
        return text;
    }

    /// <summary>
    /// Polls on the window thread, which keeps doing so inside modal dialogs, until the form is
    /// there, then hands it on once.
    /// </summary>
    static IDisposable Whenever(Func<Form> find, Action<Form> then)
    {
        // A WinForms timer ticks on the UI thread, and modal loops pump its messages too.
        var timer = new System.Windows.Forms.Timer { Interval = 20 };
        // Stopping the timer before calling then makes the form get handed on only once, even if
        // then pumps messages and triggers nested ticks.
        timer.Tick += (_, __) => { var form = find(); if (form == null) return; timer.Stop(); then(form); };
        timer.Start(); return timer;
    }

    static void Search(Form window, string query)
    {
        Click(window, "&Find", query);
        WaitFor(() => Status(window).StartsWith("Found"));
    }

    static void Click(Form window, string button, string query = null)
    {
        if (query != null) Find<TextBox>(window, t => t.AccessibleName == "Search").Text = query;
        Button(window, button).PerformClick();
    }

    static void SortBy(Form window, int column)
    {
        // Row −1 marks a header click. OnColumnHeaderMouseClick is protected, so it is raised
        // through reflection.
        Raise(Grid(window), "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(column, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        WaitFor(() => Status(window).StartsWith("Found"));
    }

    static void MarkFirstTwo(Form window)
    {
        Click(window, "&Mark / unmark");
        // Moving the current cell makes the second toggle mark the second row.
        Grid(window).CurrentCell = Grid(window).Rows[1].Cells[0];
        Click(window, "&Mark / unmark");
    }

    /// <summary>
    /// Raises what a key press or a mouse click raises in the control, where no public call does.
    /// </summary>
    static void Raise(Control control, string method, EventArgs args)
        => control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });

    static string Status(Form window) => Find<Label>(window, l => l.AccessibleRole == AccessibleRole.StatusBar).Text;
    static DataGridView Grid(Form window) => Find<DataGridView>(window, g => true);
    static Button Button(Control parent, string text) => Find<Button>(parent, b => b.Text == text);
    /// <summary>
    /// Collects the text of every control depth-first, one control per line, so a dialog's message
    /// can be found anywhere inside it.
    /// </summary>
    static string Texts(Control control) => control.Text + "\n" + string.Concat(control.Controls.Cast<Control>().Select(Texts));

    /// <summary>
    /// Checks the control itself first, then its children in order. Returns null if nothing
    /// matches.
    /// </summary>
    static T Find<T>(Control control, Func<T, bool> match) where T : Control
        => control is T found && match(found) ? found : control.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

    static void WaitFor(Func<bool> done)
    {
        for (var end = DateTime.Now.AddSeconds(20); !done(); Thread.Sleep(10))
        {
            if (DateTime.Now > end) throw new TimeoutException();
            // Pumping messages lets timers, dialogs and status updates run while the test waits.
            Application.DoEvents();
        }
    }
}
