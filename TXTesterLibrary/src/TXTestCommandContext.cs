using System;
using System.Collections.Generic;
using BxTestLibrary;
using SAPbouiCOM;
using Form = SAPbouiCOM.Form;

namespace TXTesterLibrary
{
    /// <summary>
    /// What a command addresses on the client: its form, item, and for a matrix or grid the column
    /// and the row. A command without a Row uses the row that ClickField, LocateRow or SetField
    /// last made current for the item; Row 0 addresses the whole column. A form, item or column
    /// that cannot be found is kept in Exception for the command to throw.
    /// </summary>
    public class TXTestCommandContext
    {
        public Form Form;
        public Item Item;
        public string ItemID;
        public string Column;
        public int Row;
        public Matrix Matrix;
        public Column MatrixColumn;
        public Cell MatrixCell;
        public Grid Grid;
        public GridColumn GridColumn;
        public DataColumn GridDataColumn;
        public DataCell GridDataCell;
        public GridColumn GridWhereColumn;
        public DataColumn GridWhereDataColumn;
        public Exception Exception;

        protected string myFormType;
        protected string myInstance;

        /// <summary>A form only; with formMayBeMissing a missing form leaves Form null instead of an error.</summary>
        public TXTestCommandContext(TXTestApplication app, string formType, string instance, Dictionary<string, string> variables, bool formMayBeMissing)
        {
            myFormType = TXTestScriptExecutor.SubstituteVariable(formType, variables);
            myInstance = TXTestScriptExecutor.SubstituteVariable(instance, variables);
            try
            {
                Form = app.GetForm(myFormType, myInstance);
            }
            catch (Exception e)
            {
                if (!formMayBeMissing)
                    Exception = new ScriptErrorException(e.Message);
            }
        }

        public TXTestCommandContext(TXTestApplication app, string formType, string instance, string itemID, string column, int row, bool rowSpecified, string whereColumn, Dictionary<string, int> currentRows, Dictionary<string, string> variables)
            : this(app, formType, instance, variables, false)
        {
            ItemID = TXTestScriptExecutor.SubstituteVariable(itemID, variables);
            Column = TXTestScriptExecutor.SubstituteVariable(column, variables);
            if (!rowSpecified)
                currentRows.TryGetValue(QualifiedItemID, out row);
            Row = row;
            if (Exception != null || string.IsNullOrEmpty(ItemID))
                return;
            try
            {
                Item = Form.Items.Item(ItemID);
                Matrix = Item.Specific as Matrix;
                Grid = Item.Specific as Grid;
                if (string.IsNullOrEmpty(Column))
                    return;
                if (Matrix != null)
                {
                    MatrixColumn = Matrix.Columns.Item(Column);
                    if (Row > 0)
                        MatrixCell = MatrixColumn.Cells.Item(Row);
                }
                else if (Grid != null)
                {
                    GridColumn = Grid.Columns.Item(Column);
                    GridDataColumn = Grid.DataTable.Columns.Item(Column);
                    if (Row > 0)
                        GridDataCell = GridDataColumn.Cells.Item(Row - 1);
                    if (!string.IsNullOrEmpty(whereColumn))
                    {
                        GridWhereColumn = Grid.Columns.Item(whereColumn);
                        GridWhereDataColumn = Grid.DataTable.Columns.Item(whereColumn);
                    }
                }
            }
            catch (Exception e)
            {
                Exception = new ScriptErrorException(e.Message + " " + this);
            }
        }

        public Items FormItems { get { return Form.Items; } }
        public object ItemSpecific { get { return Item.Specific; } }
        public object MatrixCellSpecific { get { return MatrixCell.Specific; } }
        public DataTable GridDataTable { get { return Grid.DataTable; } }

        /// <summary>The key of the item's current row in the executor's CurrentRows.</summary>
        public string QualifiedItemID { get { return myFormType + "." + ItemID; } }

        public override string ToString()
        {
            return string.Format("(Form {0}/{1} Item {2} Column {3} Row {4})", myFormType, myInstance, ItemID, Column, Row);
        }
    }

    /// <summary>
    /// The condition of a LocateRow command: the row whose cell in Column holds Value (variables
    /// substituted and translated into the client's language).
    /// </summary>
    public class RowLocator
    {
        protected string myColumn;
        protected string myValue;

        public RowLocator(BXTestScriptLocateRow cmd, TXTestScriptExecutor executor)
        {
            myColumn = executor.SubstituteVariable(cmd.Column);
            myValue = cmd.Value == null ? null : executor.LanguageDictionary.LanguageTransform(executor.SubstituteVariable(cmd.Value));
        }

        public bool IsEmpty { get { return string.IsNullOrEmpty(myColumn) || myValue == null; } }

        public string ConditionAsString { get { return myColumn + "=" + myValue; } }

        public bool Matches(Matrix matrix, int row, TXTestScriptExecutor executor)
        {
            Column column = matrix.Columns.Item(myColumn);
            return executor.GetValue(matrix.GetCellSpecific(myColumn, row), column.Type) == myValue;
        }

        /// <summary>Grid rows count from 0.</summary>
        public bool Matches(Grid grid, int row, TXTestScriptExecutor executor)
        {
            return executor.ToValueString(grid.DataTable.Columns.Item(myColumn).Cells.Item(row).Value) == myValue;
        }
    }
}
