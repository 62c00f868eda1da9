using System.Collections.Generic;
namespace Fit.Base.Geometry;

/// <summary>
/// Represents a rectangle with floating-point coordinates.
/// </summary>
/// <param name="X">The x-coordinate of the top-left corner of the rectangle.</param>
/// <param name="Y">The y-coordinate of the top-left corner of the rectangle.</param>
/// <param name="Width">The width of the rectangle.</param>
/// <param name="Height">The height of the rectangle.</param>
public record Rect(double X, double Y, double Width, double Height)
{
    /// <summary>
    /// Creates a grid of rectangles based on the specified number of rows and columns.
    /// </summary>
    /// <param name="rows">The number of rows in the grid.</param>
    /// <param name="columns">The number of columns in the grid.</param>
    /// <param name="cellWidth">The width of each cell. If set to 0, it will be calculated based on the grid's total width, including spacing.</param>
    /// <param name="cellHeight">The height of each cell. If set to 0, it will be calculated based on the grid's total height, including spacing.</param>
    /// <param name="horizontalSpacing">The horizontal spacing between cells.</param>
    /// <param name="verticalSpacing">The vertical spacing between cells.</param>
    /// <returns>A list of rectangles representing the grid.</returns>
    public List<Rect> CreateGrid(int rows, int columns,
        double cellWidth = 0, double cellHeight = 0, double horizontalSpacing = 0, double verticalSpacing = 0)
    {
        // Cells are laid out row by row, left to right, so index i * columns + j is row i, column
        // j.
        var grid = new List<Rect>();
        // A zero size means fit the cells to this rectangle; for example, a width of 100 with 3
        // columns and spacing 5 gives (100 - 10) / 3 = 30. A zero rows or columns count divides by
        // zero.
        if (cellWidth == 0) cellWidth = (Width - (horizontalSpacing * (columns - 1))) / columns;
        if (cellHeight == 0) cellHeight = (Height - (verticalSpacing * (rows - 1))) / rows;
        // Explicit cell sizes can make the grid larger than this rectangle; it is still centred,
        // so it spills equally on both sides.
        var gridWidth = cellWidth * columns + horizontalSpacing * (columns - 1);
        var gridHeight = cellHeight * rows + verticalSpacing * (rows - 1);
        var yf = Y + Height/2 - gridHeight/2;
        for (var i = 0; i < rows; i++)
        {
            // Reset on every row so that each row starts at the same centred left edge.
            var xf = X + Width/2 - gridWidth/2;
            for (var j = 0; j < columns; j++)
            {
                var cell = new Rect(xf, yf, cellWidth, cellHeight);
                xf += cellWidth + horizontalSpacing;
                grid.Add(cell);
            }
            yf += cellHeight + verticalSpacing;
        }
        return grid;
    }

    /// <summary>
    /// Gets the size (width and height) of the rectangle.
    /// </summary>
    public Size Size => new(Width, Height);
}
