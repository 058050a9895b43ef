// Stand-in for the maker's label printer and its renderer (a device and a renderer): it draws the
// template's items into a bitmap and "prints" by writing PNG files to PrinterOutput.Directory. A PDF
// printer's document is written as one PNG a page. Compiled into SimplePackingDesktop, since it takes
// the font service.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.Label;
using Common.Labels;
using SimplePacking.Model.Common.Services.Font;

public class Printer : IDisposable
{
    private readonly IFontService _fontService;
    private Bitmap _last;
    private List<Bitmap> _pdfPages;

    public Printer(IFontService fontService)
    {
        _fontService = fontService;
    }

    /// <summary>
    /// The value of the last printed label's marking-code barcode.
    /// </summary>
    public string GetLastDataMatrixValue { get; private set; }

    public bool HasOpenPdfDocument => _pdfPages != null;

    public void ClearLastDataMatrixValue() => GetLastDataMatrixValue = null;

    /// <summary>
    /// Prints the copies; gives the file of the last one.
    /// </summary>
    public Task<string> PrintAsync(LabelTemplate2024 labelTemplate, int labelCount)
    {
        _last = RenderLabel(labelTemplate);
        GetLastDataMatrixValue = labelTemplate.Items.OfType<BarcodeLabel>()
            .LastOrDefault(b => b.Formula != null && (b.Formula.Contains("CRPTGET") || b.Formula.Contains("NEXTMC")))?.Value;
        string file = null;
        for (var i = 0; i < labelCount; i++)
            file = Write(_last, "label");
        return Task.FromResult(file);
    }

    public Task RepeatLast()
    {
        if (_last != null)
            Write(_last, "label");
        return Task.CompletedTask;
    }

    public Task StartPdfDocumentAsync(LabelTemplate2024 labelTemplate)
    {
        _pdfPages = new List<Bitmap>();
        return Task.CompletedTask;
    }

    public Task PrintPdfPageAsync(LabelTemplate2024 labelTemplate, Bitmap bitmap)
    {
        _pdfPages.Add(bitmap ?? RenderLabel(labelTemplate));
        return Task.CompletedTask;
    }

    public Task EndPdfDocumentAsync()
    {
        var name = "document-" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
        for (var i = 0; i < _pdfPages.Count; i++)
            _pdfPages[i].Save(Path.Combine(PrinterOutput.Directory, $"{name}-page-{i + 1}.png"), ImageFormat.Png);
        _pdfPages = null;
        return Task.CompletedTask;
    }

    public Task CancelPdfDocumentAsync()
    {
        _pdfPages = null;
        return Task.CompletedTask;
    }

    public string GetPrinterId(LabelTemplate2024 labelTemplate) => labelTemplate.PrinterName;

    public bool IsPdfPrinter(LabelTemplate2024 labelTemplate) => labelTemplate.PrinterName?.IndexOf("PDF", StringComparison.OrdinalIgnoreCase) >= 0;

    public Bitmap RenderLabel(LabelTemplate2024 labelTemplate)
    {
        var bitmap = new Bitmap(labelTemplate.Width, labelTemplate.Height);
        using var graphics = Graphics.FromImage(bitmap);
        using var font = new Font(_fontService.Fonts.Families.FirstOrDefault() ?? FontFamily.GenericSansSerif, 10);
        graphics.Clear(Color.White);
        foreach (var item in labelTemplate.Items)
        {
            var text = item is BarcodeLabel barcode ? barcode.Value : (item as TextBoxLabel)?.Text;
            if (item is BarcodeLabel)
                graphics.DrawRectangle(Pens.Black, item.X, item.Y, 80, 80);
            graphics.DrawString(text ?? string.Empty, font, Brushes.Black, item.X, item is BarcodeLabel ? item.Y + 82 : item.Y);
        }

        return bitmap;
    }

    public void Dispose() => _last?.Dispose();

    private static string Write(Bitmap bitmap, string name)
    {
        var file = Path.Combine(PrinterOutput.Directory, $"{name}-{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.png");
        bitmap.Save(file, ImageFormat.Png);
        return file;
    }
}
