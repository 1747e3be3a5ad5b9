using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dorlavio.Tests
{
    // start_dpinst runs as the program it is: its own Main in its own process, with the
    // dpinst stand-in (or none) beside it.
    public class StartDpinstTests
    {
        static string Folder(int infFiles, bool withInstaller)
        {
            string dir = Path.Combine(Path.GetTempPath(), "dpinst-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string here = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(here, "start_dpinst.exe"), Path.Combine(dir, "start_dpinst.exe"));
            if (withInstaller)
                File.Copy(Path.Combine(here, "dpinst.exe"), Path.Combine(dir, "dpinst.exe"));
            for (int i = 0; i < infFiles; i++)
                File.WriteAllText(Path.Combine(dir, "driver" + i + ".inf"), "[Version]");
            return dir;
        }

        // Main's own return value, in a domain whose base folder is dir (a process exit code
        // keeps only 8 bits here, so 0x100 would read as 0).
        static int RunMain(string dir)
        {
            var domain = AppDomain.CreateDomain("start_dpinst", null, new AppDomainSetup { ApplicationBase = dir + "/" });
            try { return domain.ExecuteAssembly(Path.Combine(dir, "start_dpinst.exe")); }
            finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void InstalledPackageIsSuccess()
        {
            Assert.Equal(0, RunMain(Folder(1, true)));
        }

        [Fact]
        public void OtherCodeIsPrintedAndReturned()
        {
            string dir = Folder(3, true);
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "start_dpinst.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                process.StandardInput.WriteLine();
                Assert.Equal("3", process.StandardOutput.ReadToEnd().Trim());
                process.WaitForExit();
                Assert.Equal(3, process.ExitCode);
            }
        }

        [Fact]
        public void MissingInstallerGives0x100()
        {
            Assert.Equal(0x100, RunMain(Folder(0, false)));
        }
    }
}
