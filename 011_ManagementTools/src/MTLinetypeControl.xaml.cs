/*
 * A combo box for picking a linetype name, filled from a linetype (.lin) file that is parsed once
 * into two static lists shared by every instance. One list holds names and the other their display
 * descriptions, at matching indexes with CONTINUOUS first. The file comes from Advance Steel's
 * Shared\Support folder when SetProfileLinetype has named one and it exists, otherwise from
 * AutoCAD's acad.lin, located through the current user's registry. SetProfileLinetype empties the
 * lists so that the next control constructed parses again. Picking a row, or setting Linetype to a
 * listed name, updates the selection and raises linetypeValueChanged.
 */
using Autodesk.AdvanceSteel.ASSettings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ManagementTools
{
    /// <summary>
    /// Interaction logic for MTLinetypeControl.xaml
    /// </summary>
    public partial class MTLinetypeControl : UserControl
    {
        private string _selectedLinetype = string.Empty;
        private string[] _linetypes = new string[0];

        public static void SetProfileLinetype(string linetypeFile)
        {
            // Controls that are already constructed keep the arrays they copied from these lists;
            // only later constructors see the new file.
            _linetypeFile = linetypeFile;
            _linetypeCache.Clear();
            _descriptionCache.Clear();
            _linetypeFilePath = string.Empty;
        }

        public MTLinetypeControl() : base()
        {
            InitializeComponent();

            //they always have to be filled
            if (_linetypeCache.Count == 0 || _descriptionCache.Count == 0)
            {
                // An empty profile file name means no Advance Steel file was chosen, so AutoCAD's
                // file is read. If no file is found, the lists stay empty and the next constructor
                // tries again.
                if (string.IsNullOrEmpty(_linetypeFile))
                    ParseLinetypeFile(GetAcadLinetypeFile());
                else
                    ParseLinetypeFile(GetASteelLinetypeFile());
            }

            // The combo shows descriptions while the selection is read from this control's copy of
            // _linetypeCache by the same index, so both lists must stay the same length and order.
            _linetypes = _linetypeCache.ToArray();
            CbLinetypes.ItemsSource = _descriptionCache.ToArray();
            CbLinetypes.SelectionChanged += new SelectionChangedEventHandler(CbLinetypes_SelectionChanged);
        }


        public MTLinetypeControl(string selection) : this()
        {
            SetLinetype(selection);
        }

        #region Public Properties

        public event EventHandler linetypeValueChanged;

        #endregion

        public string Linetype
        {
            get { return _selectedLinetype; }
            set
            {
                SetLinetype(value);
            }
        }

        private void SetLinetype(string type)
        {
            // Names are stored upper-case as read from the file, so the input is upper-cased
            // before the lookup; for example "dashed" matches DASHED. A name that is not listed is
            // still kept and shown in the label, but the combo selection is left unchanged and no
            // event is raised.
            type = type.ToUpper();
            int index = Array.IndexOf(_linetypes, type);
            if (index < 0)
            {
                TxtSelection.Content = type;
                _selectedLinetype = type;
            }
            else
            {
                // Setting the index raises SelectionChanged only when the index actually changes,
                // so the explicit raise below still notifies listeners when the name was already
                // selected.
                CbLinetypes.SelectedIndex = index;
                if (linetypeValueChanged != null)
                    linetypeValueChanged(this, new EventArgs());
            }
        }

        #region Private Events

        private void CbLinetypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _selectedLinetype = _linetypes[CbLinetypes.SelectedIndex];
            TxtSelection.Content = _selectedLinetype;
            if (linetypeValueChanged != null)
                linetypeValueChanged(this, new EventArgs());
            // Marks the routed SelectionChanged event as handled so that it does not bubble on to
            // parent selectors.
            e.Handled = true;
        }
        #endregion

        #region Private Fields

        private static string _linetypeFile = string.Empty;
        private static string _linetypeFilePath = string.Empty;
        private static List<string> _linetypeCache = new List<string>();
        private static List<string> _descriptionCache = new List<string>();

        #endregion

        #region Private Methods

        private string GetASteelLinetypeFile()
        {
            //if we are using AS file we need to find the path
            string FilePath = Path.Combine(ASSettingsUtils.AdvanceSteelDataPath, "Shared\\Support\\");
            FilePath += _linetypeFile;
            if (!File.Exists(FilePath))
            {
                return GetAcadLinetypeFile();
            }
            else
                return FilePath;
        }

        private string GetAcadLinetypeFile()
        {
            // The path that was found is cached in a static field and reused for as long as the
            // file still exists.
            if (!string.IsNullOrEmpty(_linetypeFilePath) && File.Exists(_linetypeFilePath))
                return _linetypeFilePath;

            string path = string.Empty;
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Autodesk\\AutoCAD");
            if (rk != null)
            {
                string ver = rk.GetValue("CurVer") as string;
                // When there is no CurVer value, the first subkey whose name starts with R is
                // taken as the version.
                if (string.IsNullOrEmpty(ver))
                {
                    foreach (string key in rk.GetSubKeyNames())
                    {
                        if (key.StartsWith("R"))
                        {
                            ver = key;
                            break;
                        }
                    }
                }

                RegistryKey rk2 = rk.OpenSubKey(ver);
                if (rk2 != null)
                {
                    RegistryKey rk3 = rk2.OpenSubKey(rk2.GetSubKeyNames()[0]);
                    //we get the first registered products entry, this is not always the correct path cause we want the active ACAD
                    //directory.
                    if (rk3 != null)
                        path = (rk3.GetValue("RoamableRootFolder") as string) + "Support\\acad" + ".lin";
                }
            }

            if (File.Exists(path))
            {
                _linetypeFilePath = path;
            }
            else
            {
                _linetypeFilePath = string.Empty;
                // When no file is found, this control's combo is disabled and an empty path is
                // returned, which ParseLinetypeFile treats as nothing to parse.
                CbLinetypes.IsEnabled = false;
            }
            return _linetypeFilePath;
        }

        private void ParseLinetypeFile(string linPath)
        {
            if (!File.Exists(linPath))
                return;

            // CONTINUOUS goes first in both lists, so after every successful parse it sits at
            // index 0.
            _linetypeCache.Add("CONTINUOUS");
            _descriptionCache.Add("Continuous ________________________");

            //we open the file and start parsing
            StreamReader stream = new StreamReader(linPath, Encoding.Default);
            string line = string.Empty;
            while (!stream.EndOfStream)
            {
                line = stream.ReadLine();
                // Only header lines starting with * define a linetype; pattern lines and other
                // text are ignored. For "*DASHED,Dashed __ __" the name is DASHED, and the
                // description is the text after the first comma, cut to 45 characters.
                if (line.StartsWith("*"))
                {
                    int index = line.IndexOf(",");
                    _linetypeCache.Add(line.Substring(1, index - 1));
                    string description = line.Substring(index + 1);
                    if (description.Length > 45)
                        description = description.Substring(0, 45);

                    _descriptionCache.Add(description);
                }

            }
        }
        #endregion
    }
}
