// Stand-in for ReportParameter of the ReportViewer package (not served here): a named report
// parameter with one value or several.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, params string[] values)
        {
            this.Name = name;
            this.Values = new List<string>(values);
        }

        public string Name { get; private set; }

        public IList<string> Values { get; private set; }
    }
}
