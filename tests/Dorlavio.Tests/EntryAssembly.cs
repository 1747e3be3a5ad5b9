using System;
using System.IO;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a module initializer for the C# compiler; net48 does not define it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Dorlavio.Tests
{
    static class EntryAssembly
    {
        /// <summary>
        /// Runs when the tests are loaded, before any test: ParameterReader writes the version of
        /// Assembly.GetEntryAssembly(), Dorlavio.exe in the program and none in xunit's test
        /// AppDomain, and the data folder (Application.LocalUserAppDataPath) is named after it.
        /// Running an exe's Main in this domain (the dpinst stand-in, which only counts files)
        /// gives the domain an entry assembly, so every test sees the same data folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Give()
        {
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dpinst.exe"));
        }
    }
}
