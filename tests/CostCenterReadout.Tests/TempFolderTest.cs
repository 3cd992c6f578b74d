using System;
using System.IO;

namespace CostCenterReadout.Tests
{
    /// <summary>
    /// Gives each test an empty temporary folder and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "ccr-" + Guid.NewGuid().ToString("N"));

        protected TempFolderTest()
        {
            Directory.CreateDirectory(Root);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        protected static string WriteFile(string folder, string name, params string[] lines)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// A Hierarchie.hif holding the given settings and one cost center.
        /// </summary>
        protected static string Hif(string settings)
        {
            return "<hierarchie>" + settings + "<hier_node><descri>Verwaltung</descri><key_cost>100</key_cost></hier_node></hierarchie>";
        }
    }
}
