// Stand-in for the label printer's device: what is "printed" is written as files to this folder,
// SP_PRINTER_OUTPUT or else SimplePackingPrinter in the temp folder.
using System;
using System.IO;

public static class PrinterOutput
{
    public static string Directory
        => System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("SP_PRINTER_OUTPUT")
            ?? Path.Combine(Path.GetTempPath(), "SimplePackingPrinter")).FullName;
}
