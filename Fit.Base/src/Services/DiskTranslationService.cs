/*
 * Builds a key-to-text dictionary for one language from files in a single directory. It reads a
 * pipe-separated Texts.txt first, then en.xlsx, then the workbook named after the requested
 * language, and each later source overwrites keys set by earlier ones. The extension method treats
 * a request as usable only when the request exists and its key is non-empty.
 */
using System.Data;
using Fit.Base.Utils;

namespace Fit.Base.Services;

public static class TranslationRequestExtensions
{
    public static bool HasContent(this TranslationRequest request)
    {
        return request != null && request.Key.HasContent();
    }
}

public class ExcelTranslationServiceProvider : ITranslationServiceProvider
{

    private DirectoryInfo directory;

    public ExcelTranslationServiceProvider(DirectoryInfo directory)
    {
        this.directory = directory;
    }

    Dictionary<string, string> ITranslationServiceProvider.GetDictionary(string languageId)
    {
        var result = new Dictionary<string, string>();

        // Each non-blank line is key|first|optional second. A line with no '|' makes pieces[1]
        // throw, so every non-blank line needs at least one separator.
        foreach (var line in File.ReadAllLines(directory.GetChildFile("Texts.txt").FullName))
        {
            if (line.Trim().IsNullOrEmpty())
            {
                continue;
            }

            var pieces = line.Split('|');

            var key = pieces[0];
            var v1 = pieces[1];
            // For "greet|Hello|Ciao", greet maps to Ciao when the language is "it" (case ignored)
            // and to Hello otherwise. With only two parts, every language gets the second part.
            var v2 = pieces[1];

            if (pieces.Length > 2)
            {
                v2 = pieces[2];
            }

            result[key] = v1;

            if (languageId.SafeEquals("it"))
            {
                result[key] = v2;
            }
        }


        // Apply language file (Excel) last, in this way language file has always top precedence

        foreach (var culture in new[] { "en", languageId })
        {
            var f = directory.GetChildFile(culture + ".xlsx");

            if (!f.SafeExists())
            {
                continue;
            }

            var ds = ExcelUtils.ExcelFileToDataSet(f.FullName);

            // Only the first sheet is read, and it needs Key and Value columns. Rows with a null
            // or empty value are skipped, so they cannot blank out a text set earlier.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr["Key"] != DBNull.Value
                    && dr["Value"] != DBNull.Value
                    && dr["Value"].ToString().HasContent())
                {
                    result[dr["Key"].ToString()] = dr["Value"].ToString();
                }
            }
        }

        return result;
    }
}
