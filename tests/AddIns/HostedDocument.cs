using System;
using System.IO;
using HostStandIn;
using Xunit;

namespace SteelAddOns.Tests.AddIns
{
    /// <summary>The host stand-in serves one document a process, so the tests that load one run one at a time.</summary>
    [CollectionDefinition("HostedDocument", DisableParallelization = true)]
    public class HostedDocumentCollection
    {
    }

    internal static class HostedDocument
    {
        /// <summary>Writes the input files into a new folder and opens the document; returns the folder.</summary>
        public static string Open(string document, params (string Name, string Text)[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "addins-" + Guid.NewGuid().ToString("N"));
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file.Name)));
                File.WriteAllText(Path.Combine(dir, file.Name), file.Text);
            }
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "document.xml"), document);
            ServedDocument.Load(Path.Combine(dir, "document.xml"));
            HostLog.Requests.Clear();
            return dir;
        }
    }
}
