/*
 * Hosts a host-application data panel in a WPF window that keeps a set of categories keyed by
 * integer panel id and shows one category's results, command buttons and title at a time. Commands
 * run on the current category, and the selected items are passed to the manager. The constructor
 * copies a default theme settings file to a per-user file if that file is missing, loads it, and
 * restyles and resizes the panel whenever the settings raise HasChanged. The window restores its
 * edges from the settings store at startup and saves them on every move. Entering and leaving with
 * the mouse hands keyboard focus between this window and its parent, and auto-hide minimizes the
 * window shortly after the pointer leaves. AddPanel must run before AddCommand, AddDataToPanel or
 * AllowMultiSelect for a given id, since those methods quietly ignore unknown ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Timers;
using Advance.AdvSettings;
using Autodesk.AdvanceSteel.ASSettings;

namespace Advance.AdvDataPanel
{
    public partial class DataPanelWindow : Window, IDisposable
    {
        /// <summary>
        /// Handle of the owner window: mouse-enter and IssueCommand check whether it is enabled,
        /// and it gets focus back when a move or resize ends.
        /// </summary>
        internal nint HwndParent
        {
            get { return m_hwndParent; }
            set { m_hwndParent = value; }
        }
        /// <summary>
        /// While true, Minimize returns without changing anything.
        /// </summary>
        internal bool DuringResize { get; set; }
        /// <summary>
        /// When true, leaving the window starts a 700 ms timer, and the window minimizes if the
        /// pointer has not come back by then.
        /// </summary>
        internal bool AutoHide { get; set; }
        /// <summary>
        /// Minimize sets this to the state it applies.
        /// </summary>
        internal bool IsMinimized { get; set; }

        internal BitmapUtils BitmapUtils
        {
            get { return m_BitmapsUtils; }
        }
        /// <summary>
        /// Per-user copy in the theme folder; the constructor makes sure it exists before
        /// SettingsData reads it.
        /// </summary>
        internal string SettingsFilePath
        {
            get { return m_strThemeDataPath + System.IO.Path.DirectorySeparatorChar + "UXThemeSettings_User.xml"; }
        }
        internal SettingsData GeneralSettings { get; set; }
        internal string ResourceDllName { get; set; }

        private string m_strThemeDataPath;
        private string m_strRegistryPath;
        /// <summary>
        /// Categories keyed by the ids that GetNextAvailablePanelId hands out; the parameterless
        /// SetCurrentCategory falls back to Keys.First().
        /// </summary>
        private Dictionary<int, Category> m_Categories = new Dictionary<int, Category>();
        /// <summary>
        /// -1 means no category is shown; ids start at 0, so -1 never matches a key.
        /// </summary>
        private int m_CurrentCategory = -1;
        private TitleBar m_Title;
        private nint m_hwndParent;
        private nint m_hWnd;
        /// <summary>
        /// Zero means there is no focus to hand back on mouse leave.
        /// </summary>
        private nint m_PreviousFocusedHwnd;
        private BitmapUtils m_BitmapsUtils;
        /// <summary>
        /// Height saved before the last minimize and restored on expand; it starts as ActualHeight
        /// before layout.
        /// </summary>
        private double m_dBkpHeight;
        private AdvDataPanelManager m_DataPanelManager;
        /// <summary>
        /// Created on the first auto-hide leave; its Elapsed event is raised off the UI thread,
        /// which is why the handler goes through the Dispatcher.
        /// </summary>
        private System.Timers.Timer m_Timer;

        /// <summary>
        /// The order matters: the user settings file must exist before SettingsData reads it, and
        /// GeneralSettings must be set before InitializeControls. InitializeControls creates
        /// m_Title before styling it, and the saved location is applied last so that it overrides
        /// the XAML size.
        /// </summary>
        public DataPanelWindow(AdvDataPanelManager dataPanelManager, string strThemeDataPath, 
            string strRegistryPath, string strResourcePath, string strResourceDllName)
        {
            InitializeComponent();

            string ownSettingsPath = strThemeDataPath + System.IO.Path.DirectorySeparatorChar + "UXThemeSettings_User.xml";
            // File.Copy throws if the default file is missing, and that exception leaves the
            // constructor.
            if (!File.Exists(ownSettingsPath))
            {
                File.Copy(strThemeDataPath + System.IO.Path.DirectorySeparatorChar + "UXThemeSettings.xml", ownSettingsPath);
            }

            m_CurrentCategory = -1;
            m_DataPanelManager = dataPanelManager;
            m_strThemeDataPath = strThemeDataPath;
            m_strRegistryPath = strRegistryPath;
            ResourceDllName = strResourceDllName;
            GeneralSettings = new SettingsData(SettingsFilePath, this);
            GeneralSettings.Deserialize(SettingsFilePath);
            GeneralSettings.HasChanged += GeneralSettings_HasChanged;
            m_BitmapsUtils = new BitmapUtils(strResourcePath, "");
            DuringResize = false;
            m_dBkpHeight = ActualHeight;
            IsVisibleChanged += DataPanelWindow_IsVisibleChanged;
            InitializeControls();
            InitializeLocation();
            
        }

        private void DataPanelWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting the width one pixel wider and back each time the window becomes visible
            // reassigns Width while leaving the net width the same.
            if (Visibility == Visibility.Visible)
            {
                Width = Width + 1;
                Width = Width - 1;
            }
        }

        /// <summary>
        /// Takes keyboard focus on hover and remembers who had it, so that MouseLeave can give it
        /// back.
        /// </summary>
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            int nCommandState = 0;
            // Any nonzero command state counts as active.
            m_DataPanelManager.IsCommandActive(out nCommandState);
            //if window is disabled, then we don't want grab focus, while command is active we dont want to grab since it can change input source of commands.
            if (!NativeMethods.IsWindowEnabled(HwndParent) || nCommandState != 0)
            {
                // Clearing the handle here stops a later MouseLeave from restoring a stale focus
                // target.
                m_PreviousFocusedHwnd = new IntPtr(0);
                return;
            }

            m_PreviousFocusedHwnd = NativeMethods.GetFocus();
            this.Focus();                       
        }

        /// <summary>
        /// Gives focus back only if this window still holds it and a previous holder was recorded,
        /// then (re)starts the auto-hide countdown.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (NativeMethods.GetFocus() == m_hWnd && m_PreviousFocusedHwnd != new IntPtr(0))
                {
                    NativeMethods.SetFocus(m_PreviousFocusedHwnd);
                }
                if (AutoHide)
                {
                    if(m_Timer == null)
                    {
                        m_Timer = new System.Timers.Timer(700);
                        m_Timer.Elapsed += Timer_Elapsed;
                    }
                    else
                    {
                        // Stopping before Start resets the countdown, so each leave gives the full
                        // 700 ms again instead of firing early from an earlier leave.
                        m_Timer.Stop();                       
                    }
                    m_Timer.Start();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The timer auto-resets by default, so the handler stops it to fire just once. The check
        /// runs on the UI thread because IsMouseOver and Height belong to the window.
        /// </summary>
        private void Timer_Elapsed(System.Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (m_Timer != null)
                    {
                        m_Timer.Stop();
                    }
                    
                    // If the pointer came back within 700 ms, the window stays expanded.
                    if (!IsMouseOver)
                    {
                        Minimize(true);
                    }
                    
                    return;
                }));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Always returns zero without setting handled, so every message still reaches default
        /// processing; the hook only adds a side effect.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == 0x232) //WM_EXITSIZEMOVE
            {
                // Once the user stops dragging or sizing the panel, keyboard input goes back to
                // the parent window.
                NativeMethods.SetFocus(m_hwndParent);
            }
            
            return IntPtr.Zero;
        }

        /// <summary>
        /// The hook can only be attached once the window has a handle. m_hWnd stays zero until
        /// then, so MouseLeave never matches it before Loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
            var windowHelper = new WindowInteropHelper(Window.GetWindow(this));
            m_hWnd = windowHelper.Handle;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                RecalculateSizes();
            }
            catch (Exception) { }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            try
            {
                // SaveLocationInfo is not wrapped on its own, so this catch also covers failures
                // from the settings store.
                SaveLocationInfo((int)(Top), (int)(Top + ActualHeight), (int)(Left), (int)(Left + ActualWidth));
            }
            catch (Exception) { }
        }

        private void GeneralSettings_HasChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateAccordingToGeneralSettings();
                RecalculateSizes();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// m_Title must exist before UpdateAccordingToGeneralSettings runs, because that method
        /// forwards to it.
        /// </summary>
        private void InitializeControls()
        {
            try
            {
                spTitle.Children.Clear();
                m_Title = new TitleBar(this);
                spTitle.Children.Add(m_Title);

                spCategory.Children.Clear();
                spData.Children.Clear();
                UpdateAccordingToGeneralSettings();
            }
            catch (Exception) { }
        }

        private void UpdateAccordingToGeneralSettings()
        {
            try
            {
                SolidColorBrush brush = new SolidColorBrush();
                // An invalid color string throws here, and the catch then also skips the image,
                // the opacity and the title update.
                brush.Color = (Color)ColorConverter.ConvertFromString(GeneralSettings.BkgColor);
                rcBkgItemsColor.Fill = brush;

                BitmapImage bmpImage = BitmapUtils.GetImage(GeneralSettings.Image, ResourceDllName);
                // If the image cannot be found, the previous image brush is kept.
                if (bmpImage != null)
                {
                    rcBkgItemsImage.Fill = new ImageBrush(bmpImage);
                }

                rcBkgItemsColor.Opacity = GeneralSettings.Opacity;
                rcBkgItemsImage.Opacity = GeneralSettings.Opacity;

                m_Title.UpdateAccordingToGeneralSettings();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads each edge separately. A missing value stays -1, and text that fails to parse
        /// becomes 0 through TryParse. Both fail SetLocationInfo's greater-than-zero checks, so
        /// that axis keeps its XAML value; for example, Left "abc" gives 0 and the horizontal
        /// position is not changed.
        /// </summary>
        private void InitializeLocation()
        {
            int nSavedTop = -1;
            int nSavedBottom = -1;
            int nSavedLeft = -1;
            int nSavedRight = -1;

            object location = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "Left", null);
            if (location != null)
            {
                int.TryParse(location.ToString(), out nSavedLeft);
            }

            location = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "Top", null);
            if (location != null)
            {
                int.TryParse(location.ToString(), out nSavedTop);
            }

            location = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "Right", null);
            if (location != null)
            {
                int.TryParse(location.ToString(), out nSavedRight);
            }

            location = ASSettingsHandler.Instance.GetValue(m_strRegistryPath, "Bottom", null);
            if (location != null)
            {
                int.TryParse(location.ToString(), out nSavedBottom);
            }
            SetLocationInfo(nSavedTop, nSavedBottom, nSavedLeft, nSavedRight);
        }

        /// <summary>
        /// Fits the category scroller and data area to the window. For example, with Height 400, a
        /// 25 px title and a command row: the scroller gets 400-25-5=370 and spData gets
        /// 400-25-27-25=323. With ActualWidth 300 and PaletteCategoryWidth 40: 300-45-10=245.
        /// </summary>
        private void RecalculateSizes()
        {
            try
            {
                double dTotalHeight = 0;
                //if window is showing commands
                if (Height - 30 > this.MinHeight)
                {
                    ScrollCategories.Height = Height - spTitle.ActualHeight - 5;

                    double dCmdsHeight = 0;
                    if (spCommands.Children.Count > 0 && (spCommands.Children[0] as StackPanel).Children.Count > 0)
                    {
                        // The 27 px command row is reserved only when the first command panel
                        // actually holds buttons.
                        dCmdsHeight = 27;
                    }

                    dTotalHeight = Height - spTitle.ActualHeight - dCmdsHeight - 25;

                    if (dTotalHeight <= 0)
                    {
                        dTotalHeight = 0;
                    }
                    spData.Height = dTotalHeight;
                }

                // Skips width work before layout, when ActualWidth is still 0.
                if (ActualWidth > 1)
                {
                    m_Title.SetWidth(ActualWidth);

                    // The palette column is reserved only when at least one category tab exists.
                    double dPaletteWidth = spCategory.Children.Count > 0 ? GeneralSettings.PaletteCategoryWidth + 5 : 0;
                    double dTotalWidth = ActualWidth-dPaletteWidth - 10;
                    if(dTotalWidth <= 0)
                    {
                        dTotalWidth = 0;
                    }

                    spData.Width = dTotalWidth; 
                }

                //add dummy rows to have all rows leveled
                if (dTotalHeight > 0)
                {
                    // Dummy rows are only added while expanded, because dTotalHeight is 0 when
                    // minimized.
                    Category currentCat = null;
                    m_Categories.TryGetValue(m_CurrentCategory, out currentCat);
                    if (currentCat != null)
                    {
                        currentCat.ResultsCtrl.AddDummyRows(dTotalHeight);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Expanding only acts when the window is within 25 px of MinHeight, so asking to expand an
        /// already tall window does nothing. The saved height is used if it is taller than that
        /// threshold, and 350 otherwise. Minimizing saves the current height first. The resize grip
        /// is turned off while minimized.
        /// </summary>
        internal void Minimize(bool bMinimize)
        {
            try
            {
                if (DuringResize)
                {
                    return;
                }

                if (ActualHeight <= MinHeight + 25 && !bMinimize)
                {
                    if (m_dBkpHeight <= MinHeight + 25)
                    {
                        Height = 350;
                    }
                    else
                    {
                        Height = m_dBkpHeight;
                    }
                    IsMinimized = bMinimize;
                    m_Title.UpdateMinimizeButton();
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                }
                else if (bMinimize)
                {
                    m_dBkpHeight = ActualHeight;
                    Height = MinHeight;
                    IsMinimized = bMinimize;
                    m_Title.UpdateMinimizeButton();
                    ResizeMode = ResizeMode.NoResize;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resetting to -1 makes the next SetCurrentCategory rebuild the view even for id 0, and
        /// panel ids start again from 0.
        /// </summary>
        internal void Clear()
        {
            try
            {
                m_CurrentCategory = -1;
                m_Categories.Clear();
                spCategory.Children.Clear();
                spData.Children.Clear();
                spCommands.Children.Clear();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appending data also switches the view to that category; an unknown id is ignored.
        /// </summary>
        internal void AddDataToPanel(string strDataFullFileName, int nPanelId)
        {
            try
            {
                Category currentCat = null;
                m_Categories.TryGetValue(nPanelId, out currentCat);
                if (currentCat != null)
                {
                    currentCat.AddData(strDataFullFileName);
                    SetCurrentCategory(nPanelId);
                }
            }
            catch (Exception) { }
        }

        internal void AddDataToPanel(string strId, string strData, int nPanelId)
        {
            try
            {
                Category currentCat = null;
                m_Categories.TryGetValue(nPanelId, out currentCat);
                if (currentCat != null)
                {
                    currentCat.AddData(strId, strData);
                    SetCurrentCategory(nPanelId);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only runs while the parent is enabled; passes the current category id and its selected
        /// items to the manager.
        /// </summary>
        internal void IssueCommand(int nCommandId)
        {
            try
            {
                if (NativeMethods.IsWindowEnabled(m_hwndParent))
                {
                    Category currentCat = null;
                    m_Categories.TryGetValue(m_CurrentCategory, out currentCat);
                    if (currentCat != null)
                    {
                        m_DataPanelManager.IssueCommand(m_CurrentCategory, nCommandId, currentCat.ResultsCtrl.GetSelectedItems());
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes the vertical and horizontal pairs independently. A pair is written only if both
        /// edges are positive and within the virtual-screen extent, and the span exceeds the
        /// minimum size. Example: top 100 and bottom 80 give a negative span, so Top and Bottom are
        /// not saved.
        /// </summary>
        internal void SaveLocationInfo(int top, int bottom, int left, int right)
        {
            double dScrnWidth = SystemParameters.VirtualScreenWidth;
            double dScrnHeight = SystemParameters.VirtualScreenHeight;

            if (top > 0 && top <= dScrnHeight && bottom <= dScrnHeight && bottom > 0 && (bottom - top) > MinHeight)
            {
                ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "Top", top);
                ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "Bottom", bottom);
            }

            if (left > 0 && left <= dScrnWidth && right <= dScrnWidth && right > 0 && (right - left) > MinWidth)
            {
                ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "Left", left);
                ASSettingsHandler.Instance.SetValue(m_strRegistryPath, "Right", right);
            }
        }

        /// <summary>
        /// Top is applied even when the height is not. For example, top 100 and bottom 120, with
        /// MinHeight at least 20, move the window to 100 but keep its height. The same holds for
        /// left and width.
        /// </summary>
        internal void SetLocationInfo(int top, int bottom, int left, int right)
        {
            try
            {
                double dScrnWidth = SystemParameters.VirtualScreenWidth;
                double dScrnHeight = SystemParameters.VirtualScreenHeight;

                if (top > 0 && top <= dScrnHeight && bottom <= dScrnHeight)
                {
                    Top = top;
                    if (bottom > 0 && (bottom - top) > MinHeight)
                    {
                        Height = bottom - top;
                    }
                }
                
                if (left > 0 && left <= dScrnWidth && right <= dScrnWidth)
                {
                    Left = left;
                    if (right > 0 && (right - left) > MinWidth)
                    {
                        Width = right - left;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Re-selecting the current id skips the rebuild but still recalculates sizes. An unknown
        /// id is still stored, and in that case the views and title are left alone while every tab
        /// is deactivated.
        /// </summary>
        internal void SetCurrentCategory(int nPanelId)
        {
            try
            {
                if (m_CurrentCategory != nPanelId)
                {
                    m_CurrentCategory = nPanelId;
                    Category currentCat = null;
                    m_Categories.TryGetValue(m_CurrentCategory, out currentCat);
                    if (currentCat != null)
                    {
                        spData.Children.Clear();
                        // Selection is cleared on each switch, so a command issued afterwards only
                        // sees items picked since the switch.
                        currentCat.ResultsCtrl.ClearSelection();
                        spData.Children.Add(currentCat.ResultsCtrl);

                        spCommands.Children.Clear();
                        spCommands.Children.Add(currentCat.CommandButtons);
                    }

                    foreach (var pair in m_Categories)
                    {
                        if (pair.Key == m_CurrentCategory)
                        {
                            pair.Value.CategoryCtrl.ActivateIt(true);
                        }
                        else
                        {
                            pair.Value.CategoryCtrl.ActivateIt(false);
                        }
                    }

                    if (m_Title != null && currentCat != null)
                    {
                        m_Title.SetTitle(currentCat.CategoryCtrl.Title);
                    }
                }

                RecalculateSizes();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Picks the first key only when nothing is shown yet and at least one panel exists.
        /// </summary>
        internal void SetCurrentCategory()
        {
            try
            {
                if (m_CurrentCategory == -1 && m_Categories.Keys.Count>0)
                {
                    SetCurrentCategory(m_Categories.Keys.First());
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Registers a new category under the lowest free id and adds its tab; nPanelId is -1 if
        /// creation fails before an id is chosen.
        /// </summary>
        internal void AddPanel(string strName, string strActiveImageId, string strInActiveImageId, out int nPanelId)
        {
            nPanelId = -1;
            try
            {
                nPanelId = GetNextAvailablePanelId();
                Category category = new Category(nPanelId, strName, strActiveImageId, strInActiveImageId, this);
                m_Categories.Add(nPanelId, category);

                if (spCategory.Children.Count == 0)
                {
                    // The first tab gets no top margin; later tabs are spaced 5 px apart.
                    category.CategoryCtrl.Margin = new Thickness(0, 0, 5, 0);
                }
                else
                {
                    category.CategoryCtrl.Margin = new Thickness(0, 5, 5, 0);
                }
                spCategory.Children.Add(category.CategoryCtrl);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// nCommandId stays -1 when the panel id is unknown.
        /// </summary>
        internal void AddCommand(int nPanelId, string strName, string strImageId, eCommandsTriggerType nCommandTriggerType, out int nCommandId)
        {
            nCommandId = -1;
            try
            {
                Category category = null;
                m_Categories.TryGetValue(nPanelId, out category);
                if (category != null)
                {
                    category.AddCommand(strName, strImageId, nCommandTriggerType, this, out nCommandId);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the lowest non-negative id not in use. For example, with keys 0, 1 and 3 it
        /// returns 2.
        /// </summary>
        private int GetNextAvailablePanelId()
        {
            int nPanelId = 0;
            try
            {
                Category category;
                while (m_Categories.TryGetValue(nPanelId, out category))
                {
                    ++nPanelId;
                }
            }
            catch (Exception) { }
            return nPanelId;
        }

        internal void AllowMultiSelect(bool bAllow, int nPanelId)
        {
            try
            {
                Category category = null;
                m_Categories.TryGetValue(nPanelId, out category);
                if (category != null)
                {
                    category.ResultsCtrl.AllowMultiSelect(bAllow);
                }
            }
            catch (Exception) { }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    // Escape hides the window rather than minimizing or closing it.
                    Visibility = System.Windows.Visibility.Collapsed;                    
                }
            }
            catch (Exception) { }
        }


        #region Implementing IDisposable

        /// <summary>
        /// The finalizer path releases nothing, because every release below needs disposing to be
        /// true.
        /// </summary>
        ~DataPanelWindow() => Dispose(false);

        /// <summary>
        /// Releases the timer, the settings and the bitmap helper only on an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                }

                if (GeneralSettings != null)
                {
                    GeneralSettings.Dispose();
                }

                if (m_BitmapsUtils != null)
                {
                    m_BitmapsUtils.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        
    }

    /// <summary>
    /// A plain record of one result row, created with empty Id and Data and the placeholder
    /// description "Description".
    /// </summary>
    public class ResultItem
    {
        public string Id { get; set; }

        public string Data { get; set; }

        public string Description { get; set; }

        public ResultItem()
        {
            Id = "";
            Data = "";
            Description = "Description";
        }
    }
}
