/*
 * Tile buttons form a tree through Children. Each one is placed on a grid by row and column, with
 * spans that default to one cell, and may carry a display style and a product with a selection.
 */
namespace Fit.ZenmeNix.Domain.Catalog.Entities;

public class TileButton
{
    public List<TileButton> Children { get; set; } = [];

    public LocalizableString? ChildrenSelectionTitle { get; set; }

    public TileButtonDisplay? Display { get; set; }

    public TileButtonPosition Position { get; set; } = new();

    public TileButtonProductArgument? ProductArgument { get; set; }
}

public class TileButtonDisplay
{
    public string? BackgroundColor { get; set; }

    public string? BackgroundImage { get; set; }

    public LocalizableString? Text { get; set; }

    public string? TextColor { get; set; }

    public string? TextPosition { get; set; }

    public LocalizableString? Title { get; set; }

    public string? TitleColor { get; set; }
}

public class TileButtonPosition
{
    public int Column { get; set; }

    /// <summary>
    /// Because spans start at 1, a position left unset covers the single cell at row 0, column 0.
    /// </summary>
    public int ColumnSpan { get; set; } = 1;

    public int Row { get; set; }

    public int RowSpan { get; set; } = 1;
}

public class TileButtonProductArgument
{
    public string? ProductId { get; set; }

    public ProductSelection Selection { get; set; }

    public TileButtonProductArgument()
    {
    }
}
