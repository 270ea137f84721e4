using Quavoria.UP.Client.WPF.Models;

namespace Quavoria.UP.Client.WPF.Version
{
    /// <summary>
    /// Version of this client, as major.minor.build of the assembly; the new features list and
    /// the version stored in the application configuration use the same three parts.
    /// </summary>
    public static class WebPalVersion
    {
        public static System.Version This { get; } = new System.Version(CoreAssembly.Version.Major, CoreAssembly.Version.Minor, CoreAssembly.Version.Build);
    }
}
