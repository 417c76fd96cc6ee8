/*
 * Declares fixed-size opaque value types that reserve blocks of native memory of given byte counts
 * for code that works with native C++ classes. Each struct holds one private field and relies on
 * StructLayout's Size to set its full length, so managed code can embed, copy or point to these
 * blocks without seeing any member. Some of them are the pointee types of the native pointers held
 * by the proxy classes in MgdRuleProxy.cs.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves 28 bytes while the long field covers only the first eight. The field type decides
/// alignment, so this block can align more strictly than NativeBlock28B, which has the same Size.
/// Changing Size changes the layout of everything that embeds the block.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock28A
{
	/// <summary>
	/// Nothing in these types reads _storage. The bytes after it, up to Size, have no name and can
	/// be reached only through a pointer.
	/// </summary>
	private long _storage;
}
/// <summary>
/// Sizes need not be multiples of the field width, as 31 here shows. Take the byte count from
/// sizeof at run time rather than deriving it from the field type.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 31)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock31
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 32)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock32
{
	private long _storage;
}
/// <summary>
/// At 180 bytes this is the largest block declared. Like every NativeBlock with a long field, it
/// carries UnsafeValueType, which marks it for buffer-overrun guarding when it sits on the stack.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 180)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock180
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 33)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock33
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 35)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock35
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock36A
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock37
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 38)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock38
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock40
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 45)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock45
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock47
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 55)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock55
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 58)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock58
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 74)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock74
{
	private long _storage;
}
/// <summary>
/// The int-backed blocks carry no UnsafeValueType. NativeBlock12A and NativeBlock12B are declared
/// identically but stay distinct types, so one cannot be passed where the other is expected.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeBlock12A
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeBlock20
{
	private int _storage;
}
/// <summary>
/// This has the same 28-byte Size as NativeBlock28A but an int field, so its alignment can be
/// looser. The two types are not interchangeable.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeBlock28B
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct NativeBlock36B
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 60)]
[NativeCppClass]
internal struct NativeBlock60
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass]
internal struct NativeBlock68
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeBlock12B
{
	private int _storage;
}
/// <summary>
/// Like the types below it, this is a 4- or 8-byte opaque block without UnsafeValueType. Its Size
/// equals the width of its single field, so no unnamed bytes follow _storage.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ASMgdRuleLoader
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HKEY__
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HRSRC__
{
	private int _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAstObject
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAstObjectsArr
{
	private long _storage;
}
/// <summary>
/// This is the type ASIUIProxy._pUI points to, and that pointer field can only be declared because
/// this is an unmanaged struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAstUI
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICS3d
{
	private long _storage;
}
/// <summary>
/// This is the pointee of ASIClassFilterProxy._filter.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IClassFilter
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IConvertFiler
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long _storage;
}
/// <summary>
/// This is the pointee of ASIFilerProxy._filer. It is a different type from the Autodesk IFiler
/// interface that the proxy implements.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IFiler
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IFilerItem
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IGlobalInterfaceTable
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IJoint
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMgdRuleLoader
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IPoint3d
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IPoint3dArray
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IPropertySheetData
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IRegistrarBase
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IRule
{
	private long _storage;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IRuleExportFiler
{
	private long _storage;
}
