/*
 * Opaque 24-byte native assert object; AssertProxy converts its own mode enum to this one by
 * numeric cast, so the member order of the two enums must match.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct AstAssertImpl
{
    public enum eOperationMode
    {
        kAssertDisabled,
        kAssertToVSOutput,
        kAssertToExtHandler
    }

    private long m_data;
}
