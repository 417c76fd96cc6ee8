using System;
using System.Globalization;
using AstSTEELAUTOMATIONLib;
using Autodesk.AdvanceSteel.DotNetRoots;

namespace Autodesk.AdvanceSteel.BomViewer
{
   /// <summary>
   /// Finds the host application in the COM running object table by a display name that carries the
   /// host's process id. A non-null m_asApp is what counts as connected.
   /// </summary>
   internal class AstKernelROTConnection : IAstKenelIPCConnection
   {
      public AstKernelROTConnection(int kernelProcessId)
      {
         m_kernelProcessId = kernelProcessId;
      }

      // IAstKernelIPCConnection members
      public bool Connect()
      {
         return getAdvanceSteelApplication();
      }

      public bool isConnected()
      {
         return m_asApp != null;
      }

      public void Disconnect()
      {
         reset();
      }

      //} IAstKernelIPCConnection members

      protected void reset()
      {
         // The process id is cleared as well, so a later Connect looks for the name ending in 0
         // unless a new id is set.
         m_asApp = null;
         m_kernelProcessId = 0;
      }

      // AST side get IAdvanceSteelApplication
      protected bool getAdvanceSteelApplication()
      {
         bool gotAstAdvanceAssociatedDoc = false;
         m_asApp = null;
         // AstORFRPC's code
         // construct abstract name for AdvanceSteel's IPC connection. Note that    
         // the process ID is specified:
         string connectionName = "**AdvanceSteel_IPC**";
         // Invariant culture keeps the digits free of locale formatting, e.g. id 4242 gives
         // "**AdvanceSteel_IPC**4242".
         connectionName += m_kernelProcessId.ToString(CultureInfo.InvariantCulture);
         //}

         //{ MS look up RunningObjectTable (ROT) .net style
         System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
         System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnumerator;
         System.Runtime.InteropServices.ComTypes.IMoniker[] monikerArray = new System.Runtime.InteropServices.ComTypes.IMoniker[1];

         // look up ROT
         rot = Ole32.GetRunningObjectTable(0);
         rot.EnumRunning(out monikerEnumerator);
         monikerEnumerator.Reset();

         // A zero fetched-count pointer is only allowed when one item is asked for per call, hence
         // the one-element array.
         IntPtr pNumFetched = new IntPtr(0);  // MS requires this to be able to call called once per item
         // Next returns 0 while it fetched an item and nonzero once the table is exhausted.
         while (monikerEnumerator.Next(1, monikerArray,pNumFetched) == 0)
         {
            System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx = Ole32.CreateBindCtx(0);
            monikerArray[0].GetDisplayName(bindCtx, null, out string runningObjectName);

            // Exact, case-sensitive match against the whole display name.
            if (runningObjectName == connectionName)
            {
               //{ successfully attached, get reference to COM object          
               object comObject;
               // 0 means success. The loop stops at the first matching name even when the object
               // cannot be fetched or is not an IAdvanceSteelApplication, and false is returned.
               if (0 == rot.GetObject(monikerArray[0], out comObject))
               {
                  m_asApp = comObject as IAdvanceSteelApplication;
               }
               gotAstAdvanceAssociatedDoc = m_asApp != null;
               //} successfully attached, get reference to COM object
               break;
            }
         }

         // RunningObjectTable (ROT) .net style
         //}

         return gotAstAdvanceAssociatedDoc;
      }

      protected IAdvanceSteelApplication m_asApp;
      protected int m_kernelProcessId;
   }
}
