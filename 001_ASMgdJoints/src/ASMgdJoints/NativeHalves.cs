using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using HostStandIn;

/// <summary>
/// Native rule proxy that owns a managed rule for the joint framework; managed code only holds it by
/// pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
[UnsafeValueType]
internal struct MgdRuleProxy
{
	private long _storage;
}

namespace ASMgdJoints
{
    // The halves of the proxies that reach their native objects. The global structs IFiler, IRule, ...
    // hide the host interfaces of the same names, so those are written in full here.

    internal partial class ASIClassFilterProxy
    {
        /// <summary>Takes over one reference to the native filter; Dispose releases it.</summary>
        unsafe public ASIClassFilterProxy(IClassFilter* filter)
        {
            _filter = filter;
        }

        unsafe ClassTypeFilter Native => NativePointers.Get<ClassTypeFilter>((IntPtr)_filter);

        public void Reset()
        {
            Native.Reset();
            GC.KeepAlive(this);
        }

        public void AppendAcceptedBaseClass(FilerObject.eObjectType type)
        {
            Native.AppendAcceptedBaseClass(type);
            GC.KeepAlive(this);
        }

        public void AppendRejectedBaseClass(FilerObject.eObjectType type)
        {
            Native.AppendRejectedBaseClass(type);
            GC.KeepAlive(this);
        }

        private unsafe void wc()
        {
            if (_filter != null)
            {
                NativePointers.Release((IntPtr)_filter);
                _filter = null;
            }
        }
    }

    internal partial class ASIFilerProxy : IDisposable
    {
        /// <summary>Takes over one reference to the native filer; Dispose releases it.</summary>
        unsafe public ASIFilerProxy(IFiler* filer)
        {
            _filer = filer;
        }

        unsafe NativeFiler Native => NativePointers.Get<NativeFiler>((IntPtr)_filer);

        public void WriteVersion(int version)
        {
            Native.WriteVersion(version);
            GC.KeepAlive(this);
        }

        public void WriteItem(object item, string name)
        {
            Native.WriteItem(item, name);
            GC.KeepAlive(this);
        }

        public int ReadVersion()
        {
            int version = Native.ReadVersion();
            GC.KeepAlive(this);
            return version;
        }

        public object ReadItem(string name)
        {
            object item = Native.ReadItem(name);
            GC.KeepAlive(this);
            return item;
        }

        private unsafe void wg()
        {
            if (_filer != null)
            {
                NativePointers.Release((IntPtr)_filer);
                _filer = null;
            }
        }
    }

    internal partial class ASIUIProxy
    {
        ASIClassFilterProxy _classFilter;

        /// <summary>Takes over one reference to the native UI; Dispose releases it.</summary>
        unsafe public ASIUIProxy(IAstUI* pUI)
        {
            _pUI = pUI;
        }

        unsafe NativeUI Native => NativePointers.Get<NativeUI>((IntPtr)_pUI);

        /// <summary>The class filter of the native UI, which its object prompts apply.</summary>
        public unsafe Autodesk.AdvanceSteel.ConstructionTypes.IClassTypeFilter ClassFilter
        {
            get
            {
                if (_classFilter == null)
                    _classFilter = new ASIClassFilterProxy((IClassFilter*)NativePointers.AddRef(Native.ClassFilter));
                GC.KeepAlive(this);
                return _classFilter;
            }
        }

        /// <summary>Prompts for one object; null when nothing was picked.</summary>
        public FilerObject AcquireSingleObjectWithPoint(int promptId, out eUIErrorCodes errorCode, out Point3d pickedPoint)
        {
            ObjectId id = Native.AcquireSingleObjectWithPoint(promptId, out errorCode, out pickedPoint);
            GC.KeepAlive(this);
            return errorCode == eUIErrorCodes.kUINoError ? DatabaseManager.Open(id) : null;
        }

        private unsafe void wr()
        {
            if (_classFilter != null)
            {
                _classFilter.Dispose();
                _classFilter = null;
            }
            if (_pUI != null)
            {
                NativePointers.Release((IntPtr)_pUI);
                _pUI = null;
            }
        }
    }

    internal partial class ExtensionApp
    {
        /// <summary>Nothing to set up: the joint framework creates the rule bridge's objects as it needs them.</summary>
        public virtual void Initialize()
        {
        }
    }
}
