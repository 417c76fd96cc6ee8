/*
 * Serves the host side of the BOM program's creation pipe and decodes one message into UsedObjects
 * and Selection, which ToString formats for printing. Callers run Receive on a background task
 * started before the BOM program, and bound it with a wait timeout.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace BomSample
{
    /// <summary>
    /// The host's end of pipe BOMUPDCREATIONPIPE_&lt;pid&gt;: receives the derived object the BOM
    /// program writes (used objects with their tokens and geometry flag, then the selection).
    /// </summary>
    public class BomHostPipe
    {
        /// <summary>
        /// Receive appends to these lists and never clears them, so a second Receive adds to the
        /// first one's entries.
        /// </summary>
        public List<(string Id, List<string> Tokens, int HasGeometryTokens)> UsedObjects = new List<(string, List<string>, int)>();
        public List<string> Selection = new List<string>();

        /// <summary>Serves the pipe for process pid and reads one derived object; false when nothing arrives.</summary>
        public bool Receive(int pid)
        {
            using (var server = new NamedPipeServerStream("BOMUPDCREATIONPIPE_" + pid, PipeDirection.In))
            {
                // Blocks until the client connects; nothing here times out.
                server.WaitForConnection();
                var reader = new BinaryReader(server, Encoding.Unicode);
                try
                {
                    // Wire format: an Int32 object count, then per object its id, an Int32 token
                    // count, the tokens and an Int32 geometry flag; then an Int32 selection count
                    // and the handles.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string id = ReadString(reader);
                        int tokenCount = reader.ReadInt32();
                        var tokens = new List<string>();
                        for (int j = 0; j < tokenCount; j++) tokens.Add(ReadString(reader));
                        UsedObjects.Add((id, tokens, reader.ReadInt32()));
                    }
                    int selections = reader.ReadInt32();
                    for (int i = 0; i < selections; i++) Selection.Add(ReadString(reader));
                    return true;
                }
                catch (EndOfStreamException)
                {
                    // An early end of stream returns false, leaving whatever objects were already
                    // read in the lists.
                    return false;
                }
            }
        }

        static string ReadString(BinaryReader reader)
        {
            // A string is an Int32 character count followed by UTF-16 bytes, two per character,
            // and a negative count reads as null. For example, 2 followed by four bytes reads B1.
            int length = reader.ReadInt32();
            return length < 0 ? null : Encoding.Unicode.GetString(reader.ReadBytes(length * 2));
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var o in UsedObjects)
                sb.AppendLine("used object " + o.Id + " geometry " + o.HasGeometryTokens + ": " + string.Join(" ", o.Tokens));
            sb.AppendLine("selection: " + string.Join(" ", Selection));
            return sb.ToString();
        }
    }
}
