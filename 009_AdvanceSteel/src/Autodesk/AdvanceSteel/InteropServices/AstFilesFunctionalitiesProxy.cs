/*
 * Opaque native types for file operations, a 16-byte proxy and an 8-byte base, each sized by
 * StructLayout Size.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteel.InteropServices
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct AstFileFunctionalitiesProxy
    {
        private long m_data;
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct AstFileFunctionalitiesBase
{
    private long m_data;
}
