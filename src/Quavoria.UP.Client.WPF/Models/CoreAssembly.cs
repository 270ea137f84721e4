/*
 * Exposes the assembly that contains this class and its version, read once at type initialization.
 */
using System;
using System.Reflection;

namespace Quavoria.UP.Client.WPF.Models
{
    public static class CoreAssembly
    {
        public static readonly Assembly Reference = typeof(CoreAssembly).Assembly;

        public static readonly System.Version Version = Reference.GetName().Version;
    }
}
