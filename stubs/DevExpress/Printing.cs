// Stand-in for DevExpress printing and export (DevExpress.XtraPrinting): a link over a grid builds a
// document of the grid's columns and rows as shown, and its xlsx export hands on to ClosedXML.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using ClosedXML.Excel;
using DevExpress.XtraGrid;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystem : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class PrintableComponentLink
    {
        private (IReadOnlyList<string> Captions, IReadOnlyList<IReadOnlyList<object>> Rows)? _document;

        public PrintableComponentLink(PrintingSystem printingSystem)
        {
        }

        public object Component { get; set; }
        public bool Landscape { get; set; }
        public PaperKind PaperKind { get; set; }

        public void CreateDocument(bool buildForInstantPreview)
        {
            _document = ((GridControl)Component).Snapshot();
        }

        public void ExportToXlsx(string filePath)
        {
            if (_document == null)
                CreateDocument(false);
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add("Sheet1");
                var (captions, rows) = _document.Value;
                for (var c = 0; c < captions.Count; c++)
                    sheet.Cell(1, c + 1).SetValue(captions[c]);
                // Text stays text (SetValue takes no guess at a number or date in it); numbers and flags as they are.
                for (var r = 0; r < rows.Count; r++)
                    for (var c = 0; c < rows[r].Count; c++)
                    {
                        if (rows[r][c] is string text)
                            sheet.Cell(r + 2, c + 1).SetValue(text);
                        else
                            sheet.Cell(r + 2, c + 1).Value = rows[r][c];
                    }
                sheet.Columns().AdjustToContents();
                workbook.SaveAs(filePath);
            }
        }
    }
}
