using System;
using BxTestLibrary;
using SAPbouiCOM;
using ComboBox = SAPbouiCOM.ComboBox;

namespace TXTesterLibrary
{
    public partial class TXTestScriptExecutor
    {
        /// <summary>The text of an item or cell of the given type; a grid data cell is read with type 0.</summary>
        public string GetValue(object specific, BoFormItemTypes type)
        {
            switch (type)
            {
                case BoFormItemTypes.it_COMBO_BOX: return ((ComboBox)specific).Value;
                case BoFormItemTypes.it_CHECK_BOX:
                    CheckBox checkBox = (CheckBox)specific;
                    return checkBox.Checked ? checkBox.ValOn : checkBox.ValOff;
                case BoFormItemTypes.it_STATIC: return ((StaticText)specific).Caption;
                case BoFormItemTypes.it_BUTTON: return ((Button)specific).Caption;
                case default(BoFormItemTypes): return ToValueString(((DataCell)specific).Value);
                default: return ((EditText)specific).Value;
            }
        }

        /// <summary>Writes an item or cell of the given type; a grid data cell is written with type 0.</summary>
        public void SetValue(object specific, BoFormItemTypes type, string value)
        {
            switch (type)
            {
                case BoFormItemTypes.it_COMBO_BOX: ((ComboBox)specific).Select(LanguageDictionary.LanguageTransform(value), BoSearchKey.psk_ByValue); break;
                case BoFormItemTypes.it_CHECK_BOX:
                    CheckBox checkBox = (CheckBox)specific;
                    checkBox.Checked = value == checkBox.ValOn;
                    break;
                case BoFormItemTypes.it_STATIC:
                case BoFormItemTypes.it_BUTTON:
                    throw new ScriptErrorException("The value of a " + type + " item cannot be set");
                case default(BoFormItemTypes): ((DataCell)specific).Value = value; break;
                default: ((EditText)specific).Value = value; break;
            }
        }

        /// <summary>
        /// Clicks the grid row of the command's Row, or else each row whose cell in the column
        /// holds CondValue; the row clicked becomes current.
        /// </summary>
        private void ClickGridColumnOrRow(BXTestScriptClickField cmd, TXTestCommandContext tcc, BoCellClickType ct)
        {
            int modifier = getClickModifier(cmd);
            if (tcc.GridDataCell != null)
            {
                tcc.GridColumn.Click(tcc.Row - 1, ct == BoCellClickType.ct_Double, modifier);
            }
            else if (!IsEmpty(cmd.CondValue))
            {
                DataCells cells = tcc.GridDataColumn.Cells;
                for (int gridRow = 0; gridRow < tcc.GridDataTable.Rows.Count; gridRow++)
                {
                    if (ToValueString(cells.Item(gridRow).Value) == cmd.CondValue)
                    {
                        tcc.GridColumn.Click(gridRow, ct == BoCellClickType.ct_Double, modifier);
                        tcc.Row = gridRow + 1;
                    }
                }
                if (tcc.Row < 1)
                    throw new CheckpointFailureException("No grid row holds " + cmd.CondValue + " " + tcc);
            }
            else
            {
                throw new ScriptErrorException("Clicking a grid column needs a Row or a CondValue " + tcc);
            }
            CurrentRows[tcc.QualifiedItemID] = tcc.Row;
        }
    }

    /// <summary>The date object scripts' expressions reach as "now".</summary>
    public class TxDate
    {
    }

    /// <summary>The helper object scripts' expressions reach as "library".</summary>
    public class ExpressionLibrary
    {
    }
}
