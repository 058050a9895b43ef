// Stand-in for DevExpress reports (DevExpress.XtraReports.UI): a report is a title, columns over the
// properties of its data source's rows, and parameters. Its layout file is the XML that SaveLayout
// writes and FromFile reads. The preview is a plain window showing the rows; printing writes the
// report as text into the printer stand-in's output folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DevExpress.XtraReports.UI
{
    public class ReportColumn
    {
        public string Caption { get; set; }
        public string Field { get; set; }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }

    /// <summary>
    /// What a layout file holds.
    /// </summary>
    [XmlRoot("Report")]
    public class ReportLayout
    {
        public string Title { get; set; }
        public List<ReportColumn> Columns { get; set; }
        public List<string> Parameters { get; set; }
    }

    public class XtraReport : Component
    {
        public string Title { get; set; }
        public List<ReportColumn> Columns { get; set; } = new List<ReportColumn>();
        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public object DataSource { get; set; }

        public void SaveLayout(string fileName)
        {
            using var stream = File.Create(fileName);
            new XmlSerializer(typeof(ReportLayout)).Serialize(stream, new ReportLayout { Title = Title, Columns = Columns, Parameters = Parameters.Select(p => p.Name).ToList() });
        }

        public static XtraReport FromFile(string path, bool loadState)
        {
            using var stream = File.OpenRead(path);
            var layout = (ReportLayout)new XmlSerializer(typeof(ReportLayout)).Deserialize(stream);
            var report = new XtraReport { Title = layout.Title, Columns = layout.Columns ?? new List<ReportColumn>() };
            report.Parameters.AddRange((layout.Parameters ?? new List<string>()).Select(name => new Parameter { Name = name }));
            return report;
        }

        /// <summary>
        /// The title, the parameters and a row per data row, as text.
        /// </summary>
        internal IEnumerable<string[]> Rows()
            => (DataSource as IEnumerable ?? new object[0]).Cast<object>()
                .Select(row => Columns.Select(c => Convert.ToString(row.GetType().GetProperty(c.Field)?.GetValue(row))).ToArray());

        internal string ToText()
        {
            var text = new StringBuilder().AppendLine(Title);
            foreach (var parameter in Parameters.Where(p => p.Value != null))
                text.AppendLine($"{parameter.Name}: {parameter.Value}");
            text.AppendLine(string.Join("\t", Columns.Select(c => c.Caption)));
            foreach (var row in Rows())
                text.AppendLine(string.Join("\t", row));
            return text.ToString();
        }
    }

    public class ReportPrintTool : IDisposable
    {
        private readonly XtraReport _report;

        public ReportPrintTool(XtraReport report, bool createDocument)
        {
            _report = report;
        }

        public void ShowPreviewDialog()
        {
            using var form = new Form { Text = _report.Title, Size = new Size(900, 500), StartPosition = FormStartPosition.CenterScreen };
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
            foreach (var column in _report.Columns)
                grid.Columns.Add(column.Field, column.Caption);
            foreach (var row in _report.Rows())
                grid.Rows.Add(row);
            var header = new Label
            {
                Dock = DockStyle.Top, Height = 60, Font = new Font(form.Font.FontFamily, 11),
                Text = _report.Title + Environment.NewLine + string.Join("   ", _report.Parameters.Where(p => p.Value != null).Select(p => $"{p.Name}: {p.Value}"))
            };
            form.Controls.Add(grid);
            form.Controls.Add(header);
            form.ShowDialog();
        }

        /// <summary>
        /// Writes the report as text to the printer stand-in's output folder; gives the file.
        /// </summary>
        public string Print()
        {
            var file = Path.Combine(PrinterOutput.Directory, $"{DateTime.Now:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.txt");
            File.WriteAllText(file, _report.ToText());
            return file;
        }

        public void Dispose()
        {
        }
    }
}
