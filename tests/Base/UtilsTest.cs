/*
 * Checks HoconUtils.Merge and ExcelUtils.ExcelFileToObject against a small Settings type with a
 * nested list and object.
 */
using Fit.Base.Utils;
using OfficeOpenXml;

namespace Fit.Test.Base;

public class UtilsTest
{
    public class Settings
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<string> Items { get; set; }
        public Settings Inner { get; set; }
    }

    [Fact]
    public void HoconMergeLetsLaterTextsWinAndReplacesArrays()
    {
        // The second text wins for Count (1 → 2). Its Items = [d] replaces [a, b, c] as a whole,
        // giving ["d"] rather than a longer list. Inner.Count = 7 changes only that key, so
        // Inner.Name stays "inner".
        var merged = HoconUtils.Merge<Settings>(
            "Name = first, Count = 1, Items = [a, b, c], Inner { Name = inner, Count = 5 }",
            "Count = 2\nItems = [d]\nInner.Count = 7");

        Assert.Equal("first", merged.Name);
        Assert.Equal(2, merged.Count);
        Assert.Equal(["d"], merged.Items);
        Assert.Equal(("inner", 7), (merged.Inner.Name, merged.Inner.Count));
    }

    public class Sheets
    {
        public List<Settings> Rows { get; set; }
    }

    [Fact]
    public void ExcelFileToObjectFillsOneItemPerRowOfTheSheetOfTheListsName()
    {
        // A Guid name keeps runs from sharing a file in the temp folder.
        var file = new FileInfo(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.xlsx"));
        using (var package = new ExcelPackage(file))
        {
            var sheet = package.Workbook.Worksheets.Add("Rows");
            sheet.Cells["A1"].Value = "Name";
            sheet.Cells["B1"].Value = "Count";
            sheet.Cells["A2"].Value = "one";
            sheet.Cells["B2"].Value = 1;
            sheet.Cells["A3"].Value = "two";
            sheet.Cells["B3"].Value = 2;
            package.Workbook.Worksheets.Add("Unknown").Cells["A1"].Value = "Ignored";
            package.Save();
        }

        // The sheet named "Rows" fills the Rows list, and its header row maps columns A and B to
        // Name and Count. The sheet "Unknown" matches no property, so it has no effect on the
        // result.
        var result = ExcelUtils.ExcelFileToObject<Sheets>(file.FullName);

        Assert.Equal([("one", 1), ("two", 2)], result.Rows.Select(x => (x.Name, x.Count)));
    }
}
