// Stand-in for the Windows driver package installer dpinst.exe, which this machine lacks.
// It does an installer's part in its plainest form: it counts the .inf driver packages in its
// own folder, "installs" each, and exits with dpinst's code for that outcome: the number of
// installed packages in the low byte.
using System;
using System.IO;

namespace dpinst
{
    class Program
    {
        static int Main(string[] args)
        {
            int packages = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.inf").Length;
            Console.WriteLine("dpinst stand-in: " + packages + " driver package(s)");
            return packages;
        }
    }
}
