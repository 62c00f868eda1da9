/*
 * Splits a sheet into a uniform grid of rows by columns. The grid slots are filled in order from a
 * list of cells, each with a logical page type and a rotation. The layout also sizes one logical
 * page from a sheet, and a sheet from one page.
 */
using System.Collections.Generic;
using System.Linq;
using Fit.Base.Geometry;

namespace Fit.ZenmeNix.Domain.Catalog.Entities.PhysicalPages
{
    public class PhysicalPageUniformGridLayout : PhysicalPageLayout
    {
        public class Cell
        {
            public Cell(string logicalPageType, int rotationAngle = 0)
            {
                this.LogicalPageType = logicalPageType;
                this.RotationAngle = rotationAngle;
            }

            public string LogicalPageType { get; }
            public int RotationAngle { get; }
        }

        private int rows;
        private int columns;
        private Cell[] cells;

        public int Columns => this.columns;
        public int Rows => this.rows;

        public PhysicalPageUniformGridLayout(int rows, int columns, params Cell[] cells)
        {
            this.rows = rows;
            this.columns = columns;
            this.cells = cells;
        }

        public override IEnumerable<PhysicalPageLayoutItem> GetItems(Size sheetSize)
        {
            Rect rect = new Rect(0, 0, sheetSize.Width, sheetSize.Height);

            List<Rect> grid = rect.CreateGrid(Rows, Columns);

            Queue<Cell> cellsQueue = new Queue<Cell>(this.cells);
            foreach (Rect itemRect in grid)
            {
                // With fewer cells than slots the remaining slots stay empty; cells beyond the
                // slot count are dropped.
                if (cellsQueue.Count == 0) break;

                Cell cell = cellsQueue.Dequeue();
                yield return new PhysicalPagePageLayoutItem { LogicalPageType = cell.LogicalPageType, Rect = itemRect, RotationAngle = cell.RotationAngle };
            }
        }

        public override PageDetails GetLogicalPageDetails(string logicalPageType, OutputProfileSheet sheet, bool? isLandscapeOrientation)
        {
            Size pageSize = new Size(sheet.FixedSide, sheet.MaxLength);

            // A null orientation counts as landscape; the sheet is transposed when its
            // IsHorizontal differs from the wanted orientation.
            if ((isLandscapeOrientation ?? true) != pageSize.IsHorizontal)
                pageSize = pageSize.Transpose();

            // The page takes the size of the first grid cell, with MinLength equal to MaxLength,
            // so every page in this layout has one fixed size.
            Rect itemRect = new Rect(0, 0, pageSize.Width, pageSize.Height).CreateGrid(Rows, Columns).First();

            return new PageDetails
            {
                FixedSide = itemRect.Width,
                MinLength = itemRect.Height,
                MaxLength = itemRect.Height
            };
        }

        public override Size GetPhysicalPageSize(string logicalPageType, Size itemSize)
        {
            // Reverses the grid split: a 100 by 150 item in a grid of 2 rows and 3 columns gives a
            // 300 by 300 sheet.
            return new Size(itemSize.Width * Columns, itemSize.Height * Rows);
        }
    }
}
