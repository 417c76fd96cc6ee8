/*
 * Opaque 16-byte native proxy that AssertProxy reaches through its singleton instance.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Autodesk.AdvanceSteel.DevUtilities;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct AssertNative2MgdProxy
{
    private long m_data;
}
