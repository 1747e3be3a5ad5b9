/*
 * Runs dpinst.exe from this program's base directory with no window, waits for it to exit, and
 * returns 0 for seven listed exit codes; any other code is printed and returned after a line of
 * input is read.
 */
using System;
using System.Diagnostics;

namespace start_dpinst
{
    class Program
    {
        static int Main(string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo();
            start.RedirectStandardError = true;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            // The path is built from the application base directory, so it does not depend on the
            // current working directory.
            start.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\dpinst.exe";
            start.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                Process process = Process.Start(start);
                process.WaitForExit();
                if (process.ExitCode == 0x100 || process.ExitCode == 0x200 || process.ExitCode == 1 || process.ExitCode == 2)
                    return 0;
                else if (process.ExitCode == 0x40000001 || process.ExitCode == 0x40000002 || process.ExitCode == 0x40000201)
                {
                    return 0;
                }
                else
                {
                    // Blocks at ReadLine until input arrives, so the code stays visible.
                    Console.WriteLine(process.ExitCode);
                    Console.ReadLine();
                    return process.ExitCode;
                }
            }
            catch
            {
                // A failure to start or wait returns 0x100.
                return 0x100;
            }
        }
    }
}
