/*
 * Opaque value types sized to match native C++ objects; the StructLayout Size, not the single
 * private field, sets how many bytes each one occupies.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 1160)]
[UnsafeValueType]
internal struct ASSettings
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 1160)]
[UnsafeValueType]
internal struct ASSettingsMgd
{
    private long m_data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct NativeValue32
{
    private long m_data;
}
