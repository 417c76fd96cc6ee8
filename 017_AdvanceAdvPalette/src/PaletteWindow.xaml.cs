/*
 * Hosts one palette as a WPF window. It copies the default theme settings and palette XML into
 * user files, loads them, and builds a column of category buttons plus, for each category, a
 * vertical list of horizontal item rows. Built item lists are cached per category Id in
 * m_ItemsDictionary, and SetCurrentPaletteCategory swaps the cached list into ScrollItems. Editing
 * mode, drag-and-drop of items and categories, favorites and adding or deleting entries all change
 * m_CurrentCategory and m_PaletteData and then serialize the user XML again. Window chrome is
 * handled too: auto-hide, minimize, snapping to the parent window, the side bar splitter and
 * magnetic attachment to other windows, all reported back through m_Palette.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Xml.Linq;

using Advance.AdvSettings;
using Advance.AdvTranslations;

namespace Advance.AdvPalette
{
    /// <summary>
    /// Interaction logic for PaletteWindow.xaml
    /// </summary>
    public partial class PaletteWindow: Window, IMagnetizableWindow, IDisposable
    {
        /// <summary>
        /// Cache of built item lists keyed by category Id. Each value is a vertical StackPanel
        /// whose children are horizontal row StackPanels holding item controls.
        /// SetCurrentPaletteCategory reuses an entry when one exists, so clearing this dictionary
        /// forces every category to be rebuilt from data the next time it is shown. That is done
        /// after editing ends, after the column count changes and after a group change.
        /// </summary>
        private Dictionary<string, StackPanel> m_ItemsDictionary = new Dictionary<string, StackPanel>();

        // General settings data
        private SettingsData m_GeneralSettings;

        // palette data
        private PaletteData m_PaletteData;

        /// <summary>
        /// Owner object that receives commands, saved location, auto-hide, minimize and
        /// magnetization state. Most callers test it for null, but Window_MouseEnter,
        /// Window_Loaded, SaveAutoHideInfo and SaveMinimizeInfo call it directly.
        /// </summary>
        private AdvPalette  m_Palette;
        /// <summary>
        /// Drives the drag of the bottom resize border; used only by the rcResizeBottom handlers.
        /// </summary>
        private WindowResizer m_Resizer;
        private bool m_bDuringResize;        // user is holding resize border

        /// <summary>
        /// Folder holding the shipped default XML files, the prompts XML and the data path passed
        /// to BitmapUtils.
        /// </summary>
        private string m_strDataPath;
        /// <summary>
        /// Folder for the user copies that are read and written. The four-argument constructor sets
        /// it to the same folder as m_strDataPath.
        /// </summary>
        private string m_strUserPath;
        /// <summary>
        /// InitializeControls appends "_User" to this name, so every later Serialize call writes
        /// "&lt;name&gt;_User.xml" in the user folder, never the shipped default file.
        /// </summary>
        private string m_strPaletteName;     // used to save palette data if updated

        /// <summary>
        /// Set from outside through HwndParent. It is used to check whether the parent is enabled
        /// before taking focus or issuing commands, to read the docking rectangle, and to hand
        /// focus back after a move.
        /// </summary>
        private IntPtr m_hwndParent;
        /// <summary>
        /// Filled in Window_Loaded. Window_MouseLeave compares it with the focused handle before
        /// restoring focus.
        /// </summary>
        private IntPtr m_hWnd;               // hwnd used to create this window

        private bool  m_bDuringDragMove;     // user is dragging this window - to detect "left snapping" and resize the palette
        /// <summary>
        /// A zero handle means there is nothing to give focus back to when the mouse leaves.
        /// </summary>
        private IntPtr m_PreviousFocusedHwnd;   // save the window that had focus before this window took over focus
        /// <summary>
        /// These offsets are static, so all palette windows share them. GetChildWindows resets both
        /// to 10 and then adds the widths of the parent's child windows that carry the matching
        /// style flag.
        /// </summary>
        private static double m_dParentDockOffsetLeft = 10;   // the offset when Revit is collapsed left; the default, when Revit is collapsed, is 10
        private static double m_dParentDockOffsetRight = 10;  // the offset when Revit is collapsed right; default, when Revit is collapsed, is 10

        /// <summary>
        /// Stays zeroed until RecalcParentRect runs. Window_LocationChanged snaps against these
        /// edges, so docking targets screen coordinate 0 until then.
        /// </summary>
        private NativeMethods.RECT m_ParentRect;   // keep the parent rect to compare in LocationChanged event
        /// <summary>
        /// Starts as ActualHeight in the constructor, which is 0 before layout. Minimize stores the
        /// expanded height here before collapsing and restores it later. While minimized,
        /// SaveLocationInfo reports this value instead of the collapsed height.
        /// </summary>
        private double m_dBkpHeight;             // need to save this in the case of manual minimize (as opposed to automatic for ex when snapping to top)

        // titlebar
        private TitleBar m_Title;

        // sidebar
        private SideBarCtrl m_SideBar;
        /// <summary>
        /// Width restored when the side bar is expanded. Window_Loaded overwrites it from
        /// m_Palette.SideBarWidth when that is positive. RecomputeWindowSize stores the right
        /// column width here when the side bar collapses.
        /// </summary>
        private double m_dSideBarWidth = 200;

        // bitmaps for buttons
        private BitmapUtils m_BitmapsUtils;

        // signals if palette needs to show side bar
        private bool m_bHasSideBar;
        /// <summary>
        /// Created only for the side bar display style; MinimizeSideBar calls it without a null
        /// check.
        /// </summary>
        private HideButton m_HideButton;

        // current PaletteCategory
        private PaletteCategory m_CurrentCategory;

        // number of item columns
        private int m_nNumberOfItemColumns = 1;

        // file system res changed
        private System.IO.FileSystemWatcher m_Watcher;
        /// <summary>
        /// Set at the very end of Window_Loaded, after the width, side bar and message hook are in
        /// place.
        /// </summary>
        private bool m_bHasLoaded = false;
        /// <summary>
        /// Read by Window_MouseLeave to decide whether to start the 700 ms hide timer.
        /// </summary>
        private bool m_bAutoHide;                  // signals to perform auto hide
        private bool m_bIsMinimized;               // true if window is minimized
        /// <summary>
        /// Created on the first mouse leave with auto-hide on and reused afterwards; each leave
        /// restarts it.
        /// </summary>
        private System.Timers.Timer m_Timer;             // the timer used to check if mouse is over - for autohide
        private bool m_bIsItemEditing;
        private bool m_bIsCategoryEditing;
        private bool m_bDuringDragMoveItem;
        /// <summary>
        /// True while ScrollItems holds mouse capture. Window_MouseMove ignores splitter handling
        /// in that state so dragging the scroll bar does not resize columns.
        /// </summary>
        private bool m_bDuringScrollItems;
        /// <summary>
        /// Set by Window_SizeChanged when dragging a minimized window makes it taller than
        /// MinHeight. OnEndMove then gives a side bar window back its CanResize mode.
        /// </summary>
        private bool m_bUpdateResizeMode = false;
        /// <summary>
        /// Only when this is true does Window_LocationChanged snap the window to the parent's left
        /// or right docking edge.
        /// </summary>
        private bool m_bShouldDock = false;

        /// <summary>
        /// Row holding the NewPaletteItemCtrl placeholder. It sits at index 0 of the displayed item
        /// list while item editing is on and is null otherwise.
        /// </summary>
        private StackPanel m_AddNewItemSP;
        /// <summary>
        /// Same kind of placeholder row for the category panel during category editing; it is
        /// inserted at index 0 of ScrollCategories' content.
        /// </summary>
        private StackPanel m_AddNewCategorySP;

        // xml file used for prompts translations
        private string m_sPromptsXML = "UXPrompts";

        /// <summary>
        /// Every IMagnetizableWindow member that tracks the parent or child window forwards to this
        /// helper.
        /// </summary>
        private MagnetizableWindow m_MagnetizeImpl;  // this window can be docked as need be
        /// <summary>
        /// Last drop target seen by the item MoveItemChanged, together with the side in
        /// m_bCurrentInsertRight. A repeat event with the same target and side returns early
        /// instead of rebuilding rows.
        /// </summary>
        private PaletteItemCtrl m_CurrentPic;
        private bool m_bCurrentInsertRight;

        // during drag&drop - dummy panel position
        private int m_nDummySPItemPos = -1;
        /// <summary>
        /// -1 means no dashed placeholder exists. Otherwise it is the spCategory child index where
        /// MoveItemChanged for categories has inserted the placeholder; m_nDummySPItemPos plays the
        /// same role for side bar list rows.
        /// </summary>
        private int m_nDummySPCategoryPos = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public PaletteWindow(string strDataPath, string strResourcePath, string strPaletteName, AdvPalette palette)
        {
            // Must come first: InitializeControls at the end of the constructor uses the named
            // XAML elements (spTitle, ScrollItems, spCategory and so on).
            this.InitializeComponent();

            m_MagnetizeImpl = new MagnetizableWindow(this);
            // Only this constructor sets the group index explicitly; the other relies on the int
            // default of 0, which gives the same result.
            CurrentGroupIndex = 0;
            m_Palette = palette;
            m_strDataPath = strDataPath;
            // With this constructor the user copies are written next to the defaults.
            m_strUserPath = strDataPath;
            m_strPaletteName = strPaletteName;

            // bitmaps
            m_BitmapsUtils = new BitmapUtils(m_strDataPath, strResourcePath);
            
            // resize
            m_bDuringResize = false;
            // The resizer is bound to this window and is used only by the bottom-border mouse
            // handlers.
            m_Resizer = new WindowResizer(this);

            // Before layout this is 0. Minimize then finds a backup no larger than MinHeight + 25
            // and restores to 350 instead.
            m_dBkpHeight = ActualHeight;

            // Loads files and builds the whole UI. Any exception inside is swallowed, so the
            // window can open partly built.
            InitializeControls();
        }
        /// <summary>
        /// Same as the first constructor except that the user copies live in strUserDataPath,
        /// separate from the shipped defaults in strDataPath.
        /// </summary>
        public PaletteWindow(string strDataPath, string strUserDataPath, string strResourcePath, string strPaletteName, AdvPalette palette)
        {
            this.InitializeComponent();

            m_MagnetizeImpl = new MagnetizableWindow(this);
            m_Palette = palette;
            m_strDataPath = strDataPath;
            m_strUserPath = strUserDataPath;
            m_strPaletteName = strPaletteName;

            // bitmaps
            m_BitmapsUtils = new BitmapUtils(m_strDataPath, strResourcePath);

            // resize
            m_bDuringResize = false;
            m_Resizer = new WindowResizer(this);

            m_dBkpHeight = ActualHeight;

            InitializeControls();
        }
        /// <summary>
        /// Dispose(false) releases nothing, because all the release work sits in the disposing
        /// branch.
        /// </summary>
        ~PaletteWindow()
        {
            Dispose (false);
        }

        // just got into editing
        public bool ItemEditing
        {
            get
            {
                return m_bIsItemEditing;
            }
            set
            {
                // The guard makes repeated sets of the same value do nothing, so ending edit mode
                // twice does not save and rebuild twice.
                if (m_bIsItemEditing != value)
                {
                    m_bIsItemEditing = value;
                    // Starts or stops the shake animations and adds or removes the new-item
                    // placeholder row to match the new state.
                    CurrentCategory_EditingAnimationChange();

                    if (m_bHasSideBar)
                    {
                        // In side bar style the hide button is hidden while items are being edited
                        // and shown again afterwards.
                        this.spHide.Visibility = m_bIsItemEditing ? Visibility.Collapsed : Visibility.Visible;
                    }

                    if (!m_bIsItemEditing)
                    {
                        // Leaving edit mode resets the scroll-capture flag, so splitter handling
                        // in Window_MouseMove works again even if the capture-lost event was
                        // missed.
                        DuringScrollItems = false;
                        // Leaving edit mode writes the whole palette to the user file. The cache
                        // is then cleared and the current category rebuilt, so the list drops the
                        // placeholder and drag rows and is laid out again from m_PaletteData.
                        m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml"); 
                        m_ItemsDictionary.Clear();
                        SetCurrentPaletteCategory(m_CurrentCategory);
                    }
                }
            }
        }
        public bool CategoryEditing
        {
            get
            {
                return m_bIsCategoryEditing;
            }
            set
            {
                if (m_bIsCategoryEditing != value)
                {
                    // Unlike ItemEditing, this setter does not touch spHide or DuringScrollItems.
                    // Leaving category editing also saves, clears the cache and rebuilds.
                    m_bIsCategoryEditing = value;
                    CurrentCategory_EditingAnimationChange();

                    if (!m_bIsCategoryEditing)
                    {
                        m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml");
                        m_ItemsDictionary.Clear();
                        SetCurrentPaletteCategory(m_CurrentCategory);
                    }
                }
            }
        }

        public double SideBarWidth
        {
            get
            {
                return m_dSideBarWidth;
            }
            set
            {
                m_dSideBarWidth = value;
            }
        }
        public bool HasSideBar
        {
            get
            {
                return m_bHasSideBar;
            }
            set
            {
                m_bHasSideBar = value;
            }
        }
        public SideBarCtrl SideBar
        {
            get
            {
                return m_SideBar;
            }
            set
            {
                m_SideBar = value;
            }
        }
        public IntPtr HwndParent
        {
            get
            {
                return m_hwndParent;
            }
            set
            {
                m_hwndParent = value;
            }
        }
        public bool DuringDragMove
        {
            get
            {
                return m_bDuringDragMove;
            }
            set
            {
                m_bDuringDragMove = value;
            }
        }
        public bool DuringDragMoveItem
        {
            get
            {
                return m_bDuringDragMoveItem;
            }
            set
            {
                if (m_bDuringDragMoveItem != value)
                {
                    m_bDuringDragMoveItem = value;
                }
            }
        }
        public bool DuringResize
        {
            get
            {
                return m_bDuringResize;
            }
            set
            {
                m_bDuringResize = value;
            }
        }
        public bool DuringScrollItems
        {
            get
            {
                return m_bDuringScrollItems;
            }
            set
            {
                m_bDuringScrollItems = value;
            }
        }
        public bool ShouldDock
        {
            get
            {
                return m_bShouldDock;
            }

            set
            {
                m_bShouldDock = value;
            }
        }
        public PaletteData PaletteData
        {
            get
            {
                return m_PaletteData;
            }
        }
        public SettingsData GeneralSettings
        {
            get
            {
                return m_GeneralSettings;
            }
            set
            {
                m_GeneralSettings = value;
            }
        }
        public bool AutoHide
        {
            get
            {
                return m_bAutoHide;
            }
            set
            {
                m_bAutoHide = value;
                // InitializeControls sets AutoHide before the TitleBar is created, so the button
                // image is refreshed only once m_Title exists.
                if(m_Title != null)
                    m_Title.UpdateAutoHideButtonImage();
            }
        }
        public bool IsMinimized
        {
            get
            {
                return m_bIsMinimized;
            }
            set
            {
                // The title shows the palette name while minimized or when no category is
                // selected, and the current category name otherwise.
                m_bIsMinimized = value;
                if (m_Title != null)
                {
                    m_Title.UpdateMinimizeButtonImage();

                    if (IsMinimized || m_CurrentCategory == null)
                        m_Title.SetTitle(this.PaletteData.Name);
                    else
                        m_Title.SetTitle(m_CurrentCategory.Name);
                }
            }
        }
        public BitmapUtils BitmapUtils
        {
            get
            {
                return m_BitmapsUtils;
            }
        }
        public string SettingsFilePath
        {
            get
            {
                // Also the file the FileSystemWatcher filters on, so writing it (for example
                // through a settings dialog) triggers OnGeneralSettingsChanged.
                return m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + "UXThemeSettings_User.xml";
            }
        }
        public string DataPath
        {
            get
            {
                return m_strDataPath;
            }
        }
        public string PromptsXML
        {
            get
            {
                return m_sPromptsXML;
            }
        }

        public FileSystemWatcher SettingsFileWatcher
        {
            get
            {
                return m_Watcher;
            }
        }
        public bool HasLoaded
        {
            get
            {
                return m_bHasLoaded;
            }
        }

        // WHERE YOU DEFINE THE INFORMATION USED
        public List<PaletteCategory> CurrentCategories
        {
            get
            {
                // Categories of the selected group. Most of the class indexes through this, so an
                // out-of-range CurrentGroupIndex makes it throw, and callers swallow that in their
                // catch blocks.
                return m_PaletteData.Groups[CurrentGroupIndex].Categories;
            }
        }
        /// <summary>
        /// ChangeGroup is the only place that changes this after construction, and it rebuilds the
        /// category panel when it does.
        /// </summary>
        public int CurrentGroupIndex { get; set; }
        public PaletteGroup CurrentGroup
        {
            get
            {
                return this.PaletteData.Groups[CurrentGroupIndex];
            }
        }
        /// <summary>
        /// Steps run in a fixed order. Copy the default settings and palette files into the user
        /// folder if missing, load the user palette and apply the patch file, then load the
        /// settings and start watching them. Next come the background, title bar and optional side
        /// bar, then the category buttons with only the first category's items. The remaining
        /// categories are built afterwards through a BackgroundWorker. One catch covers everything,
        /// so an early failure such as a missing default file silently skips every later step.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                // copy initial files if user ones not exist
                string strUserFilePath = this.m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + "UXThemeSettings_User.xml";
                // A user copy that already exists is never overwritten, so user edits survive
                // restarts.
                if ( !System.IO.File.Exists( strUserFilePath ) )
                {
                    // File.Copy throws if the default file is missing, which lands in the outer
                    // catch and leaves the window unbuilt.
                    System.IO.File.Copy(this.m_strDataPath + System.IO.Path.DirectorySeparatorChar.ToString() + "UXThemeSettings.xml", strUserFilePath );
                }

                string strUserPaletteFilePath = this.m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + this.m_strPaletteName + "_User.xml";

                if ( !System.IO.File.Exists( strUserPaletteFilePath ) )
                {
                    System.IO.File.Copy( this.m_strDataPath + System.IO.Path.DirectorySeparatorChar.ToString() + this.m_strPaletteName + ".xml", strUserPaletteFilePath );
                }

                // From here on the name carries the suffix; a palette named "Main" is read from
                // and saved to "Main_User.xml".
                this.m_strPaletteName = this.m_strPaletteName + "_User";
                this.m_PaletteData = new PaletteData();
                this.m_PaletteData.Deserialize( this.m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + this.m_strPaletteName + ".xml" );

                // The user file is saved again only when the patch actually changed the version,
                // so an unchanged patch file does not rewrite it on every start.
                if(PatchPaletteXML() == true)
                {
                    m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml");
                }

                this.m_GeneralSettings = new SettingsData();
                this.m_GeneralSettings.Deserialize(SettingsFilePath);

                // Remembered so UpdateAccordingToDefaultSettings can tell when the column count in
                // the settings file has changed and the rows must be rebuilt.
                this.m_nNumberOfItemColumns = this.m_GeneralSettings.PaletteItemColumns;

                // Watches only last-write changes of the user settings file in the top user
                // folder. Its events arrive on a thread-pool thread, which is why the handler
                // dispatches to the UI thread.
                this.m_Watcher = new FileSystemWatcher();
                this.m_Watcher.Path = this.m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString();
                this.m_Watcher.Filter = "UXThemeSettings_User.xml";
                this.m_Watcher.IncludeSubdirectories = false;
                this.m_Watcher.NotifyFilter = NotifyFilters.LastWrite;
                this.m_Watcher.Changed += new FileSystemEventHandler(OnGeneralSettingsChanged);
                this.m_Watcher.EnableRaisingEvents = true;

                // Restores the auto-hide state saved in the palette data.
                AutoHide = this.PaletteData.AutoHide;

                // background
                SolidColorBrush scb = new SolidColorBrush();
                // ColorConverter throws on a colour string it cannot parse; the outer catch then
                // skips everything that follows, including building the categories.
                scb.Color = (Color)ColorConverter.ConvertFromString(this.m_GeneralSettings.BkgColor);
                rcBkgItemsColor.Fill = scb;

                // background image
                BitmapImage bmpImage = null;
                // In side bar style with a preview resource set, the background image is taken
                // from the preview resource instead of the normal one.
                if (this.PaletteData.PaletteDisplayStyle == (byte)PaletteDisplayStyle.POSITION_SIDEBAR 
                    && !String.IsNullOrEmpty(this.PaletteData.PreviewResourceDll))
                {
                    bmpImage = this.BitmapUtils.GetImage(this.PaletteData.Image, this.PaletteData.PreviewResourceDll, true);
                }
                else
                {
                    bmpImage = this.BitmapUtils.GetImage(this.PaletteData.Image, this.PaletteData.ResourceDll, true);
                }
                if(bmpImage != null)
                    rcBkgItemsImage.Fill = new ImageBrush(bmpImage);

                // title
                spTitle.Children.Clear();
                // Built after the settings and palette data are loaded, because the TitleBar
                // receives this window and SetTitle reads PaletteData.Name.
                m_Title = new TitleBar(this);
                spTitle.Children.Add(m_Title);

                // background
                rcBkgItemsColor.Opacity = this.m_GeneralSettings.Opacity;
                rcBkgItemsImage.Opacity = this.m_GeneralSettings.Opacity;
                
                // items
                if (this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                    this.m_bHasSideBar = true;
                // m_bHasSideBar is set to true only here or through HasSideBar; a palette in any
                // other display style keeps it false and never gets a SideBarCtrl, so later code
                // tests the flag or m_SideBar for null.
                if (this.m_bHasSideBar)
                {
                    // items side bar
                    spSideBar.Children.Clear();
                    this.m_SideBar = new SideBarCtrl(this);
                    // The preview starts with empty text and the first start image, if the palette
                    // data lists any.
                    this.m_SideBar.PreviewText = "";
                    if (this.PaletteData.PreviewStartImages != null && this.PaletteData.PreviewStartImages.Count > 0)
                    {
                        this.m_SideBar.PreviewImage = this.BitmapUtils.GetImage(this.PaletteData.PreviewStartImages[0], this.PaletteData.PreviewResourceDll, true);
                    }
                    spSideBar.Children.Add(this.m_SideBar);

                    // window
                    ResizeMode = ResizeMode.CanResize;

                    // hide button
                    this.spHide.Visibility = System.Windows.Visibility.Visible;
                    // The hide button is wired to the side bar it collapses and expands.
                    spHide.Children.Clear();
                    this.m_HideButton = new HideButton(this.m_SideBar, this);
                    spHide.Children.Add(m_HideButton);
                    m_HideButton.Visibility = Visibility.Visible;
                }
                else
                {
                    // Without a side bar there is nothing to hide, so the hide area takes no
                    // space.
                    this.spHide.Visibility = System.Windows.Visibility.Collapsed;
                }
                    
                // categories
                spCategory.Children.Clear();
                ScrollItems.Content = null;
                // Creates every category button. Only index 0 also builds its items and becomes
                // current, so the window can appear before the other categories' items exist.
                for ( int i = 0; i < this.CurrentCategories.Count; i++ )
                {
                    this.CreateCategory(this.CurrentCategories[i], i);
                    if (i == 0)
                        this.SetCurrentPaletteCategory(this.CurrentCategories[i]);
                }

                // prompts
                Translations.AddResource(this.m_strDataPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_sPromptsXML + ".xml");

                // init background - other palette categories
                var bw = new BackgroundWorker();
                // Items for categories 1 and up are built after construction; the worker is
                // disposed when it completes.
                bw.DoWork += new DoWorkEventHandler(BackgroundDoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorkCompleted);
                bw.RunWorkerAsync();
            }
            catch ( System.Exception )
            {

            }
        }

        /// <summary>
        /// Runs on a worker thread but immediately marshals the whole loop to the UI thread with
        /// Dispatcher.Invoke, because WPF controls must be created there. The worker thread waits
        /// until the dispatcher is free, so the other categories are built after the constructor
        /// returns. Index 0 is skipped because InitializeControls built it.
        /// CreatePaletteCategoriesBackground ignores Ids already cached, for example one the user
        /// opened in the meantime.
        /// </summary>
        private void BackgroundDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    for (int i = 1; i < CurrentCategories.Count; i++)
                    {
                        this.CreatePaletteCategoriesBackground(CurrentCategories[i]);
                    }
                }
                ));
                
            }
            catch (System.Exception)
            {
            }
        }
        private void BackgroundWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only disposes the worker that raised the event; nothing else happens on completion.
            BackgroundWorker bw = sender as BackgroundWorker;
            if(bw != null)
                bw.Dispose();
        }

        /// <summary>
        /// Raised on the watcher's thread; BeginInvoke queues the refresh on the UI thread without
        /// blocking the watcher. One save can raise several Changed events, and each of them runs a
        /// full UpdateAccordingToDefaultSettings.
        /// </summary>
        private void OnGeneralSettingsChanged( object sender, FileSystemEventArgs e )
        {
            if ( e.ChangeType == WatcherChangeTypes.Changed )
            {
                Dispatcher.BeginInvoke( new Action(
                delegate()
                {
                    // refresh
                    UpdateAccordingToDefaultSettings();

                }
               )
                , new object[] { } );
            }

        }

        /// <summary>
        /// Sets the width of the item area and the window. dOffset grows the scroll area,
        /// dWidthOffset is added to the window width, and dAdditionalWithOffset is added only to
        /// the scroll area. Outside side bar style the minimum item grid width is width × columns +
        /// 5 × (columns − 1) + 20. For width 40 and 3 columns that is 120 + 10 + 20 = 150. When the
        /// current scroll width plus offsets plus 10 is below that minimum, the minimum is used;
        /// otherwise the current width grows by the offsets.
        /// </summary>
        private void CalculateWidth(double dOffset, double dWidthOffset, double dAdditionalWithOffset)
        {
            try
            {
                double dVerSBVisibility = 0;
                if(ScrollItems.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible)
                {
                    // A hidden vertical scroll bar adds 5 pixels to the computed width.
                    dVerSBVisibility = 5;
                }
                double dCurrItemsGridWidth = 0;
                // In side bar style the minimum stays 0, so the else branch always applies and
                // only the given offsets change the width.
                if (m_PaletteData.PaletteDisplayStyle != (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                {
                    dCurrItemsGridWidth = ( m_GeneralSettings.PaletteItemWidth * m_GeneralSettings.PaletteItemColumns + 
                        5 * (m_GeneralSettings.PaletteItemColumns - 1) + 20); // margins
                }
                
                double dNewWidth = 0;
                if(ScrollItems.ActualWidth + dVerSBVisibility + dAdditionalWithOffset + dOffset + 5 + 5 < dCurrItemsGridWidth)
                {
                    this.ScrollItems.Width = dCurrItemsGridWidth;
                    this.gridBkgItems.Width = dCurrItemsGridWidth;
                    dNewWidth = this.ScrollCategories.ActualWidth + dCurrItemsGridWidth;
                }
                else
                {
                    this.ScrollItems.Width = this.ScrollItems.ActualWidth + dVerSBVisibility + dAdditionalWithOffset + dOffset;
                    this.gridBkgItems.Width = this.ScrollItems.ActualWidth + dVerSBVisibility + 4 + dOffset;
                    dNewWidth = this.ScrollCategories.ActualWidth + this.gridBkgItems.Width + dWidthOffset;
                }

                // A scroll area narrower than 70 pixels usually means layout has not run yet.
                // Returning here also skips setting this.Width and the column limits.
                if (this.ScrollItems.ActualWidth < 70)
                    return;

                if ( m_Title != null )
                {
                    m_Title.SetWidth( dNewWidth );

                    if ( m_bHasSideBar )
                    {
                        // With the side bar expanded, the left column gets the palette width and
                        // the window grows by the side bar's actual width. When that width is
                        // still 0, the width saved in m_Palette is used instead.
                        if (!m_SideBar.IsMinimized)
                        {
                            if (m_SideBar.ActualWidth > 0)
                            {
                                cdLeftColumn.Width = new GridLength(dNewWidth);
                                dNewWidth += m_SideBar.ActualWidth;
                                m_SideBar.SetWidth(m_SideBar.ActualWidth);
                                cdRightColumn.Width = new GridLength(m_SideBar.ActualWidth, GridUnitType.Star);
                            }
                            else if (m_Palette.SideBarWidth > 0)
                            {
                                cdLeftColumn.Width = new GridLength(dNewWidth);
                                dNewWidth += m_Palette.SideBarWidth;
                                m_SideBar.SetWidth(m_Palette.SideBarWidth);
                                cdRightColumn.Width = new GridLength(m_Palette.SideBarWidth, GridUnitType.Star);
                            }

                        }
                        else
                        {
                            // A collapsed side bar is sized to the full palette width.
                            m_SideBar.SetWidth(dNewWidth);
                        }
                        // Both the side bar and its background start 5 pixels below the title bar.
                        spSideBar.Margin = new Thickness
                        {
                            Top = spTitle.ActualHeight + 5,
                            Bottom = 0
                        };
                        rcSideBarBackground.Margin = new Thickness
                        {
                            Top = spTitle.ActualHeight + 5,
                            Bottom = 0
                        };
                    }
                }

                this.Width = dNewWidth;
                // Without a side bar the width is pinned by equal MinWidth and MaxWidth on the
                // window and the left column, so the user cannot resize horizontally and the right
                // column is reduced to nothing.
                if(m_bHasSideBar == false)
                {
                    cdRightColumn.MinWidth = 0;
                    cdRightColumn.Width = new GridLength(0);
                    cdLeftColumn.Width = new GridLength( dNewWidth );
                    cdLeftColumn.MinWidth = dNewWidth;
                    cdLeftColumn.MaxWidth = dNewWidth;

                    this.MinWidth = dNewWidth;
                    this.MaxWidth = dNewWidth;
                }
            }
            catch ( System.Exception )
            {
            }
        }

        /// <summary>
        /// Create the controls for a category
        /// </summary>
        private void CreateCategory(PaletteCategory pc, int nIndex)
        {
            try
            {
                PaletteCategoryCtrl pcc = new PaletteCategoryCtrl(pc, this);
                // The first category button gets no top margin and the others get 5 pixels, which
                // spaces the buttons evenly down the panel.
                if ( nIndex == 0 )
                {
                    pcc.Margin = new Thickness(0, 0, 5, 0);
                }
                else
                {
                    pcc.Margin = new Thickness(0, 5, 5, 0);
                }
                spCategory.Children.Add(pcc);
            }
            catch ( System.Exception )
            {
            }
        }
        /// <summary>
        /// Appends one item control to the last row of spCurrentItems and opens new rows as needed.
        /// Side bar style uses a PaletteListItemCtrl in one column whose width is the grid width
        /// minus the category panel minus 20. Other styles use PaletteItemCtrl with the configured
        /// column count. A row that becomes full, a row-ender item or a separator starts a new row.
        /// For 3 columns, items A, B and C fill row 0 and a new empty row is added at once, so D
        /// goes into row 1.
        /// </summary>
        private void CreateItem(PaletteItem pi, StackPanel spCurrentItems)
        {
            try
            {
                UIElement pic = null;

                int nColumnsNo = m_GeneralSettings.PaletteItemColumns;
                if (this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                {
                    pic = new PaletteListItemCtrl(pi, this);
                    nColumnsNo = 1;

                    double dScrollItemsWidth = MainGrid.ActualWidth - spCategory.ActualWidth - 20;
                    PaletteListItemCtrl plic = pic as PaletteListItemCtrl;

                    // Separators, row enders and a grid that has not been laid out yet keep the
                    // control's own width.
                    if (!pi.AddSeparator && !pi.IsRowEnder && plic != null && dScrollItemsWidth > 0)
                    {
                        plic.SetItemWidth(dScrollItemsWidth);
                    }
                }
                else
                {
                    pic = new PaletteItemCtrl(pi, this);
                }  

                Double dInitialItemPosLeft = 5;
                Double dInitialItemPosTop = 0;
                Double dItemPosRight = 0;
                Double dItemPosBottom = 5;

                StackPanel spCI = GetCurrentStackPanel( spCurrentItems );

                if (spCI != null)
                {
                    // The first item in a row gets a left margin of 8; the others get 5.
                    if (spCI.Children.Count == 0)
                    {
                        dInitialItemPosLeft = 8;
                    }
                    // Only the first row (the list holds a single row) that is not yet full gets a
                    // top margin of 5.
                    if (spCurrentItems.Children.Count == 1 && spCI.Children.Count < nColumnsNo)
                    {
                        dInitialItemPosTop = 5;
                    }
                    // The item that completes a row gets a right margin of 5. With 3 columns that
                    // is when the row already holds 2 items.
                    if (spCI.Children.Count + 1 == nColumnsNo)
                    {
                        dItemPosRight = 5;
                    }
                    // Separators override all four margins so they stand apart from the rows
                    // around them.
                    if (pi.AddSeparator)
                    {
                        dInitialItemPosLeft = 8;
                        dInitialItemPosTop = 5;
                        dItemPosRight = 5;
                        dItemPosBottom = 8;
                    }

                    if (this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                    {
                        (pic as PaletteListItemCtrl).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                    }
                    else
                    {
                        (pic as PaletteItemCtrl).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                    }

                    if (pi.AddSeparator)
                    {
                        // A separator gets a row of its own, followed by a fresh empty row so the
                        // next item starts below it.
                        StackPanel spSeparator = AddNewStackPanelForItems(spCurrentItems);
                        spSeparator.Children.Add(pic);

                        AddNewStackPanelForItems(spCurrentItems);
                    }
                    else if (m_AddNewItemSP != null && spCurrentItems.Children.Count == 1 && ItemEditing == true)
                    {
                        // During item editing with the placeholder row present, when the list
                        // holds a single row the item goes into a new row instead of that existing
                        // one.
                        StackPanel spCIdummy = AddNewStackPanelForItems(spCurrentItems);
                        spCIdummy.Children.Add(pic);
                    }
                    else
                    {
                        spCI.Children.Add(pic);
                        // A row that has just reached the column count is closed by opening an
                        // empty one for the next item.
                        if (spCI.Children.Count == nColumnsNo)
                        {
                            spCI = AddNewStackPanelForItems(spCurrentItems);
                        }
                        // A row-ender item closes its row early. With 3 columns, a row ender
                        // placed second leaves that row with 2 items.
                        if (pi.IsRowEnder)
                        {
                            AddNewStackPanelForItems(spCurrentItems);
                        }
                    }
                }
            }
            catch (System.Exception )
            {
            }
        }
        /// <summary>
        /// Always adds a horizontal row at the end of spCurrentItems and returns it for the caller
        /// to fill.
        /// </summary>
        private static StackPanel AddNewStackPanelForItems( StackPanel spCurrentItems )
        {
            StackPanel spCI = new StackPanel();
            spCI.Orientation = System.Windows.Controls.Orientation.Horizontal;
            spCurrentItems.Children.Add(spCI);

            return spCI;
        }

        /// <summary>
        /// Returns the last row, or creates one when the list is empty. If the last child is not a
        /// StackPanel the result is null and CreateItem adds nothing.
        /// </summary>
        private static StackPanel GetCurrentStackPanel( StackPanel spCurrentItems )
        {
            StackPanel spCI = null;
            try
            {
                // add new row
                if(spCurrentItems.Children.Count > 0)
                {
                    spCI = spCurrentItems.Children[spCurrentItems.Children.Count - 1] as StackPanel;
                }
                else
                {
                    spCI = AddNewStackPanelForItems(spCurrentItems);
                }
            }
            catch (System.Exception )
            {
            }

            return spCI;
        }
        /// <summary>
        /// Any size change ends item and category editing, which saves and rebuilds the current
        /// category. Both scroll areas take the window height minus the title bar minus 20, but
        /// only while the window is more than 30 pixels taller than MinHeight, so a collapsed
        /// window keeps its old heights. While minimized, a drag (not a border resize) that grows
        /// the window from exactly MinHeight clears IsMinimized and flags m_bUpdateResizeMode for
        /// OnEndMove.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (ItemEditing == true)
                    ItemEditing = false;
                if (CategoryEditing == true)
                    CategoryEditing = false;

                if(Height - 30 > MinHeight)
                {
                    ScrollCategories.Height = this.Height - spTitle.ActualHeight - 20;
                    ScrollItems.Height = this.Height - spTitle.ActualHeight - 20;
                }

                if (m_bHasSideBar == true)
                {
                    // Side bar windows re-balance both columns on every size change.
                    RecomputeWindowSize();
                }

                m_bUpdateResizeMode = false;
                if (IsMinimized == true && DuringResize == false && DuringDragMove == true)
                {
                    if(e.PreviousSize.Height == MinHeight)
                    {
                        if (e.PreviousSize.Height < e.NewSize.Height)
                        {
                            IsMinimized = false;
                            m_bUpdateResizeMode = true;
                        }
                    }
                }
            }
            catch (System.Exception )
            {
            }
        }
        
        /// <summary>
        /// Makes pc the displayed category. It removes the new-item placeholder after noting its
        /// size, shows the cached item list or builds one, and activates the matching category
        /// button while deactivating the others. It then refreshes item widths and settings, sets
        /// the title, re-adds the placeholder when editing and restarts animations when the
        /// category name changed. m_CurrentCategory stays null if no button carries pc.Id.
        /// </summary>
        internal void SetCurrentPaletteCategory(PaletteCategory pc)
        {
            try
            {
                // get the items stack panel
                StackPanel spItems = ScrollItems.Content as StackPanel;
                double dNewItemSPHeight = 0;
                double dNewItemSPWidth = 0;

                if (m_AddNewItemSP != null)
                {
                    // The placeholder's current size is kept so the one recreated below matches
                    // it.
                    foreach (object ui in m_AddNewItemSP.Children)
                    {
                        NewPaletteItemCtrl newItemCtrl = ui as NewPaletteItemCtrl;
                        if (newItemCtrl != null)
                        {
                            dNewItemSPHeight = newItemCtrl.ActualHeight;
                            dNewItemSPWidth = newItemCtrl.ActualWidth;
                            break;
                        }
                    }

                    // remove new item sp
                    spItems.Children.Remove(m_AddNewItemSP);
                    // Cleared so the placeholder is recreated in the new list below when editing
                    // is on.
                    m_AddNewItemSP = null;
                }

                string strOldName = "";
                if (m_CurrentCategory != null)
                {
                    strOldName = m_CurrentCategory.Name;
                }

                // Reset so that it ends non-null only if a category button with pc.Id is found in
                // the loop below.
                m_CurrentCategory = null;

                StackPanel spCurrentItems = null;

                // A miss builds the category's rows now and caches them; a hit reuses rows built
                // earlier, including those the background worker built.
                if (!m_ItemsDictionary.TryGetValue(pc.Id, out spCurrentItems))
                {
                    m_ItemsDictionary.Remove(pc.Id);
                    spCurrentItems = new StackPanel();
                    spCurrentItems.Orientation = System.Windows.Controls.Orientation.Vertical;

                    m_ItemsDictionary.Add(pc.Id, spCurrentItems);

                    ScrollItems.Content = spCurrentItems;

                    for (int i = 0; i < pc.Items.Count; i++)
                    {
                        CreateItem(pc.Items[i], spCurrentItems);
                    }
                }
                else
                {
                    ScrollItems.Content = spCurrentItems;
                }

                // Only the button whose category Id equals pc.Id is activated; the others are
                // switched off.
                foreach (UIElement ui in spCategory.Children)
                {
                    if (ui.GetType() != typeof(PaletteCategoryCtrl))
                        continue;
                    PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                    if (pcc != null)
                    {
                        if (pc.Id == pcc.PaletteCategory.Id)
                        {
                            m_CurrentCategory = pc;
                            pcc.Activate(true);

                            // In side bar style the preview switches to the category's first
                            // preview image and clears the text.
                            if (this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR)
                                && m_SideBar != null)
                            {
                                m_SideBar.PreviewText = "";
                                if (pcc.PaletteCategory.PreviewCategoryImages != null && pcc.PaletteCategory.PreviewCategoryImages.Count > 0)
                                {
                                    m_SideBar.PreviewImage = this.BitmapUtils.GetImage(pcc.PaletteCategory.PreviewCategoryImages[0],
                                        this.PaletteData.PreviewResourceDll, true);
                                }
                            }

                            // Every list item in the shown category is resized to the current free
                            // width, since the grid may have changed size while the category was
                            // hidden.
                            double dScrollItemsWidth = MainGrid.ActualWidth - spCategory.ActualWidth - 20;

                            // apply to everyone
                            spItems = ScrollItems.Content as StackPanel;
                            foreach (StackPanel sp in spItems.Children)
                            {
                                foreach (UIElement ui2 in sp.Children)
                                {
                                    if (this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                                    {
                                        PaletteListItemCtrl plic = ui2 as PaletteListItemCtrl;
                                        if (plic != null)
                                        {
                                            if (dScrollItemsWidth > 0)
                                            {
                                                plic.SetItemWidth(dScrollItemsWidth);
                                            }
                                            plic.UpdateAccordingToDefaultSettings();
                                        }
                                    }
                                    else
                                    {
                                        PaletteItemCtrl pi = ui2 as PaletteItemCtrl;
                                        if (pi != null)
                                        {
                                            pi.UpdateAccordingToDefaultSettings();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            pcc.Activate(false);
                        }
                    }
                }
                if(m_Title != null)
                {
                    // The title follows the same rule as the IsMinimized setter: palette name
                    // while minimized, category name otherwise.
                    if (IsMinimized)
                    {
                        m_Title.SetTitle(PaletteData.Name);
                    }
                    else if(m_CurrentCategory != null)
                    {
                        m_Title.SetTitle(m_CurrentCategory.Name);
                    }
                }

                spItems = ScrollItems.Content as StackPanel;
                // In edit mode each category shows the add-item placeholder. A placeholder smaller
                // than 5 pixels, for example one never laid out, falls back to the settings:
                // height × 0.7 and width × columns + 5 × (columns − 1). With height 60, width 40
                // and 2 columns that gives 42 by 85.
                if (m_AddNewItemSP == null && ItemEditing == true)
                {
                    if (dNewItemSPHeight < 5 || dNewItemSPWidth < 5)
                    {
                        dNewItemSPHeight = this.GeneralSettings.PaletteItemHeight * 0.7;
                        dNewItemSPWidth = this.GeneralSettings.PaletteItemWidth * this.GeneralSettings.PaletteItemColumns +
                               5 * (this.GeneralSettings.PaletteItemColumns - 1);
                    }

                    m_AddNewItemSP = GetDummyStackPanelRect(null, dNewItemSPHeight, dNewItemSPWidth);
                    // The placeholder always goes first so it appears at the top of the list.
                    if (spItems.Children.Count > 0)
                    {
                        spItems.Children.Insert(0, m_AddNewItemSP);
                    }
                    else
                        spItems.Children.Add(m_AddNewItemSP);

                    // Re-applies the margin rules because inserting the placeholder shifted which
                    // row is first.
                    RecomputeCurrentItemsMargins();
                }

                // Animations are restarted only when switching to a category with a different
                // name, so the newly shown controls shake in edit mode too.
                if (m_CurrentCategory != null && m_CurrentCategory.Name.Equals(strOldName) == false)
                    CurrentCategory_EditingAnimationChange();

            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Builds and caches the item list for pc without showing it; a category already in the
        /// cache is left as it is. Used by the background build and to rebuild the favorites
        /// category after a change.
        /// </summary>
        internal void CreatePaletteCategoriesBackground(PaletteCategory pc)
        {
            try
            {               
                StackPanel spCurrentItems = null;
                if (!m_ItemsDictionary.TryGetValue(pc.Id, out spCurrentItems))
                {
                    spCurrentItems = new StackPanel();
                    spCurrentItems.Orientation = System.Windows.Controls.Orientation.Vertical;

                    m_ItemsDictionary.Add(pc.Id, spCurrentItems);

                    for (int i = 0; i < pc.Items.Count; i++)
                    {
                        CreateItem(pc.Items[i], spCurrentItems);
                    }

                }                    
            }
            catch (System.Exception )
            {
            }
        }

        //----------------------------------------------------
        public void rcResizeBottom_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Shows the resize cursor for the border element under the mouse.
                m_Resizer.displayResizeCursor(sender);
            }
            catch (System.Exception )
            {
            }
        }
        public void rcResizeBottom_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // The resize cursor is kept while a border resize is under way and reset only
                // otherwise.
                if (DuringResize == false)
                {
                    m_Resizer.resetCursor();
                }
            }
            catch (System.Exception )
            {
            }
        }
        /// <summary>
        /// For a left press on the bottom border, DuringResize is true and ResizeMode is NoResize
        /// while the resizer runs. Minimize, MinimizeSideBar and the splitter logic in
        /// Window_MouseMove all check DuringResize and do nothing in that time. The previous mode
        /// is restored when the call returns.
        /// </summary>
        public void rcResizeBottom_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    DuringResize = true;

                    ResizeMode bkpResizeMode = this.ResizeMode;
                    this.ResizeMode = ResizeMode.NoResize;
                    m_Resizer.resizeWindow(sender);
                    this.ResizeMode = bkpResizeMode;

                    DuringResize = false;

                    m_Resizer.resetCursor();
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// The preview text always follows the hovered item. The image changes only when the item
        /// has preview images, so otherwise the previous image stays.
        /// </summary>
        public void PaletteItem_MouseEnter( PaletteItem pi )
        {
            if (m_SideBar != null)
            {
                m_SideBar.PreviewText = pi.PreviewText;
                if ( pi.PreviewImages != null && pi.PreviewImages.Count > 0 )
                {
                    m_SideBar.PreviewImage = this.BitmapUtils.GetImage(pi.PreviewImages[0], this.PaletteData.PreviewResourceDll, true);
                }
            }
        }
        /// <summary>
        /// Commands are sent only while the parent window is enabled. Argument separators become
        /// spaces first, then command separators become semicolons. With argument separator "|" and
        /// command separator "#", "A|x#B" is sent as "A x;B".
        /// </summary>
        public void IssueCommand( string command )
        {
            try
            {
                if (m_Palette != null && NativeMethods.IsWindowEnabled(m_hwndParent) == true)
                {
                    if (String.IsNullOrEmpty(this.PaletteData.SeparatorCommandArguments) == false)
                    {
                        command = command.Replace(this.PaletteData.SeparatorCommandArguments, " ");
                    }

                    if (String.IsNullOrEmpty(this.PaletteData.SeparatorCommands) == false)
                    {
                        command = command.Replace(this.PaletteData.SeparatorCommands, ";");
                    }
                    
                    m_Palette.IssueCommand(command);
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Same separator rewriting as IssueCommand, then the command goes to the owner together
        /// with noInputElements.
        /// </summary>
        public void IssueRevitCommand(string command, int noInputElements)
        {
            try
            {
                if (m_Palette != null && NativeMethods.IsWindowEnabled(m_hwndParent) == true)
                {
                    if (String.IsNullOrEmpty(this.PaletteData.SeparatorCommandArguments) == false)
                    {
                        command = command.Replace(this.PaletteData.SeparatorCommandArguments, " ");
                    }

                    if (String.IsNullOrEmpty(this.PaletteData.SeparatorCommands) == false)
                    {
                        command = command.Replace(this.PaletteData.SeparatorCommands, ";");
                    }

                    m_Palette.IssueRevitCommand(command, noInputElements);
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Changes the state of every item with the given Id. On screen only PaletteItemCtrl
        /// controls of the shown category are updated; the cached lists of other categories and
        /// side bar list items are not. In the data, CurrentState is set on matching items in every
        /// category of the current group.
        /// </summary>
        public void SetItemState( string id, int nState )
        {
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;
                if ( spItems != null )
                {
                    foreach ( object sp in spItems.Children )
                    {
                        // The cast expects every child of the item list to be a row StackPanel.
                        foreach ( object ui in ( sp as StackPanel ).Children )
                        {
                            PaletteItemCtrl pic = ui as PaletteItemCtrl;
                            if ( pic != null && pic.PaletteItem.Id == id )
                            {
                                pic.SetItemState( nState );
                            }
                        }
                    }
                }

                foreach ( PaletteCategory pc in CurrentCategories )
                {
                    foreach ( PaletteItem pi in pc.Items )
                    {
                        if ( pi.Id == id )
                        {
                            pi.CurrentState = nState;
                        }
                    }
                }
            }
            catch ( System.Exception )
            {
            }
        }

        // set focus
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Focus is taken only when the parent is enabled and the owner reports no active
            // command. In that case the focused handle is kept for Window_MouseLeave to restore;
            // otherwise it is cleared so nothing is restored later.
            int nCmdActive = 0;
            m_Palette.IsCommandActive(out nCmdActive);
            if (NativeMethods.IsWindowEnabled(HwndParent) == false || nCmdActive != 0)
            {
                m_PreviousFocusedHwnd = new IntPtr(0);
                return;
            }

            m_PreviousFocusedHwnd = NativeMethods.GetFocus();
            Focus();
        }
        /// <summary>
        /// Hands focus back only if this window still holds it and a handle was saved on enter.
        /// With auto-hide on, the timer restarts on every leave, so leaving and re-entering within
        /// 700 ms postpones hiding. Leaving with the left button held, as when dragging past the
        /// edge, re-balances the columns.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // restore focus
                if (NativeMethods.GetFocus() == m_hWnd && m_PreviousFocusedHwnd != new IntPtr(0))
                {
                    NativeMethods.SetFocus(m_PreviousFocusedHwnd);
                }

                // signal auto hide
                if (AutoHide)
                {
                    if (m_Timer == null)
                    {
                        // The timer repeats by default, so Timer_Elapsed stops it before acting.
                        m_Timer = new System.Timers.Timer(700);
                        m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
                    }
                    else
                    {
                        m_Timer.Stop();
                    }
                    m_Timer.Start();
                }

                if(e.LeftButton == MouseButtonState.Pressed)
                {
                    RecomputeWindowSize();
                }
            }
            catch ( System.Exception )
            {
            }
        }

        // timer (used for auto hide) fired
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the check and the minimize run on the
            // UI thread. The timer is stopped first so it cannot fire again. Nothing happens if
            // the mouse is back over the window.
            try
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    if (m_Timer != null)
                    {
                        m_Timer.Stop();
                    }

                    // if mouse is still over - do nothing
                    if (IsMouseOver == true)
                        return;

                    Minimize(true);

                }));
            }
            catch ( System.Exception )
            {
            }
        }
        /// <summary>
        /// Refreshes the parent rectangle and the shared dock offsets before a drag, which
        /// Window_LocationChanged then snaps against. A zero parent handle leaves both unchanged.
        /// </summary>
        public void RecalcParentRect()
        {
            try
            {
                if ( HwndParent != new IntPtr( 0 ) )
                {
                    NativeMethods.GetWindowRect( HwndParent, out m_ParentRect );
                    GetChildWindows( HwndParent );
                }
            }
            catch ( System.Exception )
            {
            }
        }

        // dock when snapping
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // While dragged, with a parent and docking on, the window snaps when its left edge is
            // within 50 pixels of the parent's left dock edge, or its right edge within 50 of the
            // right one. With parent Left 0 and offset 10, Left 45 is below 60 and becomes 10.
            // With parent Right 1920, offset 10 and width 300, any Left above 1560 becomes 1610.
            // The location is saved on every move.
            try
            {
                if ( DuringDragMove == true && HwndParent != new IntPtr( 0 ) && ShouldDock == true )
                {
                    if ( ( Left < 50 + m_dParentDockOffsetLeft + m_ParentRect.Left ) )
                    {
                        Left = m_dParentDockOffsetLeft + m_ParentRect.Left;
                    }
                    else if ( ( m_ParentRect.Right - m_dParentDockOffsetRight - ( Left + ActualWidth ) ) < 50 )
                    {
                        Left = m_ParentRect.Right - m_dParentDockOffsetRight - ActualWidth;
                    }
                }

                SaveLocationInfo();
            }
            catch ( System.Exception )
            {
            }
        }

        public void ShowPaletteWindow(bool bShow)
        {
            if (m_Palette != null)
            {
                // The second argument is always true here.
                m_Palette.ShowPaletteWindow(bShow, true);
            }
        }

        /// <summary>
        /// Starts both offsets from 10 and lets EnumWindow add the widths of matching child
        /// windows. The parent handle is passed as the callback data so EnumWindow can keep only
        /// direct children.
        /// </summary>
        public static void GetChildWindows( IntPtr parent )
        {
            try
            {
                m_dParentDockOffsetLeft = 10;
                m_dParentDockOffsetRight = 10;

                NativeMethods.EnumWindowProc childProc = new NativeMethods.EnumWindowProc( EnumWindow );
                NativeMethods.EnumChildWindows( parent, childProc, parent );
            }
            catch ( System.Exception )
            {
            }
        }

        // get all children of the parent's parent - to detect panels on the right (it's children of the main window)
        private static bool EnumWindow( IntPtr handle, IntPtr pointer )
        {
            // Counts only direct children of the handle passed in pointer. Each visible child with
            // flag 0x4000 at GetWindowLong index -16 adds its width to the right offset, and each
            // with flag 0x1000 adds to the left offset. A child with both flags adds to both.
            try
            {
                // get the parent
                if ( NativeMethods.GetParent( handle ) == pointer )
                {
                    // if it's dockable window - get the position
                    if ( ( NativeMethods.GetWindowLong( handle, -16 ) & 0x4000 ) != 0 )
                    {
                        NativeMethods.RECT rectDockable;
                        NativeMethods.GetWindowRect( handle, out rectDockable );
                        
                        // if width diff is > 0 - then the window is visible
                        if ( rectDockable.Right - rectDockable.Left > 0 )
                        {
                            // Widths accumulate, so two visible docked panels of 200 and 250
                            // pixels give a right offset of 10 + 450 = 460.
                            m_dParentDockOffsetRight += rectDockable.Right - rectDockable.Left;
                        }
                    }

                    // window on the left - the left window is a child of the main window
                    if ( ( NativeMethods.GetWindowLong( handle, -16 ) & 0x1000 ) != 0 )
                    {
                        NativeMethods.RECT rectChild;
                        NativeMethods.GetWindowRect( handle, out rectChild );

                        // if width diff is > 0 - then the window is visible
                        if ( rectChild.Right - rectChild.Left > 0 )
                        {
                            m_dParentDockOffsetLeft += rectChild.Right - rectChild.Left;
                        }
                    }
                }
            }
            catch ( System.Exception )
            {
            }

            // always return true to ensure enumaration of all child windows
            return(true);
        }

        /// <summary>
        /// Does nothing while a resize is under way. Restoring applies only when the window is at
        /// most 25 pixels above MinHeight; it takes the saved height, or 350 when the saved one is
        /// also that small. Minimizing saves the height only when not already minimized (or none is
        /// saved), so a second minimize cannot overwrite it with the collapsed height. Side bar
        /// windows lose and regain resizing to match. A restore request on an already tall window
        /// changes nothing, not even IsMinimized.
        /// </summary>
        public void Minimize(bool bMinimize)
        {
            try
            {
                if (DuringResize == true)
                {
                    return;
                }
                // With MinHeight 30, any height up to 55 counts as collapsed and can be restored.
                if (ActualHeight <= (MinHeight + 25) && bMinimize == false)
                {
                    if(m_dBkpHeight <= (MinHeight + 25))
                    {
                        Height = 350;
                    }
                    else
                    {
                        Height = m_dBkpHeight;
                    }
                    IsMinimized = bMinimize;

                    if (m_bHasSideBar)
                        ResizeMode = ResizeMode.CanResize;
                }
                else if (bMinimize == true)
                {
                    if (IsMinimized == false || m_dBkpHeight == 0)
                    {
                        // Before layout ActualHeight is 0, so the requested Height is saved
                        // instead.
                        m_dBkpHeight = ActualHeight > 0 ? ActualHeight : Height;
                    }

                    Height = MinHeight;
                    IsMinimized = bMinimize;

                    if (m_bHasSideBar)
                        ResizeMode = ResizeMode.NoResize;
                }
            }
            catch ( System.Exception )
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // minimized?
            Minimize( IsMinimized );

            WindowInteropHelper wih = new WindowInteropHelper( Window.GetWindow(this) );
            // The native handle exists only once the window is loaded; mouse-leave focus handling
            // compares against it.
            m_hWnd = wih.Handle;

            // First width pass with no offsets, now that the controls have actual sizes.
            CalculateWidth(0, 0, 0);

            if (m_bHasSideBar && m_SideBar != null)
            {
                // The saved width is applied both before and after MinimizeSideBar, because
                // collapsing there runs RecomputeWindowSize, which can overwrite m_dSideBarWidth
                // with the right column's current width.
                if (m_Palette.SideBarWidth > 0)
                {
                    this.m_dSideBarWidth = m_Palette.SideBarWidth;
                }
                MinimizeSideBar(!m_Palette.SideBarVisible);

                if (m_Palette.SideBarWidth > 0)
                {
                    this.m_dSideBarWidth = m_Palette.SideBarWidth;
                }

                // Only side bar windows hook window messages, so only they return focus to the
                // parent after a move or resize ends.
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(WndProc);
            }

            m_bHasLoaded = true;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled is left false and zero returned, so WPF still processes the message
            // normally.
            if(msg == 0x0232) // WM_EXITSIZEMOVE
            {
                NativeMethods.SetFocus(m_hwndParent);
            }
            return IntPtr.Zero;
        }

        private void Window_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            try
            {
                if ( m_Palette != null )
                {
                    // Saved whenever visibility flips, so a window hidden and shown again reopens
                    // at its last position.
                    SaveLocationInfo();
                }
            }
            catch ( System.Exception )
            {
            }
        }

        /// <summary>
        /// Coordinates are truncated to int. Top 100.7 with height 400 is saved as top 100 and
        /// bottom 500. While minimized the bottom uses the saved expanded height, so a restart
        /// reopens at full size. The side bar width is the right column's width, or the stored
        /// width when the bar is collapsed and the column is empty. Visibility is saved as 1 or 0
        /// and stays 0 without a side bar.
        /// </summary>
        internal void SaveLocationInfo()
        {
            try
            {
                if ( m_Palette != null )
                {
                    int nSideBarVisible = 0;
                    int nSideBarWidth = (int)cdRightColumn.ActualWidth;
                    if (m_bHasSideBar)
                    {
                        nSideBarVisible = m_SideBar.IsMinimized ? 0 : 1;
                        if(m_SideBar.IsMinimized)
                        {
                            nSideBarWidth = (int)m_dSideBarWidth;
                        }
                    }
                    double actualHDone = IsMinimized ? m_dBkpHeight : ActualHeight;
                    m_Palette.SaveLocationInfo( (int)Top, (int)( Top + actualHDone ), (int)Left, (int)( Left + ActualWidth ), nSideBarWidth, nSideBarVisible );
                }
            }
            catch ( System.Exception )
            {
            }
        }

        /// <summary>
        /// Recomputes both columns from the left grid's actual width and the window width. With the
        /// side bar expanded each column keeps at least 120 pixels and the window at least 240.
        /// With it collapsed, the first call stores the right column width, empties that column and
        /// sizes the window to the left column; later calls give the whole window to the left
        /// column. Item widths and the scroll width then follow the left column.
        /// </summary>
        public void RecomputeWindowSize()
        {
            try
            {
                double dNewLeftColumnWidth = MainGrid.ActualWidth;
                double dNewRightColumnWidth = this.ActualWidth - dNewLeftColumnWidth;

                // Returns when layout has not run yet or no side bar exists, leaving the columns
                // as they are.
                if (dNewLeftColumnWidth <= 0 || m_SideBar == null)
                    return;

                // handle right column
                if (m_SideBar.IsMinimized == false)
                {
                    // set minimize widths
                    cdRightColumn.MinWidth = 120;
                    cdLeftColumn.MinWidth = 120;
                    MinWidth = 120 * 2;

                    if (dNewRightColumnWidth < cdRightColumn.MinWidth)
                    {
                        // If the side bar would be narrower than 120, the window grows instead.
                        // ActualWidth 400 with a 320-pixel grid gives 80, so the window becomes
                        // 440 and the side bar 120.
                        this.Width = this.ActualWidth + cdRightColumn.MinWidth - dNewRightColumnWidth;
                        dNewRightColumnWidth = cdRightColumn.MinWidth;
                    }

                    // Setting the right column as star re-sizes the left column too, so the next
                    // line pins the left column back to its width.
                    cdRightColumn.Width = new GridLength(dNewRightColumnWidth, GridUnitType.Star); // this forces the left one to be adjusted too (star)
                    cdLeftColumn.Width = new GridLength(dNewLeftColumnWidth); // force it back
                    m_SideBar.SetWidth(dNewRightColumnWidth);
                    spSideBar.Margin = new Thickness
                    {
                        Top = spTitle.ActualHeight + 5,
                        Bottom = 0
                    };
                }
                else
                {
                    if (dNewLeftColumnWidth < cdLeftColumn.MinWidth)
                    {
                        dNewLeftColumnWidth = cdLeftColumn.MinWidth;
                    }

                    // A non-zero right MinWidth means the side bar has just been collapsed. Its
                    // width is stored for MinimizeSideBar to restore, and the column minimum is
                    // cleared so it can shrink to 0.
                    if(cdRightColumn.MinWidth != 0)
                    {
                        this.MinWidth = 120;
                        m_dSideBarWidth = cdRightColumn.ActualWidth;
                        cdRightColumn.MinWidth = 0;
                        cdRightColumn.Width = new GridLength(0);

                        this.Width = dNewLeftColumnWidth;  // force the size
                    }
                    else
                    {
                        // On later calls while collapsed, the left grid simply takes the whole
                        // window width.
                        dNewLeftColumnWidth = this.ActualWidth;
                        MainGrid.Width = dNewLeftColumnWidth;
                    }
                    cdLeftColumn.Width = new GridLength(dNewLeftColumnWidth, GridUnitType.Star); // force it back
                }

                if (m_Title != null)
                    m_Title.SetWidth(dNewLeftColumnWidth);

                // The item background covers the left column minus the category panel.
                gridBkgItems.Width = dNewLeftColumnWidth - spCategory.ActualWidth;

                // apply to everyone
                double dScrollItemsWidth = MainGrid.ActualWidth - spCategory.ActualWidth - 20;
                StackPanel spItems = ScrollItems.Content as StackPanel;
                if (spItems != null)
                {
                    foreach (StackPanel sp in spItems.Children)
                    {
                        foreach (UIElement ui in sp.Children)
                        {
                            if(this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                            {
                                if (ui.GetType() == typeof(PaletteListItemCtrl))
                                {
                                    PaletteListItemCtrl plic = ui as PaletteListItemCtrl;
                                    if (plic != null)
                                    {
                                        plic.SetItemWidth(dScrollItemsWidth);
                                    }
                                }
                                else if (ui.GetType() == typeof(NewPaletteItemCtrl))
                                {
                                    NewPaletteItemCtrl npic = ui as NewPaletteItemCtrl;
                                    if (npic != null)
                                    {
                                        npic.SetItemWidth(dScrollItemsWidth);
                                    }
                                }
                            }
                        }
                    }
                }

                double dVerticalScrollBarOffset = 0;
                if(ScrollItems.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible)
                    dVerticalScrollBarOffset = 5;
                // The scroll area is the item width plus 15, plus 5 more when the vertical scroll
                // bar is hidden.
                ScrollItems.Width = dScrollItemsWidth + dVerticalScrollBarOffset + 15;
            }
            catch ( System.Exception )
            {
            }
        }

        /// <summary>
        /// Emulates a splitter between the palette and the side bar. It applies only in side bar
        /// style with the bar expanded and no resize, scroll-bar drag or item drag under way.
        /// Within 10 pixels either side of the title bar's right edge, below the title and above
        /// the bottom 10 pixels, the cursor becomes SizeWE. Dragging there moves the left column
        /// edge to the mouse X, but only while the left column keeps its minimum plus 15 and the
        /// right column keeps its minimum plus 5.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.PaletteData.PaletteDisplayStyle != (int)(PaletteDisplayStyle.POSITION_SIDEBAR)
                    || m_bHasSideBar == false || DuringResize == true || m_SideBar.IsMinimized == true || DuringScrollItems == true) // when dragging "Scrollitems" shouldn't do anything
                    return;

                if (m_bDuringDragMoveItem == true)
                    return;

                Point pt = e.GetPosition(this);

                double dTitleWidthTest;
                double dTitleWidthTest2;
                double dTitleHeightTest;

                dTitleWidthTest = spTitle.ActualWidth - 10;
                dTitleWidthTest2 = spTitle.ActualWidth + 10;
                dTitleHeightTest = spTitle.ActualHeight + 5;

                if (pt.X > dTitleWidthTest && pt.X < dTitleWidthTest2 && pt.Y > dTitleHeightTest && pt.Y < ActualHeight - 10)
                {
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    // The resize cursor is kept while the button is still down, so a fast drag
                    // that leaves the strip continues.
                    if (Cursor == Cursors.SizeWE && e.LeftButton != MouseButtonState.Pressed)
                    {
                        Cursor = Cursors.Arrow;
                    }
                }

                if(e.LeftButton == MouseButtonState.Pressed && Cursor == Cursors.SizeWE)
                {
                    // DuringResize stays true while the columns are recomputed, so nested Minimize
                    // and MinimizeSideBar calls are ignored.
                    DuringResize = true;

                    ResizeMode bkpResizeMode = this.ResizeMode;
                    this.ResizeMode = ResizeMode.NoResize;

                    if(pt.X > (cdLeftColumn.MinWidth + 15) && ((this.ActualWidth - pt.X - 5) > cdRightColumn.MinWidth))
                    {
                        MainGrid.Width = pt.X;
                        cdLeftColumn.Width = new GridLength(pt.X);
                        RecomputeWindowSize();
                    }
                    else
                        Cursor = Cursors.Arrow;

                    this.ResizeMode = bkpResizeMode;
                    DuringResize = false;
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Ignored during a resize. Collapsing only tells the side bar and the hide button; the
        /// columns are re-balanced on a later RecomputeWindowSize. Expanding gives the right column
        /// its 120-pixel minimum and the stored width, and widens the window by that width. When
        /// MainGrid.Width is unset (NaN fails the &gt; 0 test) its actual width is used.
        /// </summary>
        public void MinimizeSideBar(bool bMinimize)
        {
            if (DuringResize == true)
            {
                return;
            }
            m_SideBar.Minimize(bMinimize);
            m_HideButton.UpdateMinimizeButton();

            if (!bMinimize)
            {
                m_SideBar.Visibility = System.Windows.Visibility.Visible;

                cdRightColumn.MinWidth = 120;
                cdRightColumn.Width = new GridLength(m_dSideBarWidth, GridUnitType.Star);
                cdLeftColumn.Width = new GridLength(MainGrid.ActualWidth, GridUnitType.Star);

                if(MainGrid.Width > 0)
                    Width = MainGrid.Width + m_dSideBarWidth;
                else
                    Width = MainGrid.ActualWidth + m_dSideBarWidth;

                RecomputeWindowSize();
            }
        }

        /// <summary>
        /// Chooses the favorite action, tooltip text and icon for a side bar list item.
        /// FavoritesCategoryId is used as an index into CurrentCategories; a negative value leaves
        /// img null and the tooltip text unchanged. Inside the favorites category the action is
        /// InFavorites. Elsewhere it is Remove when an item with the same Command is already in
        /// favorites, and Add otherwise. Prompt text comes from the translations file with an
        /// English fallback.
        /// </summary>
        public void GetPaletteListItemMouseOverData(PaletteListItemCtrl pListItem, ref System.Windows.Controls.ToolTip favToolTip, out ImageBrush img)
        {
            // The tooltip is created on first use and reused after, because the caller passes it
            // by ref.
            if(favToolTip == null)
                favToolTip = new System.Windows.Controls.ToolTip();

            img = null;

            if (m_PaletteData.FavoritesCategoryId < 0)
                return;

            int nCurrentCategoryIndex = -1;
            // Position of the current category by reference, compared with the favorites index
            // below; -1 when not found.
            for (int i = 0; i < CurrentCategories.Count; i++)
            {
                if(m_CurrentCategory == CurrentCategories[i])
                {
                    nCurrentCategoryIndex = i;
                    break;
                }
            }

            if (nCurrentCategoryIndex == this.PaletteData.FavoritesCategoryId)
            {
                pListItem.ListItemType = PaletteListItemCtrl.ItemType.InFavorites;
                string sRemoveFavorites = "";
                Translations.ReadPrompt(m_sPromptsXML, "UXPalette_2", "Remove from favorites",
                           ref sRemoveFavorites);
                favToolTip.Content = sRemoveFavorites;
                img = new ImageBrush(BitmapUtils.GetImageFromAppResources("Remove.png"));

                return;
            }
            
            bool bCheck = false;
            // Favorites membership is decided by equal Command strings, not by object identity.
            for (int i = 0; i < CurrentCategories[m_PaletteData.FavoritesCategoryId].Items.Count; i++)
            {
                if (CurrentCategories[m_PaletteData.FavoritesCategoryId].Items[i].Command == pListItem.PaletteItem.Command)
                {
                    bCheck = true;
                    break;
                }
            }

            if (bCheck == true)
            {
                string sRemoveFavorites = "";  // in favorites
                Translations.ReadPrompt(m_sPromptsXML, "UXPalette_2", "Remove from favorites",
                           ref sRemoveFavorites);
                favToolTip.Content = sRemoveFavorites;
                pListItem.ListItemType = PaletteListItemCtrl.ItemType.Remove;
                img = new ImageBrush(BitmapUtils.GetImageFromAppResources("FavoriteOn.png"));
            }
            else
            {
                string sAddFavorites = ""; // not in favorites
                Translations.ReadPrompt(m_sPromptsXML, "UXPalette_1", "Add to favorites",
                           ref sAddFavorites);
                favToolTip.Content = sAddFavorites;
                pListItem.ListItemType = PaletteListItemCtrl.ItemType.Add;
                img = new ImageBrush(BitmapUtils.GetImageFromAppResources("FavoriteOff.png"));
            }
        }
        /// <summary>
        /// Applies the action chosen by GetPaletteListItemMouseOverData. Removal first tries the
        /// exact object, then the first favorite with the same Command. Adding appends the same
        /// PaletteItem object, so it is referenced from two categories. The favorites list is then
        /// rebuilt in the cache, re-shown if it is the displayed category, and the palette is
        /// saved.
        /// </summary>
        public void OnPaletteListItem_ImageClick(PaletteListItemCtrl pListItem)
        {
            try
            {
                PaletteItem pItem = pListItem.PaletteItem;

                if (pListItem.ListItemType == PaletteListItemCtrl.ItemType.InFavorites ||
                    pListItem.ListItemType == PaletteListItemCtrl.ItemType.Remove
                    )
                {
                    if (!CurrentCategories[m_PaletteData.FavoritesCategoryId].Items.Remove(pItem))
                    {
                        PaletteItem pItemInFav = null;
                        for (int i = 0; i < CurrentCategories[m_PaletteData.FavoritesCategoryId].Items.Count; i++)
                        {
                            if (CurrentCategories[m_PaletteData.FavoritesCategoryId].Items[i].Command == pListItem.PaletteItem.Command)
                            {
                                pItemInFav = CurrentCategories[m_PaletteData.FavoritesCategoryId].Items[i];
                                break;
                            }
                        }
                        if (pItemInFav != null)
                            CurrentCategories[m_PaletteData.FavoritesCategoryId].Items.Remove(pItemInFav);
                    }
                }
                else if (pListItem.ListItemType == PaletteListItemCtrl.ItemType.Add)
                {
                    CurrentCategories[m_PaletteData.FavoritesCategoryId].Items.Add(pItem);
                }

                // The cache is keyed by category Id, while FavoritesCategoryId is an index, so
                // this drops the cached list whose Id is the index's text; "2" for index 2.
                this.m_ItemsDictionary.Remove(m_PaletteData.FavoritesCategoryId.ToString());
                CreatePaletteCategoriesBackground(CurrentCategories[m_PaletteData.FavoritesCategoryId]);

                int nCurrentCategoryIndex = -1;
                for (int i = 0; i < CurrentCategories.Count; i++)
                {
                    if ( m_CurrentCategory == CurrentCategories[i] )
                    {
                        nCurrentCategoryIndex = i;
                        break;
                    }
                }
                
                if(nCurrentCategoryIndex == m_PaletteData.FavoritesCategoryId)
                    SetCurrentPaletteCategory(CurrentCategories[m_PaletteData.FavoritesCategoryId]);

                m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml"); 
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Re-reads the settings file and applies it to every visible part. It ends both editing
        /// modes first, which saves the palette. Opacity and background colour are re-applied, then
        /// each control refreshes itself while the last category and last regular item widths are
        /// measured. A changed column count rebuilds all category buttons and clears the item
        /// cache. Width offsets from changed column count, item width or category width go to
        /// CalculateWidth.
        /// </summary>
        public void UpdateAccordingToDefaultSettings()
        {
            try
            {
                ItemEditing = false;
                CategoryEditing = false;
                // Loads into the existing SettingsData object, so every control holding this
                // object sees the new values.
                m_GeneralSettings.Deserialize(SettingsFilePath);

                double dCurrItemWidth = 0;
                double dCurrCategoryWidth = 0;

                // opacity changed
                rcBkgItemsColor.Opacity = m_GeneralSettings.Opacity;
                rcBkgItemsImage.Opacity = m_GeneralSettings.Opacity;

                // background
                SolidColorBrush scb = new SolidColorBrush();
                scb.Color = (Color)ColorConverter.ConvertFromString(this.m_GeneralSettings.BkgColor);
                rcBkgItemsColor.Fill = scb;

                m_Title.UpdateAccordingToDefaultSettings();

                // sidebar ?
                if(m_bHasSideBar)
                {
                    m_SideBar.UpdateAccordingToDefaultSettings();
                }

                // categories
                foreach ( UIElement ui in spCategory.Children )
                {
                    if ( ui.GetType() != typeof( PaletteCategoryCtrl ) )
                        continue;
                    PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                    if ( pcc != null )
                    {
                        pcc.UpdateAccordingToDefaultSettings();
                        // Keeps the width of the last category button; all buttons are expected to
                        // share one width.
                        dCurrCategoryWidth = pcc.ActualWidth;
                    }
                }

                StackPanel spItems = ScrollItems.Content as StackPanel;
                if ( spItems != null )
                {
                    foreach ( StackPanel sp in spItems.Children )
                    {
                        foreach ( UIElement ui in sp.Children )
                        {
                            if(this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                            {
                                PaletteListItemCtrl plic = ui as PaletteListItemCtrl;
                                if ( plic != null )
                                {
                                    plic.UpdateAccordingToDefaultSettings();
                                }
                            }
                            else
                            {
                                PaletteItemCtrl pic = ui as PaletteItemCtrl;
                                if ( pic != null )
                                {
                                    // Only regular items measure the item width, since separators,
                                    // row enders and dummies have other sizes.
                                    if ( !pic.PaletteItem.IsRowEnder && !pic.PaletteItem.IsDummy && !pic.PaletteItem.AddSeparator )
                                        dCurrItemWidth = pic.ActualWidth;

                                    pic.UpdateAccordingToDefaultSettings();
                                }
                            }
                        }
                    }
                }

                bool bNewItemsInCategory = false;
                if(this.PaletteData.PaletteDisplayStyle != (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                {
                    // Rows were laid out for the old column count, so all categories are rebuilt
                    // and the cache dropped. The current one is rebuilt at the end.
                    if ( m_nNumberOfItemColumns != m_GeneralSettings.PaletteItemColumns )
                    {
                        bNewItemsInCategory = true;
                        spCategory.Children.Clear();
                        ScrollItems.Content = null;
                        m_ItemsDictionary.Clear();
                        for ( int i = 0; i < this.CurrentCategories.Count; i++ )
                        {
                            this.CreateCategory( this.CurrentCategories[i], i );
                        }
                    }
                }

                double dNewWidthOffset = 0;
                double dNewWidthOffsetCateg = 0;
                double dAdditionalOffset = 0;

                if(this.PaletteData.PaletteDisplayStyle != (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                {
                    if ( dCurrItemWidth > 0 )
                    {
                        if ( m_nNumberOfItemColumns != m_GeneralSettings.PaletteItemColumns )
                        {
                            // Adds (item width + 5) for each added column. Width 40 going from 2
                            // to 3 columns gives 45.
                            dNewWidthOffset += ( dCurrItemWidth + 5 ) * ( m_GeneralSettings.PaletteItemColumns - m_nNumberOfItemColumns );
                        }
                        if ( dCurrItemWidth != m_GeneralSettings.PaletteItemWidth )
                        {
                            // A changed item width scales by the new column count. 40 to 50 with 3
                            // columns adds 30.
                            dNewWidthOffset += ( m_GeneralSettings.PaletteItemWidth - dCurrItemWidth ) * m_GeneralSettings.PaletteItemColumns;
                        }

                        // Any change moves 2 pixels from the window offset to the scroll-only
                        // offset, and a hidden scroll bar removes 5 more. 45 becomes 43 and then
                        // 38.
                        if (dNewWidthOffset != 0)
                        {
                            dAdditionalOffset = 2;
                            dNewWidthOffset -= dAdditionalOffset;
                        }

                        if (ScrollItems.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Visible)
                        {
                            dNewWidthOffset -= 5;
                        }
                    }
                }

                if ( dCurrCategoryWidth != m_GeneralSettings.PaletteCategoryWidth && dCurrCategoryWidth > 0 )
                {
                    // A category button going from 80 to 100 pixels gives a window offset of 20.
                    dNewWidthOffsetCateg += ( m_GeneralSettings.PaletteCategoryWidth - dCurrCategoryWidth );
                }

                if(dNewWidthOffset != 0 || dNewWidthOffsetCateg != 0)
                {
                    CalculateWidth( dNewWidthOffset, dNewWidthOffsetCateg, dAdditionalOffset);
                    if(m_bHasSideBar)
                    {
                        RecomputeWindowSize();
                    }
                }

                if ( bNewItemsInCategory )
                {
                    // Shows the rebuilt current category, using the new column count.
                    SetCurrentPaletteCategory( this.m_CurrentCategory );
                }

                // Remembered only at the end so the comparisons above still see the old count.
                m_nNumberOfItemColumns = m_GeneralSettings.PaletteItemColumns;
            }
            catch ( System.Exception )
            {
            }
        }

        /// <summary>
        /// An ElapsedEventHandler-shaped entry point that switches item editing on, but only when
        /// the palette allows editing.
        /// </summary>
        public void StartPaletteItemAnimation(object sender, ElapsedEventArgs e)
        {
            if (PaletteData.AllowEditing == true)
                ItemEditing = true;
        }
        /// <summary>
        /// Same as StartPaletteItemAnimation but for categories.
        /// </summary>
        public void StartPaletteCategoryAnimation(object sender, ElapsedEventArgs e)
        {
            if (PaletteData.AllowEditing == true)
                CategoryEditing = true;
        }
        /// <summary>
        /// Brings animations and placeholders in line with the current editing flags. Every item
        /// control shakes or stops to match ItemEditing. The new-item placeholder is added at the
        /// top of the list or removed. In side bar style it takes the size of the last list item,
        /// otherwise the settings-based size. Category buttons follow CategoryEditing the same way,
        /// and the new-category placeholder takes the size of the last button. The shown list and
        /// ScrollCategories must both have content.
        /// </summary>
        private void CurrentCategory_EditingAnimationChange()
        {
            double dHeight = 0;
            double dWidth = 0;

            StackPanel spItems = ScrollItems.Content as StackPanel;

            dHeight = this.GeneralSettings.PaletteItemHeight * 0.7;
            dWidth = this.GeneralSettings.PaletteItemWidth * this.GeneralSettings.PaletteItemColumns + 
                5 * (this.GeneralSettings.PaletteItemColumns - 1);

            foreach (StackPanel sp in spItems.Children)
            {
                foreach (UIElement ui in sp.Children)
                {
                    if(this.PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                    {
                        PaletteListItemCtrl plic = ui as PaletteListItemCtrl;
                        if ( plic != null )
                        {
                            dHeight = plic.ActualHeight;
                            dWidth = plic.ActualWidth;
                            if ( ItemEditing == true )
                                plic.StartItemAnimation();
                            else
                                plic.StopItemAnimation();
                        }
                    }
                    else
                    {
                        PaletteItemCtrl pic = ui as PaletteItemCtrl;
                        if (pic != null)
                        {
                            if (ItemEditing == true)
                                pic.StartItemAnimation();
                            else
                                pic.StopItemAnimation();
                        }
                    }
                }
            }

            // The placeholder is added only once; repeat calls in edit mode find it already
            // present.
            if(m_AddNewItemSP == null && ItemEditing == true)
            {
                m_AddNewItemSP = GetDummyStackPanelRect( null, dHeight, dWidth);
                spItems.Children.Insert(0, m_AddNewItemSP);
                RecomputeCurrentItemsMargins();
            }
            else if(m_AddNewItemSP != null && ItemEditing == false)
            {
                spItems.Children.Remove(m_AddNewItemSP);
                m_AddNewItemSP = null;
            }
            
            spItems = ScrollCategories.Content as StackPanel;
            // Removed before the loop so a later placeholder is not counted as a category.
            if (m_AddNewCategorySP != null && CategoryEditing == false)
            {
                spItems.Children.Remove( m_AddNewCategorySP );
                m_AddNewCategorySP = null;
            }
            foreach ( UIElement ui in spItems.Children )
            {
                if ( ui.GetType() != typeof( PaletteCategoryCtrl ) )
                    continue;
                PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                if ( pcc != null )
                {
                    dHeight = pcc.ActualHeight;
                    dWidth = pcc.ActualWidth;
                    if ( CategoryEditing == true )
                        pcc.StartItemAnimation();
                    else
                        pcc.StopItemAnimation();
                }
            }

            if ( m_AddNewCategorySP == null && CategoryEditing == true )
            {
                m_AddNewCategorySP = GetDummyStackPanelRect( null, dHeight, dWidth );

                // margins
                foreach ( NewPaletteItemCtrl pic in m_AddNewCategorySP.Children )
                {
                    pic.Margin = new Thickness(0, 4, 5, 6);
                    pic.IsCategory = true;
                }

                spItems.Children.Insert( 0, m_AddNewCategorySP );
            }
        }

        /// <summary>
        /// Removes at most one dummy item from the current category's data. With a negative
        /// argument it removes the first dummy; otherwise it removes the first dummy whose index
        /// differs from posCurrentDummy. Dummies at 2 and 5 with argument 2 remove the one at 5.
        /// Breaking right after RemoveAt keeps the foreach from continuing over the changed list.
        /// The palette is saved afterwards.
        /// </summary>
        private void DeleteDataDummy(int posCurrentDummy)
        {
            int nPos = 0;
            foreach (PaletteItem pi in m_CurrentCategory.Items)
            {
                if (pi.IsDummy == true)
                {
                    if (posCurrentDummy < 0 || (posCurrentDummy >= 0 && nPos != posCurrentDummy))
                    {
                        m_CurrentCategory.Items.RemoveAt(nPos);
                        break;
                    }
                }
                nPos++;
            }
            SavePaletteDataVals();
        }

        /// <summary>
        /// Moves the whole row holding the dragged separator to just before the target item's row,
        /// or just after it when bMoveBottom is set. If no row holds the separator, spToMove stays
        /// null.
        /// </summary>
        private void MoveSeparator(PaletteItemCtrl picCurrentItem, PaletteItemCtrl pic, bool bMoveBottom)
        {
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;
                StackPanel spToMove = null;
                foreach (StackPanel sp in spItems.Children)
                {
                    if (sp.Children.Contains(pic))
                    {
                        spToMove = sp;
                        spItems.Children.Remove(sp);
                        break;
                    }
                }

                int i = 0;
                foreach (object osp in spItems.Children)
                {
                    if((osp as StackPanel).Children.Contains( picCurrentItem ))
                    {
                        if (bMoveBottom)
                        {
                            // Indexes here are counted after the separator's row was removed, so i
                            // already matches the shrunken list.
                            spItems.Children.Insert(i + 1, spToMove);
                        }
                        else
                        {
                            spItems.Children.Insert(i, spToMove);
                        }
                        break;
                    }
                    i++;
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Closes the gap a removed dummy left between rows spStartPos and spEndPos. For each row
        /// in the range, the first item of the next row is appended, rows that start with a
        /// separator are skipped and rows left empty are removed. With 3 columns and rows [A,B],
        /// [C,D,E], [F], range 0 to 1 gives [A,B,C], [D,E,F] and drops the empty third row. If the
        /// row at the original end then exceeds the column count, its last item goes into a new row
        /// followed by an empty one. Returns true if any item moved.
        /// </summary>
        private bool RearrangeItems(int spStartPos, int spEndPos)
        {
            bool bReturn = false;
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;

                if (spStartPos == -1 || spEndPos == -1)
                    return bReturn;

                int nbkpStart = spStartPos;
                int nbkpEnd = spEndPos;
                int nSpNo = 0;

                PaletteItemCtrl c = null;
                StackPanel spFromAfter = null;

                for (; spStartPos <= spEndPos;spStartPos++)
                {
                    nSpNo = 0;
                    foreach (StackPanel sp in spItems.Children)
                    {
                        if (nSpNo == spStartPos)
                        {
                            // The last row has nothing below it to pull from.
                            if (nSpNo + 1 >= spItems.Children.Count ||
                                spItems.Children[nSpNo + 1].GetType() != typeof(StackPanel))
                            {
                                break;
                            }
                            if (sp.Children.Count > 0)
                            {
                                PaletteItemCtrl pic = sp.Children[0] as PaletteItemCtrl;
                                if (pic != null && pic.PaletteItem.AddSeparator == true)
                                {
                                    nSpNo++;
                                    continue;
                                }
                            }
                            spFromAfter = spItems.Children[nSpNo + 1] as StackPanel;

                            // An empty next row is removed and the row after it is used. If that
                            // one is also empty, the range ends one row earlier and the pass
                            // stops.
                            if (spFromAfter.Children.Count == 0)
                            {
                                spItems.Children.RemoveAt(nSpNo + 1);
                                if (nSpNo + 1 < spItems.Children.Count)
                                {
                                    spFromAfter = spItems.Children[nSpNo + 1] as StackPanel;
                                }
                                if (spFromAfter != null && spFromAfter.Children.Count == 0)
                                {
                                    spEndPos--;
                                    nSpNo += 2;
                                    break;
                                }
                            }

                            c = spFromAfter.Children[0] as PaletteItemCtrl;
                            // Items are never pulled up across a separator or from a row not
                            // starting with an item control.
                            if (c == null || c.PaletteItem.AddSeparator == true)
                                break;
                            spFromAfter.Children.RemoveAt(0);
                            sp.Children.Add(c);
                            bReturn = true;

                            // The source row is now empty, so it is removed and the range shrinks
                            // by one.
                            if (spFromAfter.Children.Count == 0)
                            {
                                spEndPos--;
                                spItems.Children.RemoveAt(nSpNo + 1);
                            }

                            break;
                        }
                        nSpNo++;
                    }
                }

                // verify items following end sp dummy pos
                spStartPos = nbkpStart;
                spEndPos = nbkpEnd;

                // The overflow check uses the original end index, restored above.
                if(spItems.Children.Count <= spEndPos)
                    return bReturn;

                StackPanel spNext = spItems.Children[spEndPos] as StackPanel;

                // Only a row with more items than columns is split, and only when its last element
                // is a regular item.
                if(spNext != null && spNext.Children.Count > this.m_GeneralSettings.PaletteItemColumns )
                {
                    c = spNext.Children[spNext.Children.Count - 1] as PaletteItemCtrl;

                    if (c == null || c.PaletteItem.AddSeparator == true)
                        return bReturn;

                    StackPanel spNewItems = new StackPanel();
                    spNewItems.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    StackPanel spEmpty = new StackPanel();
                    spEmpty.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    spNewItems.Children.Add(c);

                    if (spItems.Children.Count > spEndPos + 1)
                    {
                        spItems.Children.Insert(spEndPos + 1, spEmpty);
                        spItems.Children.Insert(spEndPos + 1, spNewItems);
                    }
                    else
                    {
                        spItems.Children.Add(spEmpty);
                        spItems.Children.Add(spNewItems);
                    }
                }

                RecomputeCurrentItemsMargins();
            }
            catch (System.Exception )
            {
            }
            return (bReturn);
        }

        /// <summary>
        /// Finds the first dummy item control in the shown rows and removes it. It reports the row
        /// as spStartPos, its 1-based position within the row as spCurrentPos, and the row itself
        /// as spDummy. After removal the scan runs again, now looking from that row for the first
        /// separator row, and reports that row index minus one as spEndPos. With no dummy all
        /// outputs stay -1 or null; with no later separator spEndPos stays -1.
        /// </summary>
        private void DeleteVisualDummy(out int spCurrentPos, out int spStartPos, out int spEndPos, out StackPanel spDummy)
        {
            spStartPos = -1;
            spEndPos = -1;
            spCurrentPos = -1;
            spDummy = null;

            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;
                int nSpNo = 0;
                int nNoPaletteItems = 0;
                bool bBreak = false;

                bool bKeepSearching = true;
                // The loop repeats while a pass removed a dummy. A pass that removes none, or
                // finds the separator, ends it.
                while (bKeepSearching)
                {
                    nSpNo = 0;
                    bKeepSearching = false;
                    foreach (StackPanel sp in spItems.Children)
                    {
                        nNoPaletteItems = 0;
                        foreach (UIElement ui in sp.Children)
                        {
                            if (ui.GetType() != typeof(PaletteItemCtrl))
                                continue;

                            nNoPaletteItems++;
                            PaletteItemCtrl pic = ui as PaletteItemCtrl;
                            if (pic != null)
                            {
                                if (pic.PaletteItem.IsDummy == true)
                                {
                                    spDummy = sp;
                                    sp.Children.Remove(ui);

                                    spCurrentPos = nNoPaletteItems;
                                    spStartPos = nSpNo;
                                    // start searching the end
                                    bKeepSearching = true;
                                    break;
                                }
                                if (spStartPos > -1 && pic.PaletteItem.AddSeparator == true)
                                {
                                    spEndPos = nSpNo;

                                    if(pic.PaletteItem.AddSeparator == true || spEndPos > spStartPos)
                                        spEndPos = spEndPos - 1;

                                    bBreak = true;
                                }
                            }
                        }

                        if(bBreak == true)
                        {
                            bKeepSearching = false;
                            break;
                        }
                        nSpNo++;
                    }
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Moves the drop placeholder next to picCurrentItem. It first removes the old dummy
        /// control and closes its gap. When dropping with a dummy present it only puts the dragged
        /// control back at the dummy's slot. Otherwise it finds the target's row and the row before
        /// the next separator, and inserts a new dummy control at the target position, or one to
        /// the right when bInsertRight is set and the row has room. Each row that overflows pushes
        /// its last item to the start of the next row; what still overflows at the end gets a new
        /// row followed by an empty one.
        /// </summary>
        private void RefreshPaletteItems(PaletteItemCtrl picCurrentItem, PaletteItem dummy, bool bInsertRight, bool bMovingStopped)
        {
            StackPanel spItems = ScrollItems.Content as StackPanel;

            int nSpNo = 0;
            int nNoPaletteItems = 0;
            bool bBreak = false;

            int nSpStart = -1;
            int nSpEnd = -1;
            int nItemPos = 0;
            int nItemPosToModify = 0;

            PaletteItemCtrl pic = null;
            StackPanel spDummy = null;

            DeleteVisualDummy(out nItemPos, out nSpStart, out nSpEnd, out spDummy);

            if(bMovingStopped == true && spDummy != null)
            {
                StackPanel spOldPos = null;
                // The saved position is 1-based, so subtracting 1 gives the child index where the
                // dummy was.
                int nOldPos = nItemPos - 1;

                foreach (StackPanel sp in spItems.Children)
                {
                    if (sp.Children.IndexOf(picCurrentItem) > -1)
                    {
                        spOldPos = sp;
                        break;
                    }
                }
                if(nOldPos >= 0 && spOldPos.Children.IndexOf(picCurrentItem) > -1)
                {
                    spOldPos.Children.Remove(picCurrentItem);
                    // A shorter row gets the control appended at its end.
                    if(spDummy.Children.Count > nOldPos)
                    {
                        spDummy.Children.Insert(nOldPos, picCurrentItem);
                        return;
                    }
                    else
                    {
                        spDummy.Children.Add(picCurrentItem);
                        return;
                    }
                    
                }
                return;
            }

            if (spDummy != null)
            {
                // Closes the hole the removed dummy left before the target is searched, so the
                // indexes below match the current rows.
                RearrangeItems(nSpStart, nSpEnd);
            }

            nSpStart = -1;
            nSpEnd = -1;
            nItemPos = -1;

            nSpNo = 0;
            nNoPaletteItems = 0;
            bBreak = false;

            foreach (StackPanel sp in spItems.Children)
            {
                nNoPaletteItems = 0;
                foreach (UIElement ui in sp.Children)
                {
                    if (ui.GetType() != typeof(PaletteItemCtrl))
                        continue;

                    nNoPaletteItems++;
                    pic = ui as PaletteItemCtrl;
                    if (pic != null)
                    {
                        if (pic == picCurrentItem)
                        {
                            nItemPosToModify = nNoPaletteItems;

                            nItemPos = nSpNo;
                        }
                        if (nItemPos > -1 && pic.PaletteItem.AddSeparator == true)
                        {
                            nSpEnd = nSpNo;
                            
                            if(pic.PaletteItem.AddSeparator == true || nSpEnd > nItemPos)
                                nSpEnd--;
                            bBreak = true;
                        }
                    }
                }

                if (bBreak == true)
                {
                    break;
                }
                nSpNo++;
            }

            // With no separator after the target, the cascade may run to the last row.
            if (nSpEnd == -1)
                nSpEnd = nSpNo;

            // A target that is the 2nd item in its row gives index 1, and 2 when inserting to its
            // right, as long as that is below the column count.
            int nNewItemPosToModify = nItemPosToModify - 1;
            if (bInsertRight == true && nNewItemPosToModify < GeneralSettings.PaletteItemColumns - 1)
                nNewItemPosToModify++;

            // Without a dummy item only the old placeholder is removed.
            if (dummy == null)
                return;

            pic = new PaletteItemCtrl(dummy, this);


            for (; nItemPos <= nSpEnd; nItemPos++)
            {
                nSpNo = 0;
                foreach (StackPanel sp in spItems.Children)
                {
                    if (nSpNo == nItemPos)
                    {
                        // last sp, avoid closing in middle of pane
                        if (sp.Children.Count == 0)
                        {
                            break;
                        }
                        if (pic != null)
                        {
                            sp.Children.Insert(nNewItemPosToModify, pic);
                        }

                        pic = null;
                        // remove the last item if exceeding
                        if (sp.Children.Count <= GeneralSettings.PaletteItemColumns)
                        {
                            // nothing more to do here
                            nItemPos = nSpEnd;
                            break;
                        }

                        pic = sp.Children[sp.Children.Count - 1] as PaletteItemCtrl;

                        // Separators are never pushed into the next row; the cascade stops before
                        // them.
                        if (pic == null || pic.PaletteItem.AddSeparator == true)
                        {
                            nItemPos = nSpEnd;
                            break;
                        }

                        sp.Children.RemoveAt(sp.Children.Count - 1);
                        if (pic.PaletteItem.IsDummy || pic.PaletteItem.AddSeparator)
                        {
                            nItemPos = nSpEnd;
                        }

                        // Items pushed down are inserted at the start of the next row.
                        nNewItemPosToModify = 0;
                        break;
                    }
                    nSpNo++;
                }
            }

            // An item still left over gets its own row after the end row, plus an empty row so the
            // next item starts below.
            if (pic != null)
            {
                StackPanel spNew = new StackPanel();
                spNew.Orientation = System.Windows.Controls.Orientation.Horizontal;
                StackPanel spEmpty = new StackPanel();
                spEmpty.Orientation = System.Windows.Controls.Orientation.Horizontal;
                spNew.Children.Add(pic);

                if (spItems.Children.Count > nSpEnd + 1)
                {
                    spItems.Children.Insert(nSpEnd + 1, spEmpty);
                    spItems.Children.Insert(nSpEnd + 1, spNew);
                }
                else
                {
                    spItems.Children.Add(spEmpty);
                    spItems.Children.Add(spNew);
                }
            }
        }

        /// <summary>
        /// Handles each drag step of an item in the grid style. Hovering a category button moves
        /// the item to the end of that category. Otherwise the item under the mouse becomes the
        /// target, with the side chosen by X, or the row edge by Y for separators. The first step
        /// lifts the dragged item to the end of the list. Later steps insert a dummy into data and
        /// rows next to the target. The drop replaces the dummy in data with the item, saves and
        /// rebuilds the list.
        /// </summary>
        public void MoveItemChanged(PaletteItemCtrl ctrl, bool bMovingStopped, bool bMovingJustStarted)
        {
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;

                PaletteItemCtrl picCurrentSelected = null;
                bool bRight = false;
                bool bVerticalAlign = false;
                bool bCheck = false;

                // check if changing category
                PaletteCategoryCtrl pcc;
                bool bCurrentItemIsInFavorites, bCurrentSelCategoryIsFavorites;
                MoveItem_GetCategoryData(bMovingStopped, out pcc, out bCurrentItemIsInFavorites, out bCurrentSelCategoryIsFavorites);

                // current selection has changed
                if (pcc != null)
                {
                    // Hovering a category takes the dragged item out of the shown rows and data,
                    // saves, clears any dummy, switches category and appends the item to the new
                    // category's last row.
                    bCheck = false;
                    PaletteItemCtrl tmpCTRL = null;

                    foreach (StackPanel sp in spItems.Children)
                    {
                        foreach (UIElement ui in sp.Children)
                        {
                            PaletteItemCtrl tmp = ui as PaletteItemCtrl;
                            if (tmp != null && tmp.PaletteItem.IsDummy == false && tmp.PaletteItem == ctrl.PaletteItem)
                            {
                                tmpCTRL = tmp;
                                sp.Children.Remove(ui);
                                m_CurrentCategory.Items.Remove(ctrl.PaletteItem);
                                SavePaletteDataVals();
                                bCheck = true;
                                break;
                            }
                        }
                        if (bCheck == true)
                        {
                            break;
                        }
                    }

                    int spCurrentPos = -1;
                    int spStartPos = -1;
                    int spEndPos = -1;
                    StackPanel spDummy = null;
                    // The outputs land in differently named locals. spEndPos gets the position in
                    // the row, spCurrentPos the dummy's row and spStartPos the row before the next
                    // separator, so the row range goes to RearrangeItems below.
                    DeleteVisualDummy(out spEndPos, out spCurrentPos, out spStartPos, out spDummy);
                    DeleteDataDummy(-1);

                    if (spDummy != null)
                    {
                        RearrangeItems(spCurrentPos, spStartPos);
                    }

                    SetCurrentPaletteCategory(pcc.Category);
                    spItems = ScrollItems.Content as StackPanel;

                    if (tmpCTRL != null)
                    {
                        StackPanel spcItems = null;
                        foreach (object sp in spItems.Children)
                        {
                            spcItems = (StackPanel)sp;
                        }
                        // A list with fewer than two rows gets a new row so the moved item does
                        // not join the only existing row.
                        if (spItems.Children.Count < 2)
                        {
                            spcItems = AddNewStackPanelForItems(spItems);
                        }
                        if ( spcItems != null )
                        {
                            spcItems.Children.Add( tmpCTRL );
                            if ( !m_CurrentCategory.Items.Contains( tmpCTRL.PaletteItem ) )
                                m_CurrentCategory.Items.Add( tmpCTRL.PaletteItem );
                            SavePaletteDataVals();
                        }
                    }

                    CurrentCategory_EditingAnimationChange();

                    m_CurrentPic = picCurrentSelected;
                    m_bCurrentInsertRight = bRight;
                    return;
                }

                //-------------------------------------
                // check if current selected element has changed
                foreach (StackPanel sp in spItems.Children)
                {
                    // Only rows whose vertical span contains the mouse are searched for a target
                    // item.
                    Point pt = Mouse.GetPosition(sp);

                    if (pt.Y > 0 && pt.Y < sp.ActualHeight)
                    {
                        foreach (UIElement ui in sp.Children)
                        {
                            if (ui.GetType() != typeof(PaletteItemCtrl))
                                continue;

                            PaletteItemCtrl pic = ui as PaletteItemCtrl;
                            pt = Mouse.GetPosition(pic);
                            if (pt.Y > 0 && pt.Y < pic.ActualHeight)
                            {
                                // For a dragged separator, the upper half of the hovered item
                                // targets the row's first item and the lower half its last, with
                                // bVerticalAlign set so MoveSeparator moves below.
                                if (ctrl.PaletteItem.AddSeparator == true)
                                {
                                    if (pt.Y > pic.ActualHeight / 2)
                                    {
                                        bVerticalAlign = true;
                                        picCurrentSelected = sp.Children[sp.Children.Count - 1] as PaletteItemCtrl;
                                    }
                                    else
                                        picCurrentSelected = sp.Children[0] as PaletteItemCtrl;
                                    bCheck = true;
                                    break;
                                }

                                // The right side reaches from the item's middle to half an item
                                // past its right edge, the left side from half an item before it
                                // to its middle. With width 40, X from 20 up to 60 is right and X
                                // from −20 up to 20 is left.
                                if (pt.X >= pic.ActualWidth / 2 && pt.X < 1.5 * pic.ActualWidth)
                                {
                                    picCurrentSelected = pic;
                                    bRight = true;
                                    bCheck = true;
                                    break;
                                }
                                else if (pt.X >= -pic.ActualWidth / 2 && pt.X < pic.ActualWidth / 2)
                                {
                                    picCurrentSelected = pic;
                                    bRight = false;
                                    bCheck = true;
                                    break;
                                }
                            }
                        }

                        if (bCheck == true)
                        {
                            break;
                        }
                    }
                }

                // Items are never dropped next to a separator.
                if (picCurrentSelected != null && picCurrentSelected.PaletteItem.AddSeparator == true)
                {
                    return;
                }

                // first time we moved over the item
                if (bMovingJustStarted && picCurrentSelected != null && ctrl.PaletteItem.AddSeparator == false)
                {
                    // remove the dummy item from data structure
                    // add it to the new position in data structure
                    // recreate item stack panel row

                    int spDummySPStartPos = -1;
                    int spDummySPEndPos = -1;
                    int nSpNo = 0;
                    bool bBreak = false;
                    bCheck = true;
                    PaletteItemCtrl tmpMove = null;

                    // On the first drag step the dragged item is removed from rows and data. The
                    // following pass finds the first row-ender or separator after its row, which
                    // bounds the gap to close. The item is then appended to the last row and the
                    // end of the data list.
                    while (bCheck == true)
                    {
                        bCheck = false;
                        nSpNo = 0;
                        foreach (StackPanel sp in spItems.Children)
                        {
                            foreach (UIElement ui in sp.Children)
                            {
                                PaletteItemCtrl tmp = ui as PaletteItemCtrl;
                                if (tmp != null && tmp.PaletteItem.IsDummy == false)
                                {
                                    if (tmp.PaletteItem == ctrl.PaletteItem)
                                    {
                                        bCheck = true;
                                        tmpMove = tmp;
                                        sp.Children.Remove(ui);
                                        m_CurrentCategory.Items.Remove(ctrl.PaletteItem);
                                        SavePaletteDataVals();
                                        spDummySPStartPos = nSpNo;
                                        break;
                                    }
                                    else if (spDummySPStartPos > -1 && nSpNo > spDummySPStartPos && tmp.PaletteItem.IsDummy == false)
                                    {
                                        if (tmp.PaletteItem.IsRowEnder == true || tmp.PaletteItem.AddSeparator == true)
                                        {
                                            spDummySPEndPos = nSpNo - 1;
                                            bBreak = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            nSpNo++;
                            if (bBreak == true)
                            {
                                bCheck = false;
                                break;
                            }
                            if (bCheck == true)
                            {
                                break;
                            }
                        }
                    }

                    // With no row ender or separator found, only the item's own row is re-flowed.
                    if (spDummySPEndPos == -1)
                        spDummySPEndPos = spDummySPStartPos;

                    RearrangeItems(spDummySPStartPos, spDummySPEndPos);

                    if (tmpMove != null)
                    {
                        StackPanel spCI = null;
                        foreach (object sp in spItems.Children)
                        {
                            spCI = (StackPanel)sp;
                        }
                        if (spItems.Children.Count < 2)
                        {
                            spCI = AddNewStackPanelForItems(spItems);
                        }
                        if (spCI != null)
                        {
                            spCI.Children.Add(tmpMove);
                            m_CurrentCategory.Items.Add(tmpMove.PaletteItem);
                            SavePaletteDataVals();
                        }
                    }

                    m_CurrentPic = picCurrentSelected;
                    m_bCurrentInsertRight = bRight;
                    RecomputeCurrentItemsMargins();

                    return;
                }

                // A repeat event with the same target and side during the drag is ignored, which
                // avoids rebuilding rows on every mouse move.
                if (m_CurrentPic == picCurrentSelected &&
                    m_CurrentPic != null && m_bCurrentInsertRight == bRight && bMovingStopped == false)
                {
                    return;
                }

                m_CurrentPic = picCurrentSelected;
                m_bCurrentInsertRight = bRight;

                if (bMovingStopped == false)
                {
                    if (m_CurrentPic == null || m_CurrentPic.PaletteItem.AddSeparator == true)
                        return;
                }

                // first item
                if (bMovingStopped == false)
                {
                    // Skips the move when a dummy fills a whole row and the next non-empty row
                    // holds only the target item, with more than one column configured.
                    int nSpPos = 0;
                    bool bFirst = false;
                    foreach (StackPanel sp in spItems.Children)
                    {
                        foreach (UIElement ui in sp.Children)
                        {
                            if (ui.GetType() != typeof(PaletteItemCtrl))
                                continue;

                            PaletteItemCtrl pic = ui as PaletteItemCtrl;
                            if (pic != null)
                            {
                                if (pic.PaletteItem.IsDummy == true && sp.Children.Count == this.m_GeneralSettings.PaletteItemColumns)
                                {
                                    if (nSpPos + 1 >= spItems.Children.Count ||
                                        spItems.Children[nSpPos + 1].GetType() != typeof(StackPanel))
                                    {
                                        break;
                                    }
                                    StackPanel spNext = spItems.Children[nSpPos + 1] as StackPanel;

                                    if (spNext.Children.Count == 0)
                                    {
                                        if (nSpPos + 2 >= spItems.Children.Count ||
                                            spItems.Children[nSpPos + 2].GetType() != typeof(StackPanel))
                                        {
                                            break;
                                        }
                                        spNext = spItems.Children[nSpPos + 2] as StackPanel;
                                    }
                                    
                                    if (spNext.Children.Count == 1 && 
                                        m_GeneralSettings.PaletteItemColumns > 1 && 
                                        spNext.Children.Contains(picCurrentSelected))
                                    {
                                        bFirst = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bFirst == true)
                        {
                            break;
                        }
                        nSpPos++;
                    }

                    if (bFirst)
                    {
                        return;
                    }
                }

                // On drop, the first dummy's index in the data becomes the dragged item's new
                // index. The list is saved and rebuilt from data, keeping the vertical scroll
                // position.
                if(bMovingStopped == true)
                {
                    int nSpPos = 0;
                    bool bFirst = false;
                    foreach (PaletteItem pi in m_CurrentCategory.Items)
                    {
                        if (pi.IsDummy == true)
                        {
                            bFirst = true;
                            m_CurrentCategory.Items.RemoveAt(nSpPos);
                            break;
                        }
                        nSpPos++;
                    }
                    if (bFirst)
                    {
                        m_CurrentCategory.Items.Remove(ctrl.PaletteItem);
                        AddItemToCurrentCategory(nSpPos, ctrl.PaletteItem);
                        SavePaletteDataVals();
                        double dYScrollOffset = ScrollItems.ContentVerticalOffset;
                        this.m_ItemsDictionary.Clear();
                        SetCurrentPaletteCategory(m_CurrentCategory);
                        CurrentCategory_EditingAnimationChange();
                        ScrollItems.ScrollToVerticalOffset(dYScrollOffset);
                    }
                }
                else if(picCurrentSelected != null && picCurrentSelected.PaletteItem.IsDummy == false &&
                    m_CurrentCategory != null)
               {
                    // While moving, the target is found in the data by Command, a dummy is
                    // inserted at its index or one after it for the right side, and any other
                    // dummy is removed. The rows are then updated to match.
                    int nSpPos = 0;
                    int nSpNoInsert = -1;

                    PaletteItem dummy = new PaletteItem();
                    dummy.IsDummy = true;
                    dummy.IsRowEnder = ctrl.PaletteItem.IsRowEnder;

                    foreach (PaletteItem pi in m_CurrentCategory.Items)
                    {
                        if (pi.Command == picCurrentSelected.PaletteItem.Command)
                        {
                            nSpNoInsert = nSpPos;
                            if (bRight)
                                nSpNoInsert++;

                            if (bMovingStopped == true)
                            {
                                break;
                            }
                            AddItemToCurrentCategory(nSpNoInsert, dummy);
                            SavePaletteDataVals();
                            break;
                        }
                        nSpPos++;
                    }

                    DeleteDataDummy(nSpNoInsert);

                    if (ctrl.PaletteItem.AddSeparator == true)
                    {
                        MoveSeparator(picCurrentSelected, ctrl, bVerticalAlign);
                    }
                    else
                        RefreshPaletteItems(picCurrentSelected, dummy, bRight, false);
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Handles a category button drag. Each step finds the button under the mouse; the lower
        /// half means insert after it. The first step moves the dragged button and its category to
        /// the end of the panel and the list. Later steps move a dashed placeholder to the hovered
        /// position. The drop puts the button where the placeholder was, fixes margins and
        /// reinserts the category in the data one index earlier, since the placeholder was counted.
        /// </summary>
        public void MoveItemChanged(PaletteCategoryCtrl ctrl, bool bMovingStopped, bool bMovingJustStarted)
        {
            try
            {
                int nPos = -1;
                int nCurrentPos = -1;
                bool bMoveBottom = false;
                PaletteCategoryCtrl pccCurrentSelected = null;

                if (bMovingStopped == false)
                {
                    foreach (UIElement ui in spCategory.Children)
                    {
                        // Counts every panel child, including non-category ones, so nPos is an
                        // index into spCategory.Children.
                        nPos++;
                        if (ui.GetType() != typeof(PaletteCategoryCtrl))
                            continue;

                        PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                        Point pt = Mouse.GetPosition(pcc);

                        if (pt.X > 0 && pt.X < pcc.Width)
                        {
                            if (pt.Y >= pcc.Height / 2 && pt.Y < pcc.Height)
                            {
                                nCurrentPos = nPos;
                                bMoveBottom = true;
                                pccCurrentSelected = pcc;
                                break;
                            }
                            else if (pt.Y > 0 && pt.Y < pcc.Height / 2)
                            {
                                nCurrentPos = nPos;
                                pccCurrentSelected = pcc;
                                break;
                            }
                        }
                    }

                    if (pccCurrentSelected == null)
                        return;
                }

                // first move
                if (bMovingJustStarted && pccCurrentSelected != null)
                {
                    spCategory.Children.RemoveAt(nCurrentPos);
                    spCategory.Children.Add(pccCurrentSelected);
                    if (CurrentCategories.Contains(pccCurrentSelected.PaletteCategory))
                    {
                        CurrentCategories.Remove(pccCurrentSelected.PaletteCategory);
                        CurrentCategories.Add(pccCurrentSelected.PaletteCategory);
                    }
                    return;
                }

                if (pccCurrentSelected != null && m_nDummySPCategoryPos != nCurrentPos && bMovingStopped == false)
                {
                    if(bMoveBottom)
                    {
                        nCurrentPos++;
                    }

                    // The old placeholder is removed before the new one is inserted, so there is
                    // at most one.
                    if(m_nDummySPCategoryPos > -1)
                    {
                        spCategory.Children.RemoveAt(m_nDummySPCategoryPos);
                    }
                    StackPanel sp = GetDummyStackPanelRect(ctrl, 0, 0);
                    InsertCategory(nCurrentPos, sp);
                    
                    m_nDummySPCategoryPos = nCurrentPos;
                }
                else if(bMovingStopped == true && m_nDummySPCategoryPos > -1)
                {
                    if(m_nDummySPCategoryPos >= 0)
                    {
                        spCategory.Children.RemoveAt(m_nDummySPCategoryPos);
                        spCategory.Children.Remove(ctrl);

                        InsertCategory(m_nDummySPCategoryPos, ctrl);

                        // A button dropped at position 1 gets the first-button margin and the
                        // button at index 2 gets the regular margin.
                        if(m_nDummySPCategoryPos - 1 == 0)
                        {
                            ctrl.Margin = new Thickness(0, 0, 5, 0);
                            if(spCategory.Children.Count > 2)
                            {
                                PaletteCategoryCtrl pcc = spCategory.Children[2] as PaletteCategoryCtrl;
                                if (pcc != null)
                                {
                                    pcc.Margin = new Thickness(0, 5, 5, 0);
                                }
                            }

                        }
                        else
                        {
                            ctrl.Margin = new Thickness(0, 5, 5, 0);
                        }

                        if (CurrentCategories.Contains(ctrl.PaletteCategory))
                        {
                            CurrentCategories.Remove(ctrl.PaletteCategory);
                            if(m_nDummySPCategoryPos > 0)
                                m_nDummySPCategoryPos--;
                            try
                            {
                                // Insert throws past the end of the list; the category is then
                                // appended.
                                CurrentCategories.Insert(m_nDummySPCategoryPos, ctrl.PaletteCategory);
                            }
                            catch(System.Exception )
                            {
                                CurrentCategories.Add(ctrl.PaletteCategory);
                            }
                        } 
                    }
                    m_nDummySPCategoryPos = -1;
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Handles a side bar list item drag, where each row holds a single item. It finds the
        /// dragged item's row and the row under the mouse. The first step moves that row and the
        /// data item to the end. With no category hovered, a dashed placeholder row follows the
        /// mouse, and the drop moves the item's row there and reinserts the data one index earlier
        /// when the position is above 0. Hovering a category moves the item there unless favorites
        /// is involved.
        /// </summary>
        public void MoveItemChanged(PaletteListItemCtrl ctrl, bool bMovingStopped, bool bMovingJustStarted)
        {
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;
                int nCurrentPos = -1;
                int nItemPos = -1;
                int nCurrentSp = 0;
                bool booleeen = false;
                StackPanel spCrrItem = null;
                
                // selected category
                PaletteCategoryCtrl pccCurrentSelected;
                bool bCurrentItemIsInFavorites, bCurrentSelCategoryIsFavorites;
                MoveItem_GetCategoryData(bMovingStopped, out pccCurrentSelected, out bCurrentItemIsInFavorites, out bCurrentSelCategoryIsFavorites);

                foreach (StackPanel sp in spItems.Children)
                {
                    foreach (UIElement ui in sp.Children)
                    {
                        PaletteListItemCtrl plic = ui as PaletteListItemCtrl;

                        if (plic != null && plic.PaletteItem == ctrl.PaletteItem && nItemPos == -1)
                        {
                            spCrrItem = sp;
                            nItemPos = nCurrentSp;
                        }

                        Point pt = Mouse.GetPosition(ui);

                        // Hit-tests each element against the dragged control's Width and Height,
                        // not the element's own size.
                        if (pt.X > 0 && pt.Y > 0 && pt.X < ctrl.Width && pt.Y < ctrl.Height)
                        {
                            booleeen = true;
                            break;
                        }
                    }
                    if (booleeen == true && nCurrentPos == -1)
                    {
                        nCurrentPos = nCurrentSp;
                    }
                    nCurrentSp++;
                }

                // The first step is skipped when the item's row is already last.
                if (bMovingJustStarted && spCrrItem != null && nItemPos != spItems.Children.Count-1)
                {
                    spItems.Children.Remove(spCrrItem);
                    spItems.Children.Add(spCrrItem);
                    m_CurrentCategory.Items.Remove(ctrl.PaletteItem);
                    m_CurrentCategory.Items.Add(ctrl.PaletteItem);
                    SavePaletteDataVals();
                    RecomputeCurrentItemsMargins();
                    return;
                }

                if (pccCurrentSelected == null)
                {
                    if ((m_nDummySPItemPos != nCurrentPos)
                        && bMovingStopped == false)
                    {
                        if (booleeen == true && m_nDummySPItemPos != nCurrentPos)
                        {
                            if (m_nDummySPItemPos > -1)
                            {
                                spItems.Children.RemoveAt(m_nDummySPItemPos);
                            }

                            StackPanel sp = GetDummyStackPanelRect(ctrl, 0, 0);
                            spItems.Children.Insert(nCurrentPos, sp);
                            m_nDummySPItemPos = nCurrentPos;
                            RecomputeCurrentItemsMargins();
                        }
                    }
                    else if (bMovingStopped == true && m_nDummySPItemPos > -1)
                    {
                        spItems.Children.RemoveAt(m_nDummySPItemPos);

                        // Dropping on the item's own row only removes the placeholder.
                        if(spCrrItem != null && nItemPos != nCurrentPos)
                        {
                            if ( m_nDummySPItemPos >= 0 )
                            {
                                spItems.Children.Remove( spCrrItem );
                                spItems.Children.Insert( m_nDummySPItemPos, spCrrItem );
                                m_CurrentCategory.Items.Remove( ctrl.PaletteItem );
                                int nPosToInsert = m_nDummySPItemPos;
                                if ( m_nDummySPItemPos > 0 )
                                    nPosToInsert--;
                                AddItemToCurrentCategory( nPosToInsert, ctrl.PaletteItem );
                                SavePaletteDataVals();
                            }
                        }
                        m_nDummySPItemPos = -1;

                        RecomputeCurrentItemsMargins();
                    }
                }
                else if ( !bCurrentItemIsInFavorites && !bCurrentSelCategoryIsFavorites )
                {
                    if ( m_nDummySPItemPos > -1 )
                    {
                        spItems.Children.RemoveAt( m_nDummySPItemPos );
                    }
                    m_nDummySPItemPos = -1;

                    spItems.Children.Remove( spCrrItem );
                    m_CurrentCategory.Items.Remove( ctrl.PaletteItem );
                    SavePaletteDataVals();
                    SetCurrentPaletteCategory( pccCurrentSelected.Category );
                    spItems = ScrollItems.Content as StackPanel;
                    spItems.Children.Add( spCrrItem );
                    m_CurrentCategory.Items.Add( ctrl.PaletteItem );
                    SavePaletteDataVals();
                    CurrentCategory_EditingAnimationChange();

                    RecomputeCurrentItemsMargins();
                }
            }
            catch (System.Exception )
            {
            }
        }
        /// <summary>
        /// Clears highlighting on all category buttons and, while dragging, highlights the one
        /// under the mouse and returns it. Favorites are detected by comparing the text of
        /// FavoritesCategoryId with a category Id. The second highlight argument is true when
        /// either the current or the hovered category is favorites. When moving has stopped no
        /// button is returned.
        /// </summary>
        private void MoveItem_GetCategoryData(bool bMovingStopped, out PaletteCategoryCtrl currentSelectedCategory, out bool bCurrentItemIsInFavorites, 
            out bool bCurrentSelCategoryIsFavorites)
        {
            currentSelectedCategory = null;
            bCurrentItemIsInFavorites = false;
            bCurrentSelCategoryIsFavorites = false;

            int nCatPos = 0;

            if (m_PaletteData.FavoritesCategoryId != -1)
            {
                bCurrentItemIsInFavorites = (m_PaletteData.FavoritesCategoryId.ToString() == m_CurrentCategory.Id);
            }

            foreach (UIElement ui in spCategory.Children)
            {
                if (ui.GetType() != typeof(PaletteCategoryCtrl))
                    continue;

                PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                if (pcc != null)
                {
                    bool bCurrFavorites = bCurrentItemIsInFavorites;
                    if(bCurrentItemIsInFavorites == false)
                        bCurrFavorites = (m_PaletteData.FavoritesCategoryId.ToString() == pcc.PaletteCategory.Id);
                    pcc.HighlightControl(false, false);
                    Point pt = Mouse.GetPosition(pcc);

                    if (bMovingStopped == false && pt.X > 0 && pt.Y > 0 && pt.X < pcc.Width && pt.Y < pcc.Height)
                    {
                        currentSelectedCategory = pcc;
                        bCurrentSelCategoryIsFavorites = (m_PaletteData.FavoritesCategoryId.ToString() == pcc.PaletteCategory.Id);
                        pcc.HighlightControl(true, bCurrFavorites);
                    }
                }
                nCatPos++;
            }
        }
        /// <summary>
        /// Builds one row holding a placeholder. With a control given it is a dashed,
        /// half-transparent rounded rectangle of that control's size, or of dWidth by dHeight when
        /// both are positive, with category or item margins. With null it is a NewPaletteItemCtrl
        /// of the given size, which handles adding new entries.
        /// </summary>
        private StackPanel GetDummyStackPanelRect(UserControl pi, double dHeight, double dWidth)
        {
            StackPanel spNew = new StackPanel();
            spNew.Orientation = System.Windows.Controls.Orientation.Horizontal;

            if (pi != null)
            {
                // rounded rectangle
                Rectangle r = new Rectangle();
                r.Width = pi.ActualWidth;
                r.Height = pi.ActualHeight;
                if (dWidth > 0 && dHeight > 0)
                {
                    r.Width = dWidth;
                    r.Height = dHeight;
                }
                DoubleCollection dashes = new DoubleCollection();
                dashes.Add(2);
                dashes.Add(2);
                r.StrokeDashArray = dashes;
                r.StrokeThickness = 1;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = Color.FromRgb(0, 0, 0);
                r.Stroke = s;
                r.Opacity = 0.5;
                r.RadiusX = 5;
                r.RadiusY = 5;

                if (pi.GetType() == typeof(PaletteCategoryCtrl))
                {
                    r.Margin = new Thickness(0, 4, 5, 6);
                }
                else
                {
                    r.Margin = new Thickness()
                    {
                        Top = 0,
                        Bottom = 5,
                        Left = 8
                    };
                }

                spNew.Children.Add(r);
            }
            else
            {
                NewPaletteItemCtrl npic = new NewPaletteItemCtrl(this);
                npic.SetItemHeight(dHeight);
                npic.SetItemWidth(dWidth);

                npic.Margin = new Thickness()
                {
                    Top = 0,
                    Bottom = 5,
                    Left = 8
                };
                spNew.Children.Add(npic);
            }

            return spNew;
        }

        /// <summary>
        /// Removes the first control showing paletteItem from the shown rows and re-applies
        /// margins, but does not move items up to close the gap. The item is then removed from the
        /// current category's data and saved. No category selected means nothing happens.
        /// </summary>
        public void DeletePaletteItem(PaletteItem paletteItem)
        {
            if (m_CurrentCategory == null)
                return;

            StackPanel spItems = ScrollItems.Content as StackPanel;
            bool bCheck = false;
            foreach (StackPanel sp in spItems.Children)
            {
                foreach (UIElement ui in sp.Children)
                {
                    if ((ui.GetType() == typeof(PaletteListItemCtrl) && ((PaletteListItemCtrl)ui).PaletteItem == paletteItem) ||
                        (ui.GetType() == typeof(PaletteItemCtrl) && ((PaletteItemCtrl)ui).PaletteItem == paletteItem))
                    {
                        bCheck = true;
                        sp.Children.Remove(ui);
                        RecomputeCurrentItemsMargins();
                        break;
                    }
                }

                if (bCheck == true)
                {
                    break;
                }
            }
            m_CurrentCategory.Items.Remove(paletteItem);
            SavePaletteDataVals();
        }
        /// <summary>
        /// The last remaining category cannot be deleted. The button and the category are removed
        /// and the palette saved. If the deleted category was current, or none was, the first one
        /// becomes current. The cache is cleared and the list rebuilt.
        /// </summary>
        public void DeletePaletteCategory(PaletteCategory paletteCategory)
        {
            if (CurrentCategories.Count == 1)
                return;

            StackPanel spItems = ScrollCategories.Content as StackPanel;
            bool bCheck = false;

            PaletteCategory pc;
            foreach (UIElement ui in spItems.Children)
            {
                if (ui.GetType() != typeof(PaletteCategoryCtrl))
                    continue;

                PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                if (pcc != null && pcc.PaletteCategory == paletteCategory)
                {
                    bCheck = true;
                    spItems.Children.Remove(ui);
                    break;
                }
                if (bCheck == true)
                {
                    break;
                }
            }

            CurrentCategories.Remove(paletteCategory);
            m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml");

            pc = m_CurrentCategory;
            if (CurrentCategories.Count > 0)
            {
                if (m_CurrentCategory == paletteCategory || m_CurrentCategory == null)
                    pc = CurrentCategories[0];
            }

            this.m_ItemsDictionary.Clear();
            SetCurrentPaletteCategory(pc);

            CurrentCategory_EditingAnimationChange();
        }
        /// <summary>
        /// Separators and row enders are added without a dialog; items and categories need a
        /// confirmed NewItemWindow. A new item is appended to the current category, saved and added
        /// to the end of the shown rows. A new category gets the highest numeric Id plus one and a
        /// new button. Side bar lists are rebuilt so widths and order follow the data.
        /// </summary>
        public void AddNewItem(HideButton.NewItemType itemType)
        {
            HideButton.NewItemType type = itemType;
            if (type == HideButton.NewItemType.kNone)
                return;

            string sName = "";
            string sCommand = "";
            string sPicture = "";
            string sDescription = "";
            string sPreviewPic = "";

            if (type == HideButton.NewItemType.kPaletteItem || type == HideButton.NewItemType.kCategory)
            {
                NewItemWindow nw = new NewItemWindow( this, type );

                nw.Owner = this;
                if ( nw.ShowDialog() == true )
                {
                    sName = nw.ItemName;
                    sCommand = nw.Command;
                    sPicture = nw.PicturePath;
                    sDescription = nw.Description;
                    sPreviewPic = nw.PreviewPicturePath;
                }
                else
                    return;
            }

            if ( type != HideButton.NewItemType.kCategory )
            {
                PaletteItem pi = new PaletteItem();
                pi.AddSeparator = type == HideButton.NewItemType.kSeparator;
                pi.IsRowEnder = type == HideButton.NewItemType.kRowEnder;
                pi.Command = sCommand;
                pi.Description = sName;
                pi.PreviewText = sDescription;
                // Empty picture paths add no image entries.
                if(String.IsNullOrEmpty(sPreviewPic) == false)
                    pi.PreviewImages.Add(sPreviewPic);
                if ( !String.IsNullOrEmpty( sPicture ) )
                    pi.Images.Add( sPicture );

                m_CurrentCategory.Items.Add( pi );
                SavePaletteDataVals();
                StackPanel spCurrentItems = ScrollItems.Content as StackPanel;
                CreateItem( pi, spCurrentItems );
            }
            else
            {
                PaletteCategory pc = new PaletteCategory();
                pc.Name = sName;
                pc.Image = sPicture;
                pc.ImageInactive = sPicture;
                // Ids that are not numbers are skipped. Ids "0", "3" and "x" give the new Id "4";
                // with no numeric Id at all the result is int.MinValue + 1.
                int idNo = int.MinValue;
                int val2 = -1;
                foreach (PaletteCategory pc2 in CurrentCategories)
                {
                    val2 = -1;
                    if(int.TryParse(pc2.Id, out val2) && val2 > idNo)
                    {
                        idNo = val2;
                    }
                }
                pc.Id = (idNo + 1).ToString();
                CurrentCategories.Add(pc);
                m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml");

                this.CreateCategory(pc, CurrentCategories.Count - 1);
            }

            if (PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
            {
                SetCurrentPaletteCategory(m_CurrentCategory);
            }

            CurrentCategory_EditingAnimationChange();
        }

        /// <summary>
        /// Re-applies the row margin rules after rows change. Only the first element of the whole
        /// list gets a top margin of 5. Elements in rows one short of the column count get a right
        /// margin of 5. Side bar style counts one column. Item controls, list items, new-item
        /// placeholders and dashed rectangles are all covered.
        /// </summary>
        private void RecomputeCurrentItemsMargins()
        {
            try
            {
                StackPanel spItems = ScrollItems.Content as StackPanel;
                int columnsNo = m_GeneralSettings.PaletteItemColumns;

                if(PaletteData.PaletteDisplayStyle == (int)(PaletteDisplayStyle.POSITION_SIDEBAR))
                {
                    columnsNo = 1;
                }

                bool bFirstLoop = true;
                foreach (StackPanel sp in spItems.Children)
                {
                    double dInitialItemPosLeft = 5;
                    double dInitialItemPosTop = 0;
                    double dItemPosRight = 0;
                    double dItemPosBottom = 5;

                    if (sp.Children.Count == 0)
                    {
                        dInitialItemPosLeft = 8;
                    }
                    if (spItems.Children.Count == 1 && sp.Children.Count < columnsNo)
                    {
                        dInitialItemPosTop = 5;
                    }
                    if ( sp.Children.Count + 1 == columnsNo )
                    {
                        dItemPosRight = 5;
                    }

                    foreach ( UIElement ui in sp.Children )
                    {
                        dInitialItemPosTop = 0;
                        if ( bFirstLoop )
                        {
                            dInitialItemPosTop = 5;
                            bFirstLoop = false;
                        }

                        if(ui.GetType() == typeof(PaletteListItemCtrl))
                        {
                            (ui as PaletteListItemCtrl).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                        }
                        else if(ui.GetType() == typeof(PaletteItemCtrl))
                        {
                            (ui as PaletteItemCtrl).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                        }
                        else if(ui.GetType() == typeof(NewPaletteItemCtrl))
                        {
                            (ui as NewPaletteItemCtrl).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                        }
                        else if(ui.GetType() == typeof(Rectangle))
                        {
                            (ui as Rectangle).Margin = new Thickness(dInitialItemPosLeft, dInitialItemPosTop, dItemPosRight, dItemPosBottom);
                        }
                    }
                }
            }
            catch (System.Exception )
            {
            }
        }

        /// <summary>
        /// Insert throws for an index past the end, so an index of 7 in a 4-item list appends the
        /// item instead.
        /// </summary>
        private void AddItemToCurrentCategory(int nPosToInsert, PaletteItem pi)
        {
            try
            {
                m_CurrentCategory.Items.Insert(nPosToInsert, pi);
            }
            catch (System.Exception )
            {
                m_CurrentCategory.Items.Add(pi);
            }
        }
        /// <summary>
        /// Same fallback as AddItemToCurrentCategory, for the category panel.
        /// </summary>
        private void InsertCategory(int nPosToInsert, UIElement pcc)
        {
            try
            {
                spCategory.Children.Insert(nPosToInsert, pcc);
            }
            catch (System.Exception )
            {
                spCategory.Children.Add(pcc);
            }
        }

        /// <summary>
        /// Saves only when the current category belongs to the current group. The first category
        /// button with the same name then gets the category object and is told its items changed,
        /// so the count or preview it shows stays current.
        /// </summary>
        private void SavePaletteDataVals()
        {
            int nPos = CurrentCategories.IndexOf(m_CurrentCategory);
            if (nPos > -1)
            {
                CurrentCategories[nPos].Items = m_CurrentCategory.Items;
                m_PaletteData.Serialize(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + m_strPaletteName + ".xml");

                StackPanel spItems = ScrollCategories.Content as StackPanel;
                bool bCheck = false;

                foreach (UIElement ui in spItems.Children)
                {
                    if (ui.GetType() != typeof(PaletteCategoryCtrl))
                        continue;

                    PaletteCategoryCtrl pcc = ui as PaletteCategoryCtrl;
                    if (pcc != null && pcc.PaletteCategory.Name == m_CurrentCategory.Name)
                    {
                        pcc.Category = m_CurrentCategory;
                        pcc.ItemsChanged();
                        return;
                    }
                    if (bCheck == true)
                    {
                        return;
                    }
                }
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape ends both editing modes, which saves and rebuilds the current category.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (ItemEditing == true)
                    ItemEditing = false;
                if (CategoryEditing == true)
                    CategoryEditing = false;
            }
        }

        private void ScrollItems_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Together with the GotMouseCapture handler this tracks scroll bar drags for
            // Window_MouseMove.
            DuringScrollItems = false;
        }
        private void ScrollItems_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DuringScrollItems = true;
        }

        /// <summary>
        /// Reads the patch file from the user folder; a missing or unreadable file returns false.
        /// Each Palette whose PaletteName text is contained in the current name (already ending in
        /// "_User") and whose Version differs from the stored one updates the version and
        /// contributes categories to remove and add. Items are removed where Command and
        /// Description match inside a category matched by Name and Id. Added categories either
        /// extend a matching category or are appended. Returns true only when a version changed.
        /// </summary>
        private bool PatchPaletteXML()
        {
            // check if there are newly added items that should be added to user palette
            bool bPatch = false;

            try
            {
                XElement data = XElement.Load(m_strUserPath + System.IO.Path.DirectorySeparatorChar.ToString() + "AstPaletteDataPatch.xml");
                if (data == null)
                    return false;

                List<PaletteCategory> add = new List<PaletteCategory>();
                List<PaletteCategory> remove = new List<PaletteCategory>();


                var matches = from first in data.Descendants("Palette").Descendants("PaletteName")
                              where this.m_strPaletteName.Contains(first.Value.ToString())
                              select new
                              {
                                  // A matched palette without a Version element makes
                                  // FirstOrDefault return null and throws, so the whole patch is
                                  // skipped.
                                  version = first.Parent.Parent.Descendants("Version").FirstOrDefault().Value.ToString(),
                                  add = first.Parent.Parent.Descendants("Add"),
                                  remove = first.Parent.Parent.Descendants("Remove")
                              };

                foreach (var item in matches)
                {
                    PaletteCategory p = new PaletteCategory();
                    XmlSerializer x = new XmlSerializer(p.GetType());

                    // An equal version means the patch was applied earlier and is skipped, so
                    // items are not added twice.
                    if (item.version != m_PaletteData.Version)
                    {
                        m_PaletteData.Version = item.version;
                        bPatch = true;

                        if (item.remove.Count() > 0)
                        {
                            foreach (XElement el in item.remove.Descendants("PaletteCategory"))
                            {
                                p = (PaletteCategory)x.Deserialize(el.CreateReader());
                                if (p != null)
                                {
                                    remove.Add(p);
                                }
                            }
                        }
                        if (item.add.Count() > 0)
                        {
                            foreach (XElement el in item.add.Descendants("PaletteCategory"))
                            {
                                p = (PaletteCategory)x.Deserialize(el.CreateReader());
                                if (p != null)
                                {
                                    add.Add(p);
                                }
                            }
                        }
                    }
                }

                foreach (PaletteCategory pcRemove in remove)
                {
                    foreach (PaletteCategory pc in CurrentCategories)
                    {
                        if (pcRemove.Name == pc.Name && pcRemove.Id == pc.Id)
                        {
                            // remove items
                            foreach (PaletteItem piRemove in pcRemove.Items)
                            {
                                foreach (PaletteItem pi in pc.Items)
                                {
                                    if (pi.Command == piRemove.Command && pi.Description == piRemove.Description)
                                    {
                                        // Breaking after Remove keeps the foreach from continuing
                                        // over the changed list; only the first match is removed.
                                        pc.Items.Remove(pi);
                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }

                foreach (PaletteCategory pcAdd in add)
                {
                    bool bCheck = false;
                    foreach (PaletteCategory pc in CurrentCategories)
                    {
                        if (pcAdd.Name == pc.Name && pcAdd.Id == pc.Id)
                        {
                            // Items are appended without checking for duplicates.
                            pc.Items.AddRange(pcAdd.Items);
                            bCheck = true;
                            break;
                        }
                    }

                    if (!bCheck)
                    {
                        CurrentCategories.Add(pcAdd);
                    }
                }

                return bPatch;
            }
            catch (System.Exception )
            {
                return false;
            }
        }

        public void SaveAutoHideInfo()
        {
            // Stored as 1 or 0.
            m_Palette.SaveAutoHideInfo(AutoHide == true ? 1 : 0);
        }
        public void SaveMinimizeInfo()
        {
            m_Palette.SaveMinimizeInfo(IsMinimized == true ? 1 : 0);
        }

        /// <summary>
        /// Switches to another category group when the index changes and is below the group count.
        /// The category buttons and the item cache are rebuilt and the group's first category is
        /// shown. A negative index passes the check and fails in CurrentCategories, where the catch
        /// swallows it.
        /// </summary>
        public void ChangeGroup(int nGroupIndex)
        {
            try
            {
                if (this.CurrentGroupIndex != nGroupIndex &&
                    nGroupIndex < this.PaletteData.Groups.Count)
                {
                    this.CurrentGroupIndex = nGroupIndex;

                    spCategory.Children.Clear();
                    ScrollItems.Content = null;
                    m_ItemsDictionary.Clear();
                    for (int i = 0; i < this.CurrentCategories.Count; i++)
                    {
                        this.CreateCategory(this.CurrentCategories[i], i);
                        if(i == 0)
                            this.SetCurrentPaletteCategory(this.CurrentCategories[i]);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        #region IMagnetizableWindow interface implementation
        /// <summary>
        /// The child window that is dragged along with this window
        /// </summary>
        public IMagnetizableWindow MagnetChild
        {
            // Forwards to the magnetization helper.
            get { return m_MagnetizeImpl.MagnetChild; }
            set { m_MagnetizeImpl.MagnetChild = value; }
        }

        /// <summary>
        /// The parent window that this window is attached to. May be null.
        /// </summary>
        public IMagnetizableWindow MagnetParent
        {
            get { return m_MagnetizeImpl.MagnetParent; }
            set { m_MagnetizeImpl.MagnetParent = value; }
        }

        /// <summary>
        /// Shows title buttons by attachment. A free window shows settings and auto-hide. A window
        /// with only a child shows settings without auto-hide. A window attached to a parent shows
        /// neither. Attached windows always turn auto-hide off and left-align the title. The new
        /// links are then saved.
        /// </summary>
        public void MagnetizationStatusHasChanged()
        {
            try
            {
                if (m_MagnetizeImpl.MagnetChild == null && m_MagnetizeImpl.MagnetParent == null)
                {
                    m_Title.ShowSettingsButton(true);
                    m_Title.ShowAutoHideButton(true);
                    m_Title.LeftAlignText(false);
                }
                else if (m_MagnetizeImpl.MagnetChild != null && m_MagnetizeImpl.MagnetParent == null)
                {
                    m_Title.ShowSettingsButton(true);
                    m_Title.ShowAutoHideButton(false);
                    m_Title.LeftAlignText(true);
                    AutoHide = false;
                }
                else if (m_MagnetizeImpl.MagnetParent != null)
                {
                    m_Title.ShowSettingsButton(false);
                    m_Title.ShowAutoHideButton(false);
                    m_Title.LeftAlignText(true);
                    AutoHide = false;
                }

                SaveMagnetizationInfo();
            }
            catch (System.Exception )
            {
            
            }
        }

        /// <summary>
        /// Only the title bar area counts as the magnet area.
        /// </summary>
        public System.Drawing.Rectangle GetMagnetizationRectangle()
        {
            System.Drawing.Rectangle rc = new System.Drawing.Rectangle((int)Left, (int)Top, (int)m_Title.ActualWidth, (int)m_Title.ActualHeight);

            return rc;
        }

        public double LeftPos
        {
            get
            {
                return Left;
            }
            set
            {
                Left = value;
            }
        }

        public double TopPos
        {
            get
            {
                return Top;
            }
            set
            {
                Top = value;
            }
        }

        /// <summary>
        /// The getter uses the title bar's Width, not the whole window. Without an expanded side
        /// bar the setter sets the window width and re-balances. With one it keeps the side bar
        /// width and moves the palette edge: Left 100, value 400 and side bar 150 give Width 450
        /// and grid 300.
        /// </summary>
        public double RightPos
        {
            get
            {
                return Left + m_Title.Width;
            }
            set
            {
                if (!m_bHasSideBar || (m_bHasSideBar && m_SideBar.IsMinimized == true))
                {
                    Width = value - Left;
                    RecomputeWindowSize();
                }
                else
                {
                    double dNewRightColumnWidth = cdRightColumn.ActualWidth;

                    Width = value - Left + cdRightColumn.ActualWidth;
                    MainGrid.Width = value - Left;

                    cdLeftColumn.Width = new GridLength(value - Left, GridUnitType.Star);
                    cdRightColumn.Width = new GridLength(dNewRightColumnWidth, GridUnitType.Star);
                    // Forces layout so RecomputeWindowSize reads the new actual widths.
                    MainGrid.UpdateLayout();

                    RecomputeWindowSize();
                }
            }
        }

        public double BottomPos
        {
            get
            {
                return Top + ActualHeight;
            }
            set
            {
                // Setting the bottom edge changes only the height.
                Height = value - Top;
            }
        }

        public string Id
        {
            get
            {
                // The palette Id from the data file, used to identify this window in saved magnet
                // links.
                return m_PaletteData.Id;
            }
        }

        /// <summary>
        /// Empty strings mean no parent or no child.
        /// </summary>
        private void SaveMagnetizationInfo()
        {
            try
            {
                if (m_Palette != null)
                {
                    string sParentId = MagnetParent != null ? MagnetParent.Id : "";
                    string sChildId = MagnetChild != null ? MagnetChild.Id : "";

                    m_Palette.SaveMagnetizationInfo(sParentId, sChildId);
                }
            }
            catch( System.Exception )
            {
            }
        }

        public void GetSavedMagnetizationInfo(out string parentId, out string childId)
        {
            // Reads the links saved earlier by SaveMagnetizationInfo from the owner.
            m_Palette.ReadMagnetizationInfo(out parentId, out childId);
        }

        public void MagnetDetach()
        {
            if (m_MagnetizeImpl != null)
            {
                // The links are saved again right after detaching, so a restart does not reattach.
                m_MagnetizeImpl.Detach();
                SaveMagnetizationInfo();
            }
        }

        #endregion

        #region IMagnetizableWindow interface

        public void OnBeginMove()
        {
            if(m_MagnetizeImpl != null)
            {
                // Tells the helper a drag started, so windows attached to this one can follow it.
                m_MagnetizeImpl.DragStarted();
            }
        }

        public void OnEndMove()
        {
            if(m_MagnetizeImpl != null)
            {
                m_MagnetizeImpl.DragEnded();
            }
            // Completes the un-minimize detected in Window_SizeChanged by giving a side bar window
            // its CanResize mode back.
            if (m_bUpdateResizeMode && this.m_bHasSideBar)
            {
                ResizeMode = ResizeMode.CanResize;
            }
        }

        #endregion
        #region IDisposable Members 
        // Implement the IDisposable.Dispose() method to release the resources 
        // held by the class instance. 
        protected virtual void Dispose (bool disposing)
        {
            // It is important to try to ensure that this code is written in such
            // a way that it can be called repeatedly without error, although any
            // calls after the first would do nothing due to the following check:

            // All resources support repeated calls to Dispose,
            // so we follow the same convention.
            if (disposing)
            {
                // Releases the timer, the settings watcher, the bitmap helper and the settings
                // object; the fields are not set to null afterwards.
                if (m_Timer != null)
                    m_Timer.Dispose();

                if (m_Watcher != null)
                    m_Watcher.Dispose();

                if (m_BitmapsUtils != null)
                    m_BitmapsUtils.Dispose();

                if(m_GeneralSettings != null)
                    m_GeneralSettings.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Removes the finalizer, because the disposing call above already released everything.
            GC.SuppressFinalize(this);// Take yourself off the Finalization queue
        }
        #endregion
    }
}
