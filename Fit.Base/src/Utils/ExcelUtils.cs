/*
 * Reads Excel workbooks with EPPlus into one of two shapes: a DataSet of untyped tables, or a
 * typed object whose collection properties are filled from worksheets of the same name. Both
 * readers treat row 1 as headers and later rows as data. Both map cells to columns by their
 * 1-based column number and skip a sheet's body when it has no Dimension. The DataSet path reads
 * through the in-memory copy from CopyFileToMemoryStream, while the typed path opens the file
 * itself and converts cell values to property types when they differ.
 */
using System.Data;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using OfficeOpenXml;

namespace Fit.Base.Utils;

public static class ExcelUtils
{
    /// <summary>
    /// Returns a rewound MemoryStream that the caller must dispose. A direct open is tried first,
    /// and any failure there is swallowed. The file is then copied into the temporary context and
    /// opened from there, so an error from that copy or open is what propagates.
    /// </summary>
    public static MemoryStream CopyFileToMemoryStream(string filePath)
    {
        using var temporaryContext = new TemporaryContext();
        Stream? fileToCopy = null;
        try
        {
            // Попытаться открыть файл напрямую
            try
            {
                fileToCopy = File.OpenRead(filePath);
            }
            catch
            {
            }

            // Неполучилось - копируем файл в другое место и открываем копию
            if (fileToCopy == null)
            {
                var tempFile = temporaryContext.GetFile(Path.GetFileName(filePath));
                File.Copy(filePath, tempFile.FullName, true);
                fileToCopy = File.OpenRead(tempFile.FullName);
            }

            // Копируем файл в стрим, открываем стрим в памяти
            var memoryStream = new MemoryStream();
            fileToCopy.CopyTo(memoryStream);
            // Rewinding is required, because after CopyTo the position sits at the end and a
            // reader would see no data.
            memoryStream.Position = 0;

            return memoryStream;
        }
        finally
        {
            // Only the file stream is closed here; the memory stream is returned open to the
            // caller.
            if (fileToCopy != null) fileToCopy.Dispose();
        }
    }

    /// <summary>
    /// Replaces the property's value with a fresh collection of its declared type that holds only
    /// itemToAdd, so any previous contents are discarded. The type needs a parameterless
    /// constructor, a generic argument and an Add method. A null or non-assignable item throws
    /// ApplicationException before the property is touched.
    /// </summary>
    public static void CreateListInstanceAndAddItem(PropertyInfo property, object? target, object? itemToAdd)
    {
        // Получаем тип свойства, в котором будет происходить добавление
        var collectionPropertyType = property.PropertyType;
        // Получаем первый обобщенный тип
        var genericArgumentType = collectionPropertyType.GetGenericArguments()[0];
        // Создаем экземпляр свойства
        var collectionPropertyValue = Activator.CreateInstance(collectionPropertyType);
        // Получим метод Add()
        var addMethod = collectionPropertyType.GetMethod("Add");

        if (itemToAdd != null && genericArgumentType.IsAssignableFrom(itemToAdd.GetType()))
        {
            addMethod!.Invoke(collectionPropertyValue, new object[] { itemToAdd });

            property.SetValue(target, collectionPropertyValue);
        }
        else
        {
            throw new ApplicationException();
        }
    }

    public static DataSet ExcelFileToDataSet(string filePath)
    {
        // Создаем DataSet
        var dataSet = new DataSet();

        using (var memoryStream = CopyFileToMemoryStream(filePath))
        {
            using (var excelPkg = new ExcelPackage())
            {
                // Loading from the memory copy means the package does not keep the source file
                // open while sheets are read.
                excelPkg.Load(memoryStream);

                foreach (var worksheet in excelPkg.Workbook.Worksheets)
                {
                    // Every worksheet gets a table named after the sheet, even when the sheet is
                    // empty.
                    var worksheetData = new DataTable { TableName = worksheet.Name };

                    dataSet.Tables.Add(worksheetData);

                    // Dimension is null on an empty worksheet, so an empty sheet yields an empty table.
                    if (worksheet.Dimension == null) continue;
                    // Columns run from 1 to the used range's last column even when data starts
                    // further right, so cell column c lands in table column c-1. Headers are
                    // lower-cased display text, so two headers that are equal after lower-casing
                    // make Columns.Add throw.
                    for (var columnNumber = 1; columnNumber <= worksheet.Dimension.End.Column; columnNumber++)
                    {
                        // добавляем заголовок в каждый найденный столбец
                        worksheetData.Columns.Add(worksheet.Cells[1, columnNumber].Text.ToLower());
                    }

                    // Data starts at row 2. Each row gets a DataRow before its cells are copied,
                    // so columns with no copied value keep DBNull.
                    for (var rowNumber = 2; rowNumber <= worksheet.Dimension.End.Row; rowNumber++)
                    {
                        var worksheetRow = worksheet.Cells[rowNumber, 1, rowNumber, worksheet.Dimension.End.Column];
                        // Создать строку данных
                        var newRow = worksheetData.Rows.Add();

                        foreach (var cell in worksheetRow)
                        {
                            // Заполняем строку значениями ячеек
                            newRow[cell.Start.Column - 1] = cell.Value;
                        }
                    }
                }

                return dataSet;
            }
        }
    }

