using System;

namespace QuateFen.Domain.Mobile
{
    /// <summary>
    /// Placement of one tile in the runtime 2-column tile grid.
    /// </summary>
    public struct TileSlot : IEquatable<TileSlot>
    {
        public int Row;
        public int Column;
        public int ColumnSpan;

        public TileSlot(int row, int column, int columnSpan)
        {
            Row = row;
            Column = column;
            ColumnSpan = columnSpan;
        }

        public bool Equals(TileSlot o) =>
            Row == o.Row && Column == o.Column && ColumnSpan == o.ColumnSpan;

        public override bool Equals(object obj) => obj is TileSlot o && Equals(o);

        /// <summary>
        /// Consistent with Equals: equal slots always hash alike.
        /// </summary>
        public override int GetHashCode() => (Row * 31 + Column) * 31 + ColumnSpan;

        public override string ToString() => "(" + Row + "," + Column + " span " + ColumnSpan + ")";
    }

    /// <summary>
    /// Grid placement for visible tiles: hidden tiles leave no empty cell,
    /// the visible ones flow in declaration order.
    /// </summary>
    public static class TileFlow
    {
        public const int Columns = 2;

        /// <summary>
        /// The slot a visible tile belongs in when it is tile
        /// <paramref name="visibleIndex"/> of <paramref name="visibleCount"/>
        /// visible tiles, placed in order into a Columns-wide grid. The last
        /// visible tile spans both columns when it would otherwise sit alone
        /// in a row. Out-of-range input yields (0, 0, span 1).
        /// </summary>
        public static TileSlot Place(int visibleIndex, int visibleCount)
        {
            // Any invalid pair returns the first cell rather than throwing.
            if (visibleCount <= 0 || visibleIndex < 0 || visibleIndex >= visibleCount)
                return new TileSlot(0, 0, 1);
            int row = visibleIndex / Columns;
            int col = visibleIndex % Columns;
            // Example: 5 visible tiles, index 4 sits at row 2 column 0 and spans both columns;
            // with 4 tiles index 3 is column 1 and spans one.
            bool lastAlone = visibleIndex == visibleCount - 1 && col == 0;
            return new TileSlot(row, col, lastAlone ? Columns : 1);
        }

        /// <summary>Rows used by the placement (last row may be short).</summary>
        public static int RowCount(int visibleCount)
        {
            // Ceiling division: 5 tiles use 3 rows.
            return visibleCount <= 0 ? 0 : (visibleCount + Columns - 1) / Columns;
        }
    }
}
