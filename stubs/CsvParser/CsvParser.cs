// Stand-in for the single-file CsvParser class (string[][] Parse(TextReader)); the parsing is
// handed on to CsvHelper. No header row; a quoted cell may hold commas, quotes ("") and CR/LF line
// breaks, kept as they are; every row keeps all its cells (rows may differ in length); blank lines
// are skipped.
using System.Collections.Generic;
using System.IO;
using CsvHelper;

public class CsvParser
{
    static readonly CsvReaderOptions s_options = new CsvReaderOptions
    {
        Separator = ',',
        HasHeader = false,
        Mode = CsvMode.Rfc4180,
        AllowLineBreaksInQuotes = true,
        SkipEmptyLines = true,
        TrimWhitespace = false,
        DetectSeparatorHint = false,
        FieldCountMismatch = CsvFieldCountHandling.Allow,
        MalformedData = CsvMalformedDataHandling.Recover,
    };

    /// <summary>Reads every record of the text, each as its cells.</summary>
    public string[][] Parse(TextReader reader)
    {
        var rows = new List<string[]>();
        using (CsvReader csv = CsvReader.Create(reader, s_options, true))
        {
            while (csv.Read())
            {
                var cells = new string[csv.FieldCount];
                for (int i = 0; i < cells.Length; i++)
                {
                    cells[i] = csv.GetString(i);
                }
                rows.Add(cells);
            }
        }
        return rows.ToArray();
    }
}
