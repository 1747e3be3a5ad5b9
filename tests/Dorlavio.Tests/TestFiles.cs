using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Dorlavio.Tests
{
    /// <summary>
    /// Hand-made files for tests: a zip (an image file .sif is one) of named text or byte entries,
    /// and fresh temporary folders.
    /// </summary>
    public static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dorlavio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static byte[] Zip(params (string name, object data)[] entries)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipOutputStream(memory) { IsStreamOwner = false, UseZip64 = UseZip64.Off })
                foreach (var (name, data) in entries)
                {
                    byte[] bytes = data as byte[] ?? Encoding.UTF8.GetBytes((string)data);
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(bytes, 0, bytes.Length);
                }
            return memory.ToArray();
        }
    }
}
