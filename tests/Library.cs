/*
 * Writes a small library for the tests: lib.inpx holding one index, books.inp, whose records point
 * at books.zip beside it, and that archive with the given files.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

static class Library
{
    /// <summary>
    /// One index line: author, genre, title, series, number, file, size, id, flag, extension, date
    /// and language.
    /// </summary>
    public static string Record(string author, string title, string file, string flag = "0", string genre = "sf:", string series = "", string date = "2024-01-01", string language = "en")
        => string.Join("\u0004", author, genre, title, series, "1", file, "100", "7", flag, "fb2", date, language, "");

    public static void Write(string folder, IEnumerable<string> records, IEnumerable<string> files)
    {
        Directory.CreateDirectory(folder);
        File.Delete(Path.Combine(folder, "lib.inpx")); File.Delete(Path.Combine(folder, "books.zip"));
        using (var index = ZipFile.Open(Path.Combine(folder, "lib.inpx"), ZipArchiveMode.Create))
        using (var writer = new StreamWriter(index.CreateEntry("books.inp").Open(), new UTF8Encoding(false)))
            writer.Write(string.Join("\r\n", records));
        using (var archive = ZipFile.Open(Path.Combine(folder, "books.zip"), ZipArchiveMode.Create))
            foreach (var file in files)
                using (var writer = new StreamWriter(archive.CreateEntry(file + ".fb2").Open())) writer.Write("<book>" + file + "</book>");
    }

    /// <summary>
    /// The library the window tests open: two named books and 250 more, over one page.
    /// </summary>
    public static void WriteLarge(string folder)
    {
        var numbered = Enumerable.Range(0, 250).Select(i => (i + 100).ToString()).ToList();
        Write(folder, new[] { Record("Tolstoy,Leo,:", "War and Peace", "1", date: "2020-05-01", language: "ru"), Record("Smith,John,:", "Ёлка", "2", language: "de") }
            .Concat(numbered.Select(n => Record("Author" + n + ",,:", "Book " + n, n))), new[] { "1", "2" }.Concat(numbered));
    }
}
