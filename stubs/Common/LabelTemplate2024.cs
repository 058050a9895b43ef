// Stand-in for the maker's legacy Common library: a label template and the items placed on it.
using System.Collections.Generic;

namespace Common.Labels
{
    public abstract class LabelItem
    {
        public string Formula { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class TextBoxLabel : LabelItem
    {
        public string Text { get; set; }
    }

    public class BarcodeLabel : LabelItem
    {
        public string Value { get; set; }
        public bool IsUsedForAggregation { get; set; }
    }
}

namespace Common.Label
{
    public class LabelTemplate2024
    {
        public List<Common.Labels.LabelItem> Items { get; set; } = new List<Common.Labels.LabelItem>();
        public string PrinterName { get; set; }
        public int Width { get; set; } = 400;
        public int Height { get; set; } = 300;
    }
}
