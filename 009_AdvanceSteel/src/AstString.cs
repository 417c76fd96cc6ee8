/*
 * Opaque 64-byte native string; ASServicesMgd.ManagedString turns a pointer to one into a managed
 * string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 64)]
[UnsafeValueType]
public struct AstString
{
    private long m_data;
}
