// Stand-in for the maker's legacy Common library: the project of the label editor. Load reads the
// plainest file that carries what the callers read: a DataSet XML (with schema) holding the tables
// Products (Name, GTIN, Selected), Variables (Name, Type, Value) and Settings (BoxEnabled,
// ContainerEnabled).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Common
{
    public class Project
    {
        public DataSet DataSet { get; private set; } = new DataSet("Project");

        public DataRow SelectedProduct { get; set; }

        public List<Variable> UserRequestVariables { get; } = new List<Variable>();

        public ProjectSettings ProjectSettings { get; } = new ProjectSettings();

        public void Load(string path)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(path, XmlReadMode.ReadSchema);
            var products = dataSet.Tables["Products"] ?? throw new InvalidOperationException("Project has no Products table");
            DataSet = dataSet;
            SelectedProduct = products.Rows.Cast<DataRow>()
                .FirstOrDefault(r => products.Columns.Contains("Selected") && r["Selected"] is bool selected && selected)
                ?? products.Rows.Cast<DataRow>().FirstOrDefault();

            UserRequestVariables.Clear();
            var variables = dataSet.Tables["Variables"];
            if (variables != null)
            {
                foreach (DataRow row in variables.Rows)
                {
                    UserRequestVariables.Add(new Variable { Name = (string)row["Name"], Value = ParseValue(row["Type"] as string, row["Value"] as string) });
                }
            }

            var settings = dataSet.Tables["Settings"];
            if (settings != null && settings.Rows.Count > 0)
            {
                ProjectSettings.BoxEnabled = Convert.ToBoolean(settings.Rows[0]["BoxEnabled"]);
                ProjectSettings.ContainerEnabled = Convert.ToBoolean(settings.Rows[0]["ContainerEnabled"]);
            }
        }

        public string GetCurrentGtin() => SelectedProduct?["GTIN"] as string;

        private static object ParseValue(string type, string value)
        {
            if (value == null)
                return null;
            return type == "DateTime" ? DateTime.Parse(value, CultureInfo.InvariantCulture) : (object)value;
        }
    }

    public class ProjectSettings
    {
        public bool BoxEnabled { get; set; } = true;
        public bool ContainerEnabled { get; set; } = true;
    }

    public class Variable
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
