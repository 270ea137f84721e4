/*
 * Command name and query parameters parsed from a report hyperlink. Parameters is created empty
 * and never replaced.
 */
namespace Quavoria.UP.Reporting.WPF.Tools {
    using System.Collections.Generic;

    public class ViewCommand {
        public ViewCommand() {
            Parameters = new Dictionary<string, string>();
        }

        public string Command { get; set; }

        public Dictionary<string, string> Parameters { get; }
    }
}
