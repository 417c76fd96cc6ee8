using Autodesk.AdvanceSteel.DotNetRoots;
namespace Autodesk.AdvanceSteel.BomViewer
{
   // initially we have conection throut ROT and reporting kernel process provided the process id,
   // exactly the way AstOrfRPC handles
   // but if run a unit test it fails, the process id is not the one it expect.
   // So share info througth the named pipes.
   internal interface IAstBomKernelIPCConnection : IAstKenelIPCConnection
   {
      /// <summary>
      /// Implementations send nothing while disconnected.
      /// </summary>
      void Send(ref DSCROOTSCOMLib.UpdReqDerivedObject updDerivedObject);
   }
}