    /// <summary>
    /// Builds a T and fills it from the worksheets. A sheet is used when its name exactly equals a
    /// public property of T that implements ICollection&lt;&gt;, and that property is set to a new
    /// collection with one item per data row. Sheets without such a property are ignored, and item
    /// types need a parameterless constructor.
    /// </summary>
    public static T ExcelFileToObject<T>(string filePath) where T : new()
    {
        var objectToReturn = new T();

        // Получаем тип заполняемого объекта
        var type = typeof(T);

        using (var xlPackage = new ExcelPackage(new FileInfo(filePath)))
        {
            foreach (var worksheet in xlPackage.Workbook.Worksheets)
            {
                // Получить свойство, соответствующее заполняемому листу
                var collectionProperty = type.GetProperty(worksheet.Name);

                if (collectionProperty != null)
                {
                    var collectionIsFound = IsCollectionProperty(collectionProperty);
                    if (collectionIsFound)
                    {
                        // Получаем тип свойства, в котором будет происходить заполнение
                        var collectionPropertyType = collectionProperty.PropertyType;
                        // Получаем первый обобщенный тип
                        var genericArgumentType = collectionPropertyType.GetGenericArguments()[0];
                        // Создаем экземпляр свойства
                        var collectionPropertyValue = Activator.CreateInstance(collectionPropertyType);
                        // The collection is assigned before the empty-sheet check, so an empty
                        // sheet still leaves an empty, non-null collection.
                        collectionProperty.SetValue(objectToReturn, collectionPropertyValue);
                        if (worksheet.Dimension == null) continue;

                        var columnNames = new List<string>();
                        // Header text keeps its case here, unlike in the DataSet reader, because
                        // it must match item property names exactly.
                        for (var columnNumber = 1; columnNumber <= worksheet.Dimension.End.Column; columnNumber++)
                        {
                            // добавляем заголовок в каждый найденный столбец
                            var columnName = worksheet.Cells[1, columnNumber].Text;
                            columnNames.Add(columnName);
                        }

                        for (var rowNumber = 2; rowNumber <= worksheet.Dimension.End.Row; rowNumber++)
                        {
                            // The new item is added to the collection before its cells are read,
                            // so a row with no usable cells still adds an item with default
                            // property values.
                            var collectionPropertyItem = Activator.CreateInstance(genericArgumentType);
                            // Получим метод Add()
                            var addMethod = collectionPropertyType.GetMethod("Add");

                            if (collectionPropertyItem != null &&
                                genericArgumentType.IsAssignableFrom(collectionPropertyItem.GetType()))
                            {
                                addMethod!.Invoke(collectionPropertyValue, new object[] { collectionPropertyItem });
                            }

                            var worksheetRow = worksheet.Cells[rowNumber, 1, rowNumber, worksheet.Dimension.End.Column];
                            foreach (var cell in worksheetRow)
                            {
                                // columnNames holds one entry per column, blank headers included.
                                var currentColumnName = columnNames[cell.Start.Column - 1];
                                var cellValue = cell.Value;

                                // Cells with a null value leave the property at its default, and
                                // headers that name no property of the item type are ignored.
                                if (cellValue != null)
                                {
                                    var cellText = cell.Text;
                                    var childObjectProperty = genericArgumentType.GetProperty(currentColumnName);

                                    if (childObjectProperty != null)
                                    {
                                        // Values of matching type are stored as is; others go
                                        // through an invariant rendering of the value (display text
                                        // for string properties) and a type converter.
                                        if (childObjectProperty.PropertyType == cell.Value.GetType())
                                        {
                                            childObjectProperty.SetValue(collectionPropertyItem, cellValue);
                                        }
                                        else
                                        {
                                            var converter =
                                                TypeDescriptor.GetConverter(childObjectProperty.PropertyType);
                                            var targetType = Nullable.GetUnderlyingType(childObjectProperty.PropertyType) ??
                                                             childObjectProperty.PropertyType;
                                            // For example, a double 45000 bound for a DateTime?
                                            // property becomes the invariant text of the OLE
                                            // Automation date 45000, which the converter parses
                                            // back. A double 3.0 bound for an int becomes "3",
                                            // while 3.5 makes the Int32 converter throw. A string
                                            // property receiving a non-string value gets the
                                            // cell's displayed text.
                                            var invariantText = targetType == typeof(string)
                                                ? cellText
                                                : cellValue is double number && targetType == typeof(DateTime)
                                                    ? DateTime.FromOADate(number).ToString(CultureInfo.InvariantCulture)
                                                    : Convert.ToString(cellValue, CultureInfo.InvariantCulture);
                                            var convertFromInvariantString =
                                                converter.ConvertFromInvariantString(invariantText!);
                                            childObjectProperty.SetValue(collectionPropertyItem,
                                                convertFromInvariantString);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return objectToReturn;

        // A property qualifies when its type is generic and implements ICollection<>, as List<T>
        // does. Arrays are not generic types, so array properties are skipped.
        bool IsCollectionProperty(PropertyInfo property)
        {
            var type = property.PropertyType;

            return type.IsGenericType && type.GetInterfaces().Any(ea =>
                ea.IsGenericType && ea.GetGenericTypeDefinition() == typeof(ICollection<>));
        }
    }
}
