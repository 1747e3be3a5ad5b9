using System;
using System.Collections.Generic;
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

        public static byte[] Zip(IDictionary<string, object> entries)
        {
            var memory = new MemoryStream();
            using (var zip = new ZipOutputStream(memory))
            {
                zip.IsStreamOwner = false;
                foreach (var entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    byte[] data = entry.Value as byte[] ?? Encoding.UTF8.GetBytes((string)entry.Value);
                    zip.Write(data, 0, data.Length);
                    zip.CloseEntry();
                }
            }
            return memory.ToArray();
        }

        /// <summary>
        /// Writes a zip of the entries (string: text, byte[]: bytes) to a new file and returns its path.
        /// </summary>
        public static string WriteZip(string fileName, IDictionary<string, object> entries)
        {
            string path = Path.Combine(NewFolder(), fileName);
            File.WriteAllBytes(path, Zip(entries));
            return path;
        }
    }
}
