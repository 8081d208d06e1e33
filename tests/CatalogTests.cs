/*
 * Tests that the catalog reads an INPX index into books, searches them and exports them to files,
 * using small libraries that Library writes into a temporary folder. Each test builds its own
 * library, loads it and checks either the mapped book fields or the text that a search or an
 * export returns. The constructor sets UiText.Language to 2, so the messages being compared are
 * the English ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

public class CatalogTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own random folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public CatalogTests() { UiText.Language = 2; }
    /// <summary>
    /// Deletes recursively, so exported Books folders are removed along with the library.
    /// </summary>
    public void Dispose() { Directory.Delete(folder, true); }

    Catalog Load(params string[] records)
    {
        // The archive holds only files 1 and 2, so a record naming file 3 points at an entry that
        // does not exist.
        Library.Write(folder, records, new[] { "1", "2" });
        var catalog = new Catalog(folder); catalog.Load(Path.Combine(folder, "lib.inpx")); return catalog;
    }

    [Fact]
    public void LoadMapsFieldsAndSkipsUnlistedUnsafeAndShortRecords()
    {
        // The first record is flagged, but its file exists in the archive, so it is kept. The
        // second is flagged and its file is missing. The third names "..". The last has too few
        // fields. Only the first should survive.
        var catalog = Load(Library.Record("Smith,John,Paul:Doe,Jane,:", "Stars", "1", flag: "1", genre: "sf:fantasy:", series: "Sky"),
            Library.Record("Gone,,:", "Gone", "3", flag: "1"), Library.Record("Bad,,:", "Bad", ".."), "too\u0004short");
        var book = Assert.Single(catalog.Books);
        // The short author keeps each surname and turns every given name into an initial. Genres
        // lose the trailing colon and are joined with ", ".
        Assert.Equal(new[] { "Smith John Paul; Doe Jane", "Smith J. P.; Doe J.", "sf, fantasy", "Stars", "Sky", "1", "1", "fb2", "2024-01-01", "en", "books.zip" },
            new[] { book.Author, book.ShortAuthor, book.Genre, book.Title, book.Series, book.Number, book.File, book.Extension, book.Date, book.Language, book.Archive });
        Assert.True(catalog.Available(book));
    }

    [Fact]
    public void LoadDropsFlaggedRecordsWithoutArchiveAndThrowsWhenNothingIsLeft()
    {
        Library.Write(folder, new[] { Library.Record("A,,:", "Kept", "1"), Library.Record("B,,:", "Flagged", "2", flag: "1") }, new string[0]);
        // With no archive at all, a flagged record is dropped, while an unflagged one is kept but
        // reported as unavailable.
        File.Delete(Path.Combine(folder, "books.zip"));
        var catalog = new Catalog(folder); catalog.Load(Path.Combine(folder, "lib.inpx"));
        Assert.Equal("Kept", Assert.Single(catalog.Books).Title);
        Assert.False(catalog.Available(catalog.Books[0]));
        // If every record is dropped, loading throws instead of returning an empty catalog.
        Assert.Throws<InvalidDataException>(() => Load(Library.Record("A,,:", "Gone", "3", flag: "1")));
    }

    [Fact]
    public void FindNeedsEveryWordInTitleAuthorSeriesOrGenreFoldingCaseAndYo()
    {
        var catalog = Load(Library.Record("Smith,John,:", "Ёлка", "1", series: "Winter"), Library.Record("Doe,Jane,:", "Summer", "2", genre: "poetry:"));
        // "ЕЛКА" matches "Ёлка" through case folding and Ё/Е equivalence. "sf" matches through the
        // default genre. Surrounding spaces are ignored.
        Assert.Equal("Ёлка", Assert.Single(catalog.Find("  ЕЛКА smith winter sf ")).Title);
        Assert.Equal("Summer", Assert.Single(catalog.Find("POETRY")).Title);
        // Each word matches a different book, and no single book matches both, so the result is
        // empty.
        Assert.Empty(catalog.Find("елка poetry"));
        Assert.Equal(2, catalog.Find("").Count);
    }

    [Fact]
    public void ExportWritesUniqueLengthCappedNames()
    {
        var catalog = Load(Library.Record("Smith,John,Paul:", "Stars", "1"), Library.Record("Doe,,:", new string('x', 300), "2"));
        string books = Path.Combine(folder, "Books"), written = null;
        // Exporting twice into the same folder forces the second run to choose new names. Each run
        // reports 2 of 2.
        for (int i = 0; i < 2; i++) written = catalog.ExportBatch(catalog.Books.ToArray(), books, CancellationToken.None, new Progress<int>(), new List<Book>());
        Assert.StartsWith("Copied: 2 of 2. Errors: 0.", written);
        Assert.Equal("<book>1</book>", File.ReadAllText(Path.Combine(books, "Smith J. P. - Stars (2024-01-01).fb2")));
        Assert.True(File.Exists(Path.Combine(books, "Smith J. P. - Stars (2024-01-01) (1).fb2")));
        var capped = Directory.GetFiles(books, "Doe - x*");
        Assert.Equal(2, capped.Length);
        // The 300-character title must be cut so that the full path stays within 259 characters
        // and the name within 255.
        Assert.All(capped, path => Assert.True(path.Length <= 259 && Path.GetFileName(path).Length <= 255));
    }

    [Fact]
    public void ExportBatchReportsMissingFilesAndStopsBetweenBooksWhenCancelled()
    {
        var catalog = Load(Library.Record("A,,:", "First", "1"), Library.Record("B,,:", "Missing", "3"), Library.Record("C,,:", "Third", "2"));
        var written = new List<Book>();
        using (var cancel = new CancellationTokenSource())
        {
            // The second Report cancels the token, so the third book is never tried. The missing
            // file counts as one error and one copy succeeds.
            var report = catalog.ExportBatch(catalog.Books.ToArray(), Path.Combine(folder, "Books"), cancel.Token, new Cancelling(cancel, 2), written);
            Assert.Equal("Export canceled. Copied: 1 of 3. Errors: 1.\r\n\r\nMissing — B: File not found in the ZIP archive", report);
        }
        Assert.Equal("First", Assert.Single(written).Title);
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "Books")));
    }

    /// <summary>
    /// Requests cancellation as soon as the given number of books has been attempted.
    /// </summary>
    sealed class Cancelling : IProgress<int>
    {
        readonly CancellationTokenSource cancel; readonly int after;
        public Cancelling(CancellationTokenSource cancel, int after) { this.cancel = cancel; this.after = after; }
        /// <summary>
        /// Report runs inline with the export here, unlike Progress&lt;int&gt;, so the cancellation
        /// is already set before the next book starts.
        /// </summary>
        public void Report(int count) { if (count == after) cancel.Cancel(); }
    }
}
