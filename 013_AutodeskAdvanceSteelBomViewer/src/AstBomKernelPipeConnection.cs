/*
 * Turns a derived-object update request into plain arrays and streams them over the inherited pipe
 * connection. Send runs only when the pipe is connected: it calls getUsedObjsAndTokens to copy the
 * used objects, their tokens, their geometry flags and the selection handles, then
 * writeUsedObjsAndTokensToPipe writes them in a fixed order and flushes.
 */
using DSCROOTSCOMLib;
using Autodesk.AdvanceSteel.DotNetRoots;


namespace Autodesk.AdvanceSteel.BomViewer
{
   // PIPE
   internal class AstBomKernelPipeConnection : AstKernelPipeConnection, IAstBomKernelIPCConnection
   {
      public AstBomKernelPipeConnection(string pipeName) : base(pipeName)
      {         
      }

      //{ AstBomKernelNamedPipeConnection members

      public void Send(ref UpdReqDerivedObject updDerivedObject)
      {
         // When the pipe is not connected, nothing is extracted or written and the request is
         // dropped without an error.
         if (isConnected())
         {
            string[] usedObjects;
            string[][] tokens;
            int[] geometryTokensUsed;
            string[] selectionHandles;
            getUsedObjsAndTokens(ref updDerivedObject, out usedObjects, out tokens, out geometryTokensUsed, out selectionHandles);
            writeUsedObjsAndTokensToPipe(ref usedObjects, ref tokens, ref geometryTokensUsed, ref selectionHandles);
         }
      }

      /// <summary>
      /// Reads only the request object, which is why it can be static; every output array is
      /// indexed by used-object position and sized by UsedObjLength.
      /// </summary>
      public static void getUsedObjsAndTokens(ref UpdReqDerivedObject updDerivedObject, out string[] usedObjects, out string[][] tokens, out int[] geometryTokensUsed, out string[] selectionHandles) 
      {
         int nUsedObjectLength =  updDerivedObject.UsedObjLength;
         usedObjects = new string[nUsedObjectLength];
         tokens = new string[nUsedObjectLength][];
         geometryTokensUsed = new int[nUsedObjectLength];

         for (int i = 0; i < nUsedObjectLength; i++)
         {
            UpdReqUsedObj usedObj = updDerivedObject.get_UsedObj(i);
            // A null used object leaves slot i null in usedObjects and tokens and 0 in
            // geometryTokensUsed, so all three arrays keep the same length.
            if (null != usedObj)
            {
               string objectId = usedObj.ObjectId;
               {
                  int j = 0;
                  int tokensLength = 0;
                  tokensLength = usedObj.TokensLength;
                  string[] toks = new string[tokensLength];
                  for (j = 0; j < tokensLength; j++)
                  {
                     string token = usedObj.get_token(j);
                     toks[j] = token;
                  }

                  tokens[i] = toks;
               }
               usedObjects[i] = objectId;
               geometryTokensUsed[i] = usedObj.HasGeometryTokens;
            }
         }

         //{ update report markers
         nUsedObjectLength = updDerivedObject.SelectionLength;
         // Selection handles get their own count from SelectionLength, independent of the
         // used-object count.
         selectionHandles = new string[nUsedObjectLength];
         for (int i = 0; i < nUsedObjectLength; i++)
         {
            selectionHandles[i] =  updDerivedObject.get_SelectionObj(i);
         }
         //} update report markers
      }

      // it's assumed that the connection is established 
      protected void writeUsedObjsAndTokensToPipe(ref string[] usedObjects, ref string[][] tokens, ref int[] geometryTokensUsed, ref string[] selectionHandles)
      {
         int nUsedObjectLength = usedObjects.Length;
         // Wire order, for example one object "A" with tokens "t1","t2", flag 1 and one handle
         // "h": 1, "A", 2, "t1", "t2", 1, then 1, "h".
         bool bWriteSucceeded = m_pipe.Write(nUsedObjectLength);
         if (bWriteSucceeded)
         {
            for (int i = 0; i < nUsedObjectLength; i++)
            {
               string objectId = usedObjects[i];
               bWriteSucceeded = m_pipe.Write(objectId);

               {
                  int j = 0;
                  int tokensLength = 0;
                  // A null token array is written as a count of 0, so the reader expects no tokens
                  // for that object.
                  tokensLength = (null != tokens[i]) ? tokens[i].Length : 0;
                  bWriteSucceeded = m_pipe.Write(tokensLength);

                  for (j = 0; j < tokensLength; j++)
                  {
                     string token = tokens[i][j];
                     bWriteSucceeded = m_pipe.Write(token);
                  }
               }
               bWriteSucceeded = m_pipe.Write(geometryTokensUsed[i]);
            }

            // The selection section is written only if the last write above reported success.
            if (bWriteSucceeded)
            {
               //{ update report markers
               nUsedObjectLength = selectionHandles.Length;
               bWriteSucceeded = m_pipe.Write(nUsedObjectLength);
               if (bWriteSucceeded)
               {
                  for (int i = 0; i < nUsedObjectLength; i++)
                  {
                     string markerHandle = selectionHandles[i]; 
                     bWriteSucceeded = m_pipe.Write(markerHandle);
                  }
               }
               //} update report markers
            }
         }
         // Runs whether or not the writes succeeded, so anything already buffered is pushed to the
         // pipe.
         m_pipe.FlushBuffers();
      }
   }
}
