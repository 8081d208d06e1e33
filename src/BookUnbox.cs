/*
 * Loads book records from index files inside a zip, searches them, and copies chosen books out of
 * their source zip archives into a folder. Catalog.Load fills Books from each index entry,
 * checking flagged records against the archive listing, and Find filters that list by words.
 * ExportBatch opens each source archive once and hands every book to Export, which writes it under
 * a unique, length-capped name. Per-book failures are collected into a summary instead of stopping
 * the batch, and cancellation is checked between books.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

[assembly: System.Reflection.AssemblyTitle("BookUnbox")]
[assembly: System.Reflection.AssemblyProduct("BookUnbox")]
[assembly: System.Reflection.AssemblyVersion("1.0.1.0")]
[assembly: System.Reflection.AssemblyFileVersion("1.0.1.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BookUnbox.Tests")]

sealed class Book
{
    public string Author, Genre, Title, Series, Number, File, Extension, Date, Language, Archive;
    /// <summary>
    /// Raw author field from the index, kept so ShortAuthor can rebuild initials that the display
    /// Author has already flattened.
    /// </summary>
    string authorRecord;
    public string ShortAuthor => string.Join("; ", authorRecord.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(author =>
        {
            // Each author is comma-separated: surname first, then up to two more parts reduced to
            // their first text element, so "Smith,John,Paul" becomes "Smith J. P.";
            // GetNextTextElement keeps combining marks and surrogate pairs whole.
            var part = author.Split(',');
            return part[0].Trim() + string.Concat(part.Skip(1).Take(2).Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => " " + StringInfo.GetNextTextElement(p) + "."));
        }));
    public string AuthorRecord { set { authorRecord = value; } }
    public string SpokenLanguage { get {
        if (string.IsNullOrWhiteSpace(Language)) return UiText.T("не указан");
        // A few codes get fixed names; any other code falls back to the culture's native name, or
        // to the code itself if no culture matches.
        switch (Language.ToLowerInvariant())
        {
            case "ru": return UiText.T("русский");
            case "en": return UiText.T("английский");
            case "uk": return UiText.T("украинский");
            case "de": return UiText.T("немецкий");
            case "fr": return UiText.T("французский");
            case "es": return UiText.T("испанский");
            case "it": return UiText.T("итальянский");
        }
        try { return CultureInfo.GetCultureInfo(Language).NativeName; }
        catch (CultureNotFoundException) { return Language; }
    } }
    public string Label => Title + " — " + Author;
    public string Details(bool available) => UiText.T("Автор: ") + Author + "\r\n" + UiText.T("Серия: ") + Series + " " + Number + "\r\n" +
        UiText.T("Жанры: ") + Genre + "\r\n" + UiText.T("Язык: ") + Language + "\r\n" + UiText.T("Дата добавления: ") + Date + "\r\n" +
        UiText.T("Архив: ") + Archive + "\r\n" + UiText.T("Файл: ") + File + "." + Extension + "\r\n" +
        (available ? UiText.T("Архив доступен") : UiText.T("Архив отсутствует"));
}

sealed class Catalog
{
    public readonly List<Book> Books = new List<Book>();
    readonly string directory;
    public Catalog(string directory) { this.directory = directory; }

    /// <summary>
    /// Every ".inp" entry is read as one archive's index; its source archive is the same name with
    /// ".zip", so "a.inp" maps to "a.zip".
    /// </summary>
    public void Load(string path)
    {
        using (var zip = ZipFile.OpenRead(path))
        foreach (var index in zip.Entries.Where(e => e.Name.EndsWith(".inp", StringComparison.OrdinalIgnoreCase)))
        {
            var archive = Path.ChangeExtension(index.Name, ".zip");
            // The listing of the source archive is read lazily, at most once per index, and only
            // if some record needs it.
            HashSet<string> files = null;
            // The decoder throws on malformed UTF-8, so a corrupt index stops the whole load
            // rather than yielding garbled records.
            using (var reader = new StreamReader(index.Open(), new UTF8Encoding(false, true)))
            for (string line; (line = reader.ReadLine()) != null;)
            {
                var fields = line.Split('\u0004');
                // Lines with fewer than 12 fields, or whose file name or extension could escape
                // the folder or is not a valid file name, are skipped.
                if (fields.Length < 12 || !SafeName(fields[5]) || !SafeName(fields[9])) continue;
                // Records whose ninth field is "1" are kept only if the archive actually lists
                // "file.ext"; if the archive could not be read, the set is empty and all such
                // records are dropped.
                if (fields[8] == "1")
                {
                    if (files == null) files = ReadArchiveFiles(archive);
                    if (!files.Contains(fields[5] + "." + fields[9])) continue;
                }
                // The display author replaces commas with spaces per author, so "Smith,John,:"
                // shows as "Smith John"; genres "sf:fantasy:" become "sf, fantasy".
                Books.Add(new Book { AuthorRecord = fields[0], Author = string.Join("; ", fields[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Replace(',', ' ').Trim())),
                    Genre = fields[1].TrimEnd(':').Replace(":", ", "),
                    Title = fields[2], Series = fields[3], Number = fields[4], File = fields[5], Extension = fields[9], Date = fields[10], Language = fields[11],
                    Archive = archive });
            }
        }
        if (Books.Count == 0) throw new InvalidDataException(UiText.T("В индексе нет записей в поддерживаемом формате."));
    }

    /// <summary>
    /// Unreadable, missing or corrupt archives yield an empty set instead of an exception, so one
    /// bad archive does not abort the load.
    /// </summary>
    HashSet<string> ReadArchiveFiles(string archive)
    {
        var files = new HashSet<string>(StringComparer.Ordinal);
        try
        {
            using (var zip = ZipFile.OpenRead(Path.Combine(directory, archive)))
                foreach (var entry in zip.Entries) files.Add(entry.FullName);
        }
        catch (IOException) { files.Clear(); }
        catch (InvalidDataException) { files.Clear(); }
        catch (UnauthorizedAccessException) { files.Clear(); }
        return files;
    }
    static bool SafeName(string name) => name.Length > 0 && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    public bool Available(Book b) => System.IO.File.Exists(Path.Combine(directory, b.Archive));
    public List<Book> Find(string text)
    {
        // The query is split on whitespace, and a book matches only if every word occurs in its
        // title, author, series or genre; an empty query returns all books.
        var words = Normalize(text).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        return Books.Where(b => words.All(w => Contains(b.Title, w) || Contains(b.Author, w) || Contains(b.Series, w) || Contains(b.Genre, w))).ToList();
    }
    /// <summary>
    /// Lower-casing and folding ё to е make the substring match case-insensitive and treat the two
    /// letters as equal.
    /// </summary>
    static string Normalize(string value) => value.ToLowerInvariant().Replace('ё', 'е');
    static bool Contains(string value, string query) => query.Length == 0 || Normalize(value).Contains(Normalize(query));
    public string ExportBatch(Book[] books, string folder, CancellationToken cancel, IProgress<int> progress, List<Book> written)
    {
        Directory.CreateDirectory(folder);
        int count = 0; var errors = new List<string>();
        // Books are grouped by archive name, ignoring case, so each zip is opened once however
        // many books come from it.
        foreach (var grouped in books.GroupBy(b => b.Archive, StringComparer.OrdinalIgnoreCase))
        {
            if (cancel.IsCancellationRequested) break;
            try
            {
                using (var zip = ZipFile.OpenRead(Path.Combine(directory, grouped.Key)))
                foreach (var book in grouped)
                {
                    if (cancel.IsCancellationRequested) break;
                    try { Export(book, folder, zip); written.Add(book); }
                    catch (Exception ex) { errors.Add(book.Label + ": " + ex.Message); }
                    // Progress counts every attempted book, failed ones included, so it reaches
                    // the total unless cancelled.
                    progress.Report(++count);
                }
            }
            catch (Exception ex) { foreach (var book in grouped) errors.Add(book.Label + ": " + ex.Message); count += grouped.Count(); progress.Report(count); }
        }
        return (cancel.IsCancellationRequested ? UiText.T("Экспорт отменён. ") : "") + UiText.T("Скопировано: ") + written.Count + UiText.T(" из ") + books.Length + UiText.T(". Ошибок: ") + errors.Count + ".\r\n\r\n" +
            string.Join("\r\n", errors);
    }
    public void Export(Book book, string folder, ZipArchive zip)
    {
        var entryName = book.File + "." + book.Extension;
        var entry = zip.GetEntry(entryName) ?? throw new FileNotFoundException(UiText.T("Файл отсутствует в ZIP"), entryName);
        var safeAuthor = string.IsNullOrWhiteSpace(book.ShortAuthor) ? UiText.T("Автор не указан") : book.ShortAuthor;
        var safeTitle = safeAuthor + " - " + book.Title;
        var safeDate = " (" + (string.IsNullOrWhiteSpace(book.Date) ? UiText.T("дата не указана") : book.Date) + ")";
        var invalid = Path.GetInvalidFileNameChars();
        safeTitle = new string(safeTitle.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        safeDate = new string(safeDate.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        // Each attempt adds " (n)" before the extension until a name is free, so existing files
        // are never overwritten.
        for (int attempt = 0; ; attempt++)
        {
            var suffix = safeDate + (attempt == 0 ? "" : " (" + attempt + ")") + "." + book.Extension;
            // The full name is capped at 255 characters and the whole path at 259; with a
            // 40-character folder and a 17-character suffix the title keeps 218 − 17 = 201
            // characters.
            var maximum = Math.Min(255, 259 - folder.Length - 1) - suffix.Length;
            if (maximum < 1) throw new PathTooLongException(UiText.T("Слишком длинный путь к папке Books."));
            // The cut moves back one character so it never splits a surrogate pair.
            if (safeTitle.Length > maximum && char.IsHighSurrogate(safeTitle[maximum - 1])) maximum--;
            var path = Path.Combine(folder, safeTitle.Substring(0, Math.Min(safeTitle.Length,maximum)).TrimEnd(' ', '.') + suffix);
            FileStream output;
            try { output = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None); }
            catch (IOException) when (File.Exists(path) || Directory.Exists(path)) { continue; }
            try { using (output) using (var input = entry.Open()) input.CopyTo(output); }
            catch { File.Delete(path); throw; }
            return;
        }
    }
}
