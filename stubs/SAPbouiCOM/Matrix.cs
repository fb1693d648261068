// Stand-in for the ERP client's COM UI API (SAPbouiCOM): matrices and grids, their columns and
// cells, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SAPbouiCOM
{
    /// <summary>
    /// A matrix of &lt;Column UID="" Type="it_EDIT" /&gt; elements with Rows="n" rows; rows count
    /// from 1. Each cell holds an item of its column's type.
    /// </summary>
    public class Matrix
    {
        public Matrix(Item item, XElement definition)
        {
            Item = item;
            foreach (XElement column in definition.Elements("Column"))
                Columns.Add(new Column(this, column));
            int rows = (int?)definition.Attribute("Rows") ?? 0;
            for (int i = 0; i < rows; i++)
                AddRow();
        }

        public Item Item { get; }
        public Columns Columns { get; } = new Columns();
        public int RowCount { get; protected set; }

        /// <summary>
        /// This always appends exactly one row at the end; the client's AddRow also takes a row
        /// count and an insert position.
        /// </summary>
        public void AddRow()
        {
            RowCount++;
            foreach (Column column in Columns)
                column.Cells.Add(new Cell(column, RowCount));
        }

        public object GetCellSpecific(object column, int row)
        {
            return Columns.Item(column).Cells.Item(row).Specific;
        }
    }

    public class Columns : IEnumerable
    {
        protected List<Column> myColumns = new List<Column>();

        public int Count { get { return myColumns.Count; } }

        public Column Item(object index)
        {
            Column column = index is int ? myColumns[(int)index] : myColumns.FirstOrDefault(c => c.UniqueID == index.ToString());
            if (column == null)
                throw new Exception("Column - Invalid column " + index);
            return column;
        }

        public void Add(Column column)
        {
            myColumns.Add(column);
        }

        public IEnumerator GetEnumerator()
        {
            return myColumns.GetEnumerator();
        }
    }

    public class Column
    {
        protected Matrix myMatrix;

        public Column(Matrix matrix, XElement definition)
        {
            myMatrix = matrix;
            UniqueID = (string)definition.Attribute("UID");
            Type = (BoFormItemTypes)Enum.Parse(typeof(BoFormItemTypes), (string)definition.Attribute("Type") ?? "it_EDIT");
            Editable = (bool?)definition.Attribute("Editable") ?? true;
            Definition = definition;
            TitleObject = new ColumnTitle(this);
        }

        public string UniqueID { get; }
        public BoFormItemTypes Type { get; }
        public bool Editable { get; set; }
        public XElement Definition { get; }
        public Cells Cells { get; } = new Cells();
        public ColumnTitle TitleObject { get; }
        public Matrix Matrix { get { return myMatrix; } }
    }

    public class ColumnTitle
    {
        protected Column myColumn;

        public ColumnTitle(Column column)
        {
            myColumn = column;
        }

        public void Click(BoCellClickType clickType = BoCellClickType.ct_Regular)
        {
            myColumn.Matrix.Item.RaiseEvent(myColumn.Matrix.Item.ClickEvent(clickType));
        }
    }

    public class Cells : IEnumerable
    {
        protected List<Cell> myCells = new List<Cell>();

        public int Count { get { return myCells.Count; } }

        public Cell Item(object row)
        {
            int index = Convert.ToInt32(row);
            if (index < 1 || index > myCells.Count)
                throw new Exception("Row - Invalid row " + row);
            return myCells[index - 1];
        }

        public void Add(Cell cell)
        {
            myCells.Add(cell);
        }

        public IEnumerator GetEnumerator()
        {
            return myCells.GetEnumerator();
        }
    }

    /// <summary>
    /// A matrix cell: its Specific is an item of the column's type on the matrix's form.
    /// </summary>
    public class Cell
    {
        protected Column myColumn;
        protected Item myCellItem;

        public Cell(Column column, int row)
        {
            myColumn = column;
            // Each cell item takes the matrix item's UID, so its events name only the matrix item
            // and carry no column or row, unlike the client's item events, which report both.
            myCellItem = new Item(column.Matrix.Item.Form, column.Matrix.Item.UniqueID, column.Type, column.Definition);
            myCellItem.Enabled = column.Editable;
        }

        public object Specific { get { return myCellItem.Specific; } }

        /// <summary>
        /// The modifiers argument is ignored; the client applies the given modifier keys to the
        /// click.
        /// </summary>
        public void Click(BoCellClickType clickType = BoCellClickType.ct_Regular, int modifiers = 0)
        {
            myColumn.Matrix.Item.Form.Items.ActiveItem = myCellItem;
            myColumn.Matrix.Item.RaiseEvent(myColumn.Matrix.Item.ClickEvent(clickType));
        }
    }

    /// <summary>
    /// A grid over a data table of &lt;Column UID="" /&gt; elements and &lt;Row&gt;&lt;Cell&gt;value&lt;/Cell&gt;...&lt;/Row&gt;
    /// elements; rows count from 0.
    /// </summary>
    public class Grid
    {
        public Grid(Item item, XElement definition)
        {
            Item = item;
            DataTable = new DataTable();
            foreach (XElement column in definition.Elements("Column"))
            {
                Columns.Add(new EditTextColumn(this, (string)column.Attribute("UID"), (bool?)column.Attribute("Editable") ?? true));
                DataTable.Columns.Add((string)column.Attribute("UID"));
            }
            foreach (XElement row in definition.Elements("Row"))
                DataTable.AddRow(row.Elements("Cell").Select(cell => (object)cell.Value).ToArray());
        }

        public Item Item { get; }
        public GridColumns Columns { get; } = new GridColumns();
        public DataTable DataTable { get; }
        public GridRows Rows { get { return new GridRows(DataTable); } }
    }

    public class GridRows
    {
        protected DataTable myTable;

        public GridRows(DataTable table)
        {
            myTable = table;
        }

        public int Count { get { return myTable.Rows.Count; } }
    }

    public class GridColumns
    {
        protected List<GridColumn> myColumns = new List<GridColumn>();

        public int Count { get { return myColumns.Count; } }

        public GridColumn Item(object index)
        {
            GridColumn column = index is int ? myColumns[(int)index] : myColumns.FirstOrDefault(c => c.UniqueID == index.ToString());
            if (column == null)
                throw new Exception("Column - Invalid column " + index);
            return column;
        }

        public void Add(GridColumn column)
        {
            myColumns.Add(column);
        }
    }

    public class GridColumn
    {
        protected Grid myGrid;

        public GridColumn(Grid grid, string uid, bool editable)
        {
            myGrid = grid;
            UniqueID = uid;
            Editable = editable;
        }

        public string UniqueID { get; }
        public bool Editable { get; set; }

        /// <summary>
        /// The row and modifiers are ignored, and the event names only the grid item; in the
        /// client, the click lands on the given row with those modifiers.
        /// </summary>
        public void Click(int row, bool doubleClick = false, int modifiers = 0)
        {
            myGrid.Item.RaiseEvent(doubleClick ? BoEventTypes.et_DOUBLE_CLICK : BoEventTypes.et_CLICK);
        }
    }

    public class EditTextColumn : GridColumn
    {
        public EditTextColumn(Grid grid, string uid, bool editable) : base(grid, uid, editable)
        {
        }
    }

    public class DataTable
    {
        public DataColumns Columns { get; } = new DataColumns();
        public DataRows Rows { get; } = new DataRows();

        public void AddRow(object[] values)
        {
            Rows.Count++;
            for (int i = 0; i < Columns.Count; i++)
                Columns.Item(i).Cells.Add(new DataCell { Value = i < values.Length ? values[i] : "" });
        }
    }

    public class DataRows
    {
        public int Count { get; set; }
    }

    public class DataColumns
    {
        protected List<DataColumn> myColumns = new List<DataColumn>();

        public int Count { get { return myColumns.Count; } }

        public DataColumn Item(object index)
        {
            DataColumn column = index is int ? myColumns[(int)index] : myColumns.FirstOrDefault(c => c.Name == index.ToString());
            if (column == null)
                throw new Exception("DataColumn - Invalid column " + index);
            return column;
        }

        public void Add(string name)
        {
            myColumns.Add(new DataColumn { Name = name });
        }
    }

    public class DataColumn
    {
        public string Name { get; set; }
        public DataCells Cells { get; } = new DataCells();
    }

    public class DataCells
    {
        protected List<DataCell> myCells = new List<DataCell>();

        public int Count { get { return myCells.Count; } }

        public DataCell Item(object row)
        {
            return myCells[Convert.ToInt32(row)];
        }

        public void Add(DataCell cell)
        {
            myCells.Add(cell);
        }
    }

    public class DataCell
    {
        public object Value { get; set; }
    }
}
