/*
 * Hands an update request to the Advance Steel application object found by the base class through
 * the Running Object Table, with the model name, document name, run name and template key and
 * location taken from the same request.
 */
using DSCROOTSCOMLib;

 

namespace Autodesk.AdvanceSteel.BomViewer
{
   internal class AstBomKernelROTConnection : AstKernelROTConnection, IAstBomKernelIPCConnection
   {
      public AstBomKernelROTConnection(int kernelProcessId) : base(kernelProcessId)
      {
      }

      //{AstBomKernelIPCConnection members

      public void Send(ref UpdReqDerivedObject updDerivedObject)
      {
         if (isConnected())
         {
            string fullModelName = updDerivedObject.FullModelName;
            string relativeDocName = updDerivedObject.RelativeDocName;
            string scheduleRunName = updDerivedObject.TemplateRunName;
            int templateKey = updDerivedObject.TemplateKey;
            int templateLocation = updDerivedObject.TemplateLocation;
            // The cast through object makes the runtime query the COM object for the automation
            // interface.
            m_asApp.CreateUpdForExternalBom(fullModelName, relativeDocName, scheduleRunName, templateKey, templateLocation, (AstSTEELAUTOMATIONLib.IUpdReqDerivedObject)(object)updDerivedObject);
         }
      }
   }
}
