using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Diagnostics;
using Autodesk.AdvanceSteel.AstBomReport;
using DSCROOTSCOMLib;

namespace Autodesk.AdvanceSteel.BomViewer
{
   /// <summary>
   /// Entry point. The first argument picks the mode; results go back to the host over a named pipe
   /// or the running object table.
   /// </summary>
   class Program
   {
      //{ command line options
      const int DRAW_TO_WMF = 1;
      const int CREATE_EXTERNAL_BOM = 2;
      const int EXPORT_TO_EXCEL = 3;
      const int EXPORT_TO_HTML = 4;
      const int EXPORT_TO_TXT = 6;
      private const int SHOW_THE_BOM = 1001;
      //} 

      [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
      private static extern void LoadTypeLibEx(String strTypeLibName, RegKind regKind, [MarshalAs(UnmanagedType.Interface)] out object typeLib);

      /// <summary>
      /// RegKind_None loads the type library without registering it.
      /// </summary>
      enum RegKind
      {
         RegKind_Default = 0,
         RegKind_Register = 1,
         RegKind_None = 2
      }

      /// <summary>
      /// Holds the loaded type library for the rest of the run.
      /// </summary>
      private static object m_typeLib;

      [STAThread]
      static void Main(string[] args)
      {
         // Without this provider, .NET 8 offers only a few encodings, and legacy Windows code
         // pages cannot be looked up.
         System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         Application.SetHighDpiMode(HighDpiMode.DpiUnawareGdiScaled);
         ASSettings.ASSettingsUtils.AddCountrySuffixToPath();
         // The Path is extended before the managed components and the type library load, so DLLs
         // they pull in can be found through it.
         PrepareEnvironment();
         InitializeManageComponents();
         // With PreserveSig false, a failing HRESULT throws a COMException, so the program stops
         // here before DoIt.
         LoadTypeLibEx("AstorMain5.tlb", RegKind.RegKind_None, out m_typeLib);
         DoIt(args);
         UninitializeManageComponents();
      }

      static void InitializeManageComponents() {
         ASServicesMgd.InitializeManagedComponents();
      }
      static void UninitializeManageComponents()
      {
         ASServicesMgd.UninitializeManagedComponents();
      }

      //        Compatible BOM Viewer, which is able to run as both
      //        External one as well as WMF one. Parameter /wmf allows
      //        that tool to run as WMF code, which generates WMF
      //        representation of the current Report. /d used for the designer.

      static void DoIt(string[] args) {
         int nExtractKey = -1 ;
         int nTemplateKey = -1;  
         int templateLocation = 0;
         string fullModelName = "";
         string templateName = "";
         string detailsFullPathName = "";
         bool bCleanup = false;
         bool bAutomaticTests = false;
         bool bAutomaticBomFactory = false;
         string templateRunName = "";
         string derivedRunName = "";

         int kernelProcessId = 0;

         // undocumented parameters:
         // /AutomaticTests means use non-verbose verbose message box with "OK" as 
         //  result, in unattended mode. Otherwise it would get stuck at verbose message box.
         // /Silent can be combined with /wmf /external to prevent BOM Viewer from
         // showing anything at all to the user. Any error condition is handled silently.
         // So user has to check AutoCAD's save request dialog to determine if everything
         // went fine.
         // This last argument overwrite all the others
         parseLastArgument(args, ref bAutomaticTests, ref bAutomaticBomFactory);


         // The /Silent flag is the one passed on as bAutomaticBomFactory.
         AsAccess asAccess = new AsAccess(bAutomaticTests, bAutomaticBomFactory);
         // With fewer than three arguments no mode runs, and the program falls through to the
         // preview below.
         if (args.Length >= 3)
         {

            string cCommandLineOption = args[0];
            templateName = args[1];
            templateRunName = args[2];

            nTemplateKey = findTemplateKey(args);
            templateLocation = findTemplateLocation(args);

            nExtractKey = findExtractKey(args);
            detailsFullPathName = findDetailFullPathName(args);

            kernelProcessId = findParentProcessId(args);

            derivedRunName = findTemplateRunName(args);

            {//Extract Key

               // full model name, which will be passed derived object
               fullModelName = templateName;
               // E.g. template "Tower" and run "Run1" give "Tower\Run1".
               fullModelName += "\\";
               fullModelName += templateRunName;

               if (string.Compare("/wmf", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  // The pipe name carries this helper's own process id, e.g. id 5120 gives
                  // \\.\pipe\BOMUPDCREATIONPIPE_5120, so each instance has its own pipe.
                  IAstBomKernelIPCConnection astBomKernelIPCConnection = new AstBomKernelPipeConnection(@"\\.\pipe\BOMUPDCREATIONPIPE_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
                  astBomKernelIPCConnection.Connect();

                  // flag to do the calc ... 
                  int nCreationFlag = DRAW_TO_WMF;
                  // The picture is created whether or not Connect succeeded; without a connection
                  // nothing is reported back.
                  asAccess.CreateBomAs(nExtractKey, nTemplateKey, (eReportLocation)templateLocation, templateName, templateRunName, ref nCreationFlag, detailsFullPathName, 0, 0);
                  if (astBomKernelIPCConnection.isConnected())
                  {
                     UpdReqDerivedObject updDerivedObject = asAccess.UpdDerivedObject();
                     astBomKernelIPCConnection.Send(ref updDerivedObject);
                     //{ PIPE
                     astBomKernelIPCConnection.Disconnect();
                     //} PIPE
                  }

                  bCleanup = true;
               } 
               else if (string.Compare("/p", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  // names of the template and scheduleRun; Will be passed to design
                  // table creation

                  // nCreationFlag will be updated by CreateBomAs
                  int nCreationFlag = SHOW_THE_BOM ;// show report and updatable reports
                  IAstBomKernelIPCConnection astBomKernelIPCConnection = null;
                  // A details path switches /p to CREATE_EXTERNAL_BOM over the pipe; without one,
                  // the result goes to the host process through the running object table.
                  if (!string.IsNullOrEmpty(detailsFullPathName))
                  {
                     nCreationFlag = CREATE_EXTERNAL_BOM; // runs the creation but we are interested in full path 
                                                          // but we need to keep the same format
                                                          // as the original one
                     astBomKernelIPCConnection = new AstBomKernelPipeConnection(@"\\.\pipe\BOMUPDCREATIONPIPE_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
                     astBomKernelIPCConnection.Connect();


                  }

                  // with nCreationFlag will know what kind of file we into
                  // what do we want to create 
                  asAccess.CreateBomAs(nExtractKey, nTemplateKey, (eReportLocation)templateLocation, templateName, templateRunName, ref nCreationFlag, detailsFullPathName, 0, 0);

                  // Nothing is sent unless CreateBomAs left a saved file path.
                  string cSavedFileFullPath = asAccess.SavedFilePath;
                  {

                     // call with SHOW_THE_BOM on external
                     if (!string.IsNullOrEmpty(cSavedFileFullPath))
                     {
                        UpdReqDerivedObject updDerivedObject = asAccess.UpdDerivedObject();
                        // nCreationFlag is passed by ref, so this test sees the value CreateBomAs
                        // left, not the one set above.
                        if (CREATE_EXTERNAL_BOM == nCreationFlag && null != astBomKernelIPCConnection)
                        {
                           // here we have the full path 
                           if (astBomKernelIPCConnection.isConnected())
                           {
                              astBomKernelIPCConnection.Send(ref updDerivedObject);
                              //{ PIPE
                              astBomKernelIPCConnection.Disconnect();
                              //} PIPE
                           }
                        }
                        else
                        {
                           //{ ROT
                           //AST manages the multiple instances calls myself!
                           astBomKernelIPCConnection = new AstBomKernelROTConnection(kernelProcessId);
                           //}
                           astBomKernelIPCConnection.Connect();
                           if (astBomKernelIPCConnection.isConnected())
                           {

                              // from both the full path could be removed, but after export to excel
                              // we neeed it, or do them here.
                              updDerivedObject.FullModelName = fullModelName;
                              // Only a document under the model's folder yields a nonempty
                              // relative name.
                              updDerivedObject.RelativeDocName = getRelativePathForDerivedDoc(fullModelName, cSavedFileFullPath);
                              updDerivedObject.TemplateRunName = derivedRunName;

                              astBomKernelIPCConnection.Send(ref updDerivedObject);
                              //{ ROT
                              astBomKernelIPCConnection.Disconnect();
                              //} ROT
                           }
                        }
                     }
                  }
                  bCleanup = true;
               } 
               else if (string.Compare("/d", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  // operate as "designer", either addd to the model new or alter the existing customized bom, 
                  int nDesignRetValue = 0;
                  // The designer is reopened while DesignBomAs returns 1. Every pass that saves a
                  // file reports it over a fresh connection.
                  do
                  {
                     int creationFlag = SHOW_THE_BOM; 
                     nDesignRetValue = asAccess.DesignBomAs(nTemplateKey, (eReportLocation)templateLocation, nExtractKey, templateName, templateRunName, ref creationFlag);
                     string savedFileFullPath = asAccess.SavedFilePath;
                     if (! string.IsNullOrEmpty(savedFileFullPath)) 
                     {
                        // The run name chosen in the designer replaces the one from argument 9.
                        derivedRunName = asAccess.TemplateRunName;

                        UpdReqDerivedObject updDerivedObject = asAccess.UpdDerivedObject();
                        // AST manages the multiple instances calls myself!
                        IAstBomKernelIPCConnection astBomKernelIPCConnection = new AstBomKernelROTConnection(kernelProcessId);
                        astBomKernelIPCConnection.Connect();
                        if (astBomKernelIPCConnection.isConnected()) 
                        {
                           // from both the full path could be removed, but after export to excel
                           // we neeed it, or do them here.
                           updDerivedObject.FullModelName = fullModelName;
                           updDerivedObject.RelativeDocName = getRelativePathForDerivedDoc(fullModelName, savedFileFullPath);
                           updDerivedObject.TemplateRunName = derivedRunName;

                           astBomKernelIPCConnection.Send(ref updDerivedObject);
                           
                           astBomKernelIPCConnection.Disconnect();
                        }
                     }
                  }
                  while (1 == nDesignRetValue);

                  bCleanup = true;
               }
               else if (string.Compare("/excel", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  int nCreationFlag = EXPORT_TO_EXCEL;

                  asAccess.CreateBomAs(nExtractKey, nTemplateKey, (eReportLocation)templateLocation, templateName, templateRunName, ref nCreationFlag, detailsFullPathName, 0, 0);

                  bCleanup = true;

               } 
               else if (string.Compare("/html", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  int nCreationFlag = EXPORT_TO_HTML;

                  // Unlike /excel, HTML and text exports ignore the details path.
                  asAccess.CreateBomAs(nExtractKey, nTemplateKey, (eReportLocation)templateLocation, templateName, templateRunName, ref nCreationFlag, "", 0, 0);

                  bCleanup = true;
               } 
               else if (string.Compare("/txt", cCommandLineOption, StringComparison.OrdinalIgnoreCase) == 0)
               {
                  int nCreationFlag = EXPORT_TO_TXT;

                  asAccess.CreateBomAs(nExtractKey, nTemplateKey, (eReportLocation)templateLocation, templateName, templateRunName, ref nCreationFlag, "", 0, 0);
                  bCleanup = true;
               }
            }//Extract Key
         }
         // Modes that ran delete their data source file. An unknown option, or too few arguments,
         // opens the preview instead.
         if (bCleanup) 
         {
            asAccess.DeleteDataSourceFile();
         } 
         else
         {
            // With exactly one argument it names the template. Otherwise templateName keeps its
            // earlier value, which is argument 1 when three or more arguments were given.
            if (1 == args.Length)
            {
               templateName = args[0];  // template key type
            }
            asAccess.PreviewRdf(templateName);
         }
      }

      /// <summary>
      /// Argument 9, or empty when absent.
      /// </summary>
      static string findTemplateRunName(string[] args) 
      {
         if (args.Length > 9)
         {
            return args[9];
         }
         return string.Empty;
      }

      /// <summary>
      /// 0 when absent or not an integer; the running-object lookup then searches for the name
      /// ending in 0.
      /// </summary>
      static int findParentProcessId(string[] args) 
      {
         if (args.Length > 7 && int.TryParse(args[7], out int pid))
         {
            return pid;
         }

         return 0;
      }

      /// <summary>
      /// "-" stands for "no path", which lets later positions still be given.
      /// </summary>
      static string findDetailFullPathName(string[] args) 
      {
         string fullPath = string.Empty;
         if ((args.Length > 6) && (args[6] != "-"))
         {
            fullPath = args[6];
         }
         return fullPath;
      }

      /// <summary>
      /// Only 0, 1 or 2 are accepted, since the value is cast to eReportLocation; anything else
      /// becomes 0.
      /// </summary>
      static int findTemplateLocation(string[] args) 
      {
         if ((args.Length > 4) && int.TryParse(args[4], out int location) && (location >= 0) && (location <= 2))
         {
            return location;
         }

         return 0;
      }

      static int findExtractKey(string[] args) 
      {
         // undefined = -1
         if ((args.Length > 5) && int.TryParse(args[5], out int extractKey)) 
         {
            return extractKey;
         }

         return -1;
      }

      /// <summary>
      /// -1 when absent or not an integer.
      /// </summary>
      static int findTemplateKey(string[] args) 
      {
         if ((args.Length > 3) && int.TryParse(args[3], out int templateKey)) 
         {
            return templateKey;
         }

         return -1;
      }

      // parameter parsing

      static void parseLastArgument(string[] args, ref bool bAutomaticTests, ref bool bSilent)
      {
         // just ignore if no arguments, default values already defined
         if (0 == args.Length)
         {
            return;
         }

         string strLastArg = args[args.Length -1];

         if (string.Compare("/AutomaticTests", strLastArg, StringComparison.OrdinalIgnoreCase) == 0)
         {
            bAutomaticTests = true;
            return;
         }

         if (string.Compare("/Silent", strLastArg, StringComparison.OrdinalIgnoreCase) == 0) 
         {
            bSilent = true;
         }
      }

      /// <summary>
      /// E.g. model "C:\M\Tower.dwg" (14 characters, extension 4) and document
      /// "C:\M\Tower\BOM\r.xls": the first 14 - 4 + 1 = 11 characters, "C:\M\Tower\", are cut,
      /// giving "BOM\r.xls". The result is empty when the document path does not contain the model
      /// name.
      /// </summary>
      static string getRelativePathForDerivedDoc(string fullModelName, string fullDocName) 
      {
         string modelFileExtension = Path.GetExtension(fullModelName);
         int modelNameBeginInDocName = fullModelName.Length - modelFileExtension.Length + 1;
         string modelName = fullModelName.Substring(0, fullModelName.Length - modelFileExtension.Length-1);

         bool bIsSubstringFound = fullDocName.Contains(modelName);

         string relativePathForDocName = "";
         if (bIsSubstringFound)
         {
            relativePathForDocName = fullDocName.Remove(0, modelNameBeginInDocName);
         }

         return relativePathForDocName;
      }

      static void PrepareEnvironment() 
      {
         IDictionary dictEnvVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);

         string myPath = ASSettings.ASSettingsUtils.AdvanceSteelAddPath;
         string pathVariableName = "Path";

         //{ check existence of Environment.Path variable ( where it is )
         if (!dictEnvVariables.Contains(pathVariableName))
         {
            pathVariableName = pathVariableName.ToUpper(CultureInfo.InvariantCulture);
            dictEnvVariables.Contains(pathVariableName);
         }
         //} check existence of Environment.Path variable

         if (dictEnvVariables.Contains(pathVariableName))
         {
            string path = (string)dictEnvVariables[pathVariableName];

            // add "my path" items if missing
            string[] exePathSplit = myPath.Split(';');
            bool envAlter = false;
            foreach (var myPathItem in exePathSplit)
            {
               if (myPathItem == string.Empty) continue;

               // A case-insensitive substring test, so an item contained in a longer entry counts
               // as present.
               if (-1 == path.IndexOf(myPathItem, StringComparison.OrdinalIgnoreCase))
               {
                  path += ";";
                  path += myPathItem;

                  // Every missing item also appends the AutoCAD and ASC install paths when they
                  // are known.
                  string acadInstallationPath = ASSettings.ASSettingsUtils.GetAcadInstallPath();
                  if(!string.IsNullOrEmpty(acadInstallationPath))
                  {
                     path += ";";
                     path += acadInstallationPath;
                  }

                  string ascInstallationPath = ASSettings.ASSettingsUtils.GetASCInstallPath();
                  if(!string.IsNullOrEmpty(ascInstallationPath))
                  {
                     path += ";";
                     path += ascInstallationPath;
                  }
               
                  envAlter = true;
               }
            }
            // copy the new env Path
            if (envAlter)
            {
               // Only this process and its children see the new Path, written back under the key
               // it was found under.
               System.Environment.SetEnvironmentVariable(pathVariableName, path, EnvironmentVariableTarget.Process);
            }
         }
      }
   }
}
