/*
 * Adds an Advance Steel command that starts an external executable from the AutoCAD install
 * folder, and on plugin load merges a partial CUI menu only when the current content locale is
 * RUS. Both read registry values for the same AutoCAD release and profile, and both swallow every
 * exception.
 */
using System;
using System.IO;
using AEC = Autodesk.AutoCAD.EditorInput;
using AutoCADAPI = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AdvanceSteel.Runtime;

namespace ASMetalPlugin
{
	public class CommandsClass
	{
		/// <summary>
		/// Command StartASMetal
		/// </summary>
		[Autodesk.AdvanceSteel.Runtime.CommandMethod("GRTCGROUP", "StartASMetal", "StartASMetal", default(Autodesk.AdvanceSteel.Runtime.CommandFlags))]
		public void StartASMetal()
		{
			try
			{
				// The suffix is joined with no separator, so BinPath must end with a backslash; a
				// missing key makes ToString throw, which the catch absorbs.
				string filePath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Autodesk\\AutoCAD\\R22.0\\ACAD-1026", "BinPath", "").ToString() +
					"SteelRussia\\Bin\\All_info10.exe";
				if(System.IO.File.Exists(filePath))
					System.Diagnostics.Process.Start(filePath);
			}
			catch(Exception)
			{
			}

		}
	}


	public sealed class Plugin: Autodesk.AdvanceSteel.Runtime.IExtensionApplication 
	{
		void Autodesk.AdvanceSteel.Runtime.IExtensionApplication.Initialize()
		{
			LoadCUI();
		}
		void Autodesk.AdvanceSteel.Runtime.IExtensionApplication.Terminate()
		{
		}

		public static void LoadCUI()
		{
			try
			{
				string AutoCADpath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Autodesk\\AutoCAD\\R22.0\\ACAD-1026", "DataPath", null) as string;
				string localeInReg = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Autodesk\\AutoCAD\\R22.0\\ACAD-1026", "LastUsedProdLang", null) as string;
				// The user's language-qualified key is tried first, falling back to the
				// machine-wide key when blank.
				string contentKey = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Autodesk\\AutoCAD\\R22.0\\ACAD-1026:" + localeInReg + "\\ProductSpecific\\Content", "Current", null) as string;
				if(string.IsNullOrWhiteSpace(contentKey))
					contentKey = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Autodesk\\AutoCAD\\R22.0\\ACAD-1026:" + localeInReg + "\\ProductSpecific\\Content", "Current", null) as string;
				// If both lookups return null, this throws and nothing loads.
				if(contentKey.ToUpperInvariant() != "RUS")
					return;

				// Appended directly, so DataPath must end with a separator, e.g. "...\Data\" gives
				// "...\Data\RUS".
				AutoCADpath += contentKey;
				string filePath = System.IO.Path.Combine(AutoCADpath, "Steel\\Support\\Toolbars\\asmet.cui");

				AutoCADAPI.Application.LoadPartialMenu(filePath);
			}
			catch(Exception)
			{
			}
		}
	} // of class Plugin

} // of namespace 
