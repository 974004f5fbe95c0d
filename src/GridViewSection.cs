/*
 * Turns chosen columns of a grid view into a single table section for the table writer. It first
 * builds an empty DataTable whose columns mirror the chosen grid columns, in the order of the
 * index list. It then passes every grid row to the report with that same list, so cell order
 * matches column order.
 */
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

internal class GridViewSection : PdfTableWriter
{
    private DataGridView grid;

    private List<int> columnIndices;

    internal GridViewSection(PdfPage page, double y, DataGridView gridView, List<int> indices, IndexPrinter indexPrinter)
        : base(indexPrinter, page, y)
    {
        grid = gridView;
        columnIndices = indices;
    }

    protected override List<PdfTableReport> CreateSections()
    {
        return new List<PdfTableReport>
    {
        CreateTable()
    };
    }

    private PdfTableReport CreateTable()
    {
        PdfTableReport @object = new PdfTableReport(CreateDataTable());
        AddRows(@object);
        return @object;
    }

    /// <summary>
    /// A column with no ValueType is typed as string. Columns are keyed by the grid column's Name,
    /// so two chosen columns with the same Name make DataTable.Columns.Add throw.
    /// </summary>
    private DataTable CreateDataTable()
    {
        DataGridViewColumn column;
        DataTable dataTable = new DataTable();
        for (int i = 0; i < columnIndices.Count; i++)
        {
            column = grid.Columns[columnIndices[i]];
            if (column.ValueType == null)
            {
                dataTable.Columns.Add(column.Name, typeof(string));
            }
            else
            {
                dataTable.Columns.Add(column.Name, column.ValueType);
            }
            dataTable.Columns[column.Name].Caption = column.HeaderText;
        }
        return dataTable;
    }

    private void AddRows(PdfTableReport table)
    {
        foreach (DataGridViewRow row in grid.Rows)
        {
            table.AddGridRow(row, columnIndices);
        }
    }
}
