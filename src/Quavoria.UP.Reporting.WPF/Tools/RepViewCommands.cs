namespace Quavoria.UP.Reporting.WPF.Tools {
    /// <summary>
    /// Command names of report hyperlinks, as ViewCommand.Command holds them (the link path
    /// without slashes), so they can be used as case labels.
    /// </summary>
    public static class RepViewCommands {
        public const string ShowSvAsTable = "ShowSvAsTable";
    }

    /// <summary>
    /// Command names the time history report passes on to its sub-controls.
    /// </summary>
    public static class eViewCommand {
        public const string None = "None";
        public const string Refresh = "Refresh";
        public const string ShowAll = "ShowAll";
    }
}
