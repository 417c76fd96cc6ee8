/*
 * Edits a bar grating default held as one string of six keys joined by a separator, in the order
 * series, bearing bar spacing, cross bar spacing, bar thickness, bar width and cross bar.
 * FillControls asks AstorGratings for each level's options, querying each later list with the keys
 * chosen before it. It repairs keys that yield no options, rebuilds the six menus and their
 * headers, and stores the chosen keys in each menu's Tag. Clicking a leaf item changes one key, or
 * all six from a history entry, then reruns FillControls and writes the rejoined string to
 * GratingString, whose setter raises GratingStringChanged. Selections where every level has
 * options are remembered in the history menu.
 */
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using ManagementTools.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ManagementTools.UserControls.Defaults
{
    /// <summary>
    /// Interaction logic for DefaultsBarGratingsControl.xaml
    /// </summary>
    public partial class DefaultsBarGratingsControl : UserControl
    {
        /// <summary>
        /// Joins the six keys in the stored string. Splitting drops empty pieces, so a value with
        /// an empty key yields fewer than six parts.
        /// </summary>
        private static readonly string _separator = "#@§@#";

        public DefaultsBarGratingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a value that splits into exactly six parts gets fresh tag objects on the six menus
        /// and a FillControls pass; any other value leaves the menus as declared in XAML.
        /// </summary>
        public DefaultsBarGratingsControl(string settingsKey, string value)
        {
            InitializeComponent();

            _gratingString = value;

            // History is emptied before FillControls, which may add the loaded selection as the
            // first history entry.
            menuHistory.Items.Clear();

            string[] strGratingArr = _gratingString.Split([_separator], StringSplitOptions.RemoveEmptyEntries);
            if (strGratingArr.Length == 6)
            {
                // FillControls writes each chosen key into these tag objects and
                // AddCurrentToHistory reads them, so they must exist before it runs.
                GratingSeries.Tag = new MenuItemTagInfo();
                BearingBarSpacing.Tag = new MenuItemTagInfo();
                CrossBarSpacing.Tag = new MenuItemTagInfo();
                BarThickness.Tag = new MenuItemTagInfo();
                BarWidth.Tag = new MenuItemTagInfo();
                CrossBar.Tag = new MenuItemTagInfo();

                FillControls(ref strGratingArr);
            }
        }

        public string GratingString
        {
            get { return _gratingString; }
            set
            {
                // The event fires only when the text differs, so picking the item that is already
                // selected raises nothing.
                string previousValue = _gratingString;
                _gratingString = value;
                if (previousValue != value)
                {
                    // The first argument is the new string itself, because the field already holds
                    // value at this point.
                    PropertyChangedEventArgs args = new(this.GratingString.ToString(), previousValue, value);
                    OnGratingStringChanged(this, args);
                }
            }
        }

        public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs args);
        public event PropertyChangedHandler GratingStringChanged;
        protected void OnGratingStringChanged(object sender, PropertyChangedEventArgs args)
        {
            GratingStringChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Builds a menu entry whose Tag records which level it belongs to and the key it selects;
        /// every generated entry shares MenuItem_Click. If the style resource is not found, the
        /// item gets no style.
        /// </summary>
        private MenuItem GenerateNewMenuItem(string header, MenuItemTagInfo menuItemTagInfo)
        {
            MenuItem item = new()
            {
                Header = header,
                Style = TryFindResource("MenuItemBreadcrumbStyle") as Style,
                Tag = menuItemTagInfo
            };
            item.Click += MenuItem_Click;

            return item;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            // An entry with sub-items only opens them; only leaf entries change the selection.
            if (senderMenuItem.HasItems)
            {
                return;
            }

            // The current string is split again so a single index can be replaced; the menus' Tag
            // keys are not read here.
            string[] strGratingArr = _gratingString.Split([_separator], StringSplitOptions.RemoveEmptyEntries);
            switch ((senderMenuItem.Tag as MenuItemTagInfo).TagName)
            {
                case MenuTags.kGratingSeries:
                    {
                        GratingSeries.Header = senderMenuItem.Header.ToString();
                        // Index 0 is the series key; the cases below write indexes 1 to 5 in the
                        // same level order FillControls uses.
                        strGratingArr[0] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kBearingBarSpacing:
                    {
                        BearingBarSpacing.Header = senderMenuItem.Header.ToString();
                        strGratingArr[1] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kCrossBarSpacing:
                    {
                        CrossBarSpacing.Header = senderMenuItem.Header.ToString();
                        strGratingArr[2] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kBarThickness:
                    {
                        BarThickness.Header = senderMenuItem.Header.ToString();
                        strGratingArr[3] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kBarWidth:
                    {
                        BarWidth.Header = senderMenuItem.Header.ToString();
                        strGratingArr[4] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kCrossBar:
                    {
                        CrossBar.Header = senderMenuItem.Header.ToString();
                        strGratingArr[5] = (senderMenuItem.Tag as MenuItemTagInfo).KeyName;
                    }
                    break;
                case MenuTags.kHistory:
                    {
                        // A history key holds all six keys joined by backslashes, so it replaces
                        // the whole array; this relies on no key containing a backslash.
                        strGratingArr = (senderMenuItem.Tag as MenuItemTagInfo).KeyName.Split('\\');
                    }
                    break;
            }

            // FillControls may replace keys that no longer fit the earlier choices, so the string
            // is built from the array only after it returns.
            FillControls(ref strGratingArr);

            // Setting the property rather than the field raises GratingStringChanged when the
            // result differs.
            GratingString = string.Join(_separator, strGratingArr);
        }

        private void AddCurrentToHistory()
        {
            // Display path of the current headers, used both as the history label and as the
            // duplicate check.
            string header = GratingSeries.Header + "\\" + BearingBarSpacing.Header + "\\" + CrossBarSpacing.Header + "\\" + BarThickness.Header + "\\" + BarWidth.Header + "\\" + CrossBar.Header;
            // The matching keys in the same order, stored in the history entry's tag so
            // MenuItem_Click can restore the selection by splitting on backslashes.
            string key = (GratingSeries.Tag as MenuItemTagInfo).KeyName + "\\" +
                         (BearingBarSpacing.Tag as MenuItemTagInfo).KeyName + "\\" +
                         (CrossBarSpacing.Tag as MenuItemTagInfo).KeyName + "\\" +
                         (BarThickness.Tag as MenuItemTagInfo).KeyName + "\\" +
                         (BarWidth.Tag as MenuItemTagInfo).KeyName + "\\" +
                         (CrossBar.Tag as MenuItemTagInfo).KeyName;
            // Duplicates are detected by display text, not by key, so two selections with
            // identical labels share one entry.
            if (!_historyList.Contains(header))
            {
                menuHistory.Items.Add(GenerateNewMenuItem(header, new MenuItemTagInfo() { TagName = MenuTags.kHistory, KeyName = key }));
                _historyList.Add(header);
            }
        }

        /// <summary>
        /// Makes the six keys a consistent chain and rebuilds the menus from it, updating the
        /// caller's array in place. Each level's list is queried with all earlier keys; indexes 1
        /// and 2 must parse as integers or int.Parse throws.
        /// </summary>
        private void FillControls(ref string[] strGratingArr)
        {
            var listGratingSeries = _extAstorGratings.getSeries();
            // Each list maps key to display text and is reordered by display text with
            // AlphaNumericComparer, then rebuilt as a dictionary in that order for the menus and
            // the first-entry fallbacks.
            listGratingSeries = listGratingSeries.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                                    .ToDictionary(r => r.Key, r => r.Value);
            // An unknown series key falls back to the first series; with no series at all it
            // becomes null.
            if (!listGratingSeries.ContainsKey(strGratingArr[0]))
            {
                strGratingArr[0] = listGratingSeries.Keys.FirstOrDefault();
            }

            var listBearingBarSpacing = _extAstorGratings.getBearingBarSpacingList(strGratingArr[0]);
            listBearingBarSpacing = listBearingBarSpacing.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                                         .ToDictionary(r => r.Key, r => r.Value);
            var listCrossBarSpacing = _extAstorGratings.getCrossBarSpacingList(strGratingArr[0], int.Parse(strGratingArr[1]));
            listCrossBarSpacing = listCrossBarSpacing.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                                     .ToDictionary(r => r.Key, r => r.Value);

            // Repair step: if spacings exist for the series but the current bearing bar spacing
            // gives no cross bar spacings, the first sorted bearing bar spacing is chosen and the
            // cross list fetched again. For example, with spacing keys "30" and "40" and an old
            // key "25" that yields nothing, the key becomes whichever of the two sorts first. Each
            // later level repeats this, guarded by all earlier lists being non-empty.
            if (listBearingBarSpacing.Count != 0)
            {
                if (listCrossBarSpacing.Count == 0)
                {
                    strGratingArr[1] = listBearingBarSpacing.Keys.FirstOrDefault();
                    listCrossBarSpacing = _extAstorGratings.getCrossBarSpacingList(strGratingArr[0], int.Parse(strGratingArr[1]));
                    listCrossBarSpacing = listCrossBarSpacing.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                                             .ToDictionary(r => r.Key, r => r.Value);
                }
            }

            // Bar thickness depends on the series and both spacings.
            var listBarThickness = _extAstorGratings.getBearingBarThicknessList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]));
            listBarThickness = listBarThickness.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                               .ToDictionary(r => r.Key, r => r.Value);

            if (listBearingBarSpacing.Count != 0 && listCrossBarSpacing.Count != 0)
            {
                if (listBarThickness.Count == 0)
                {
                    // No thicknesses for this pair of spacings, so the cross bar spacing moves to
                    // its first entry before querying again.
                    strGratingArr[2] = listCrossBarSpacing.Keys.FirstOrDefault();
                    listBarThickness = _extAstorGratings.getBearingBarThicknessList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]));
                    listBarThickness = listBarThickness.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                                       .ToDictionary(r => r.Key, r => r.Value);
                }
            }

            // The thickness key is passed as a string, unlike the two spacings.
            var listBarWidth = _extAstorGratings.getBearingBarWidthList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]), strGratingArr[3]);
            listBarWidth = listBarWidth.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                       .ToDictionary(r => r.Key, r => r.Value);

            if (listBearingBarSpacing.Count != 0 && listCrossBarSpacing.Count != 0 && listBarThickness.Count != 0)
            {
                if (listBarWidth.Count == 0)
                {
                    strGratingArr[3] = listBarThickness.Keys.FirstOrDefault();
                    listBarWidth = _extAstorGratings.getBearingBarWidthList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]), strGratingArr[3]);
                    listBarWidth = listBarWidth.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                               .ToDictionary(r => r.Key, r => r.Value);
                }
            }

            var listCrossBar = _extAstorGratings.getCrossBarList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]), strGratingArr[3], strGratingArr[4]);
            listCrossBar = listCrossBar.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                       .ToDictionary(r => r.Key, r => r.Value);

            if (listBearingBarSpacing.Count != 0 && listCrossBarSpacing.Count != 0 && listBarThickness.Count != 0 && listBarWidth.Count != 0)
            {
                if (listCrossBar.Count == 0)
                {
                    // Last repair: resets the bar width, the final key the cross bar list depends
                    // on; the cross bar key itself is repaired later, when its header is set.
                    strGratingArr[4] = listBarWidth.Keys.FirstOrDefault();
                    listCrossBar = _extAstorGratings.getCrossBarList(strGratingArr[0], int.Parse(strGratingArr[1]), int.Parse(strGratingArr[2]), strGratingArr[3], strGratingArr[4]);
                    listCrossBar = listCrossBar.OrderBy(x => x.Value, new AlphaNumericComparer<string>(true))
                                               .ToDictionary(r => r.Key, r => r.Value);
                }
            }

            // All six menus are rebuilt on every pass, so entries from a previous series do not
            // remain.
            GratingSeries.Items.Clear();
            BearingBarSpacing.Items.Clear();
            CrossBarSpacing.Items.Clear();
            BarThickness.Items.Clear();
            BarWidth.Items.Clear();
            CrossBar.Items.Clear();

            foreach (var item in listGratingSeries)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kGratingSeries, KeyName = item.Key });
                GratingSeries.Items.Add(grsItem);
            }

            foreach (var item in listBearingBarSpacing)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kBearingBarSpacing, KeyName = item.Key });
                BearingBarSpacing.Items.Add(grsItem);
            }

            foreach (var item in listCrossBarSpacing)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kCrossBarSpacing, KeyName = item.Key });
                CrossBarSpacing.Items.Add(grsItem);
            }

            foreach (var item in listBarThickness)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kBarThickness, KeyName = item.Key });
                BarThickness.Items.Add(grsItem);
            }

            foreach (var item in listBarWidth)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kBarWidth, KeyName = item.Key });
                BarWidth.Items.Add(grsItem);
            }

            foreach (var item in listCrossBar)
            {
                MenuItem grsItem = GenerateNewMenuItem(item.Value, new MenuItemTagInfo() { TagName = MenuTags.kCrossBar, KeyName = item.Key });
                CrossBar.Items.Add(grsItem);
            }

            // An empty list leaves its header blank. A non-empty list uses the indexer, which
            // throws if the selected key is not in that list; a missing cross bar key first
            // falls back to the first cross bar entry.
            if (listGratingSeries.Count != 0)
            {
                GratingSeries.Header = listGratingSeries[strGratingArr[0]];
            }
            else
            {
                GratingSeries.Header = "";
            }

            if (listBearingBarSpacing.Count != 0)
            {
                BearingBarSpacing.Header = listBearingBarSpacing[strGratingArr[1]];
            }
            else
            {
                BearingBarSpacing.Header = "";
            }

            if (listCrossBarSpacing.Count != 0)
            {
                CrossBarSpacing.Header = listCrossBarSpacing[strGratingArr[2]];
            }
            else
            {
                CrossBarSpacing.Header = "";
            }

            if (listBarThickness.Count != 0)
            {
                BarThickness.Header = listBarThickness[strGratingArr[3]];
            }
            else
            {
                BarThickness.Header = "";
            }

            if (listBarWidth.Count != 0)
            {
                BarWidth.Header = listBarWidth[strGratingArr[4]];
            }
            else
            {
                BarWidth.Header = "";
            }

            if (listCrossBar.Count != 0)
            {
                if (!listCrossBar.ContainsKey(strGratingArr[5]))
                {
                    strGratingArr[5] = listCrossBar.Keys.First();
                }
                CrossBar.Header = listCrossBar[strGratingArr[5]];
            }
            else
            {
                CrossBar.Header = "";
            }

            (GratingSeries.Tag as MenuItemTagInfo).KeyName = strGratingArr[0];
            (BearingBarSpacing.Tag as MenuItemTagInfo).KeyName = strGratingArr[1];
            (CrossBarSpacing.Tag as MenuItemTagInfo).KeyName = strGratingArr[2];
            (BarThickness.Tag as MenuItemTagInfo).KeyName = strGratingArr[3];
            (BarWidth.Tag as MenuItemTagInfo).KeyName = strGratingArr[4];
            (CrossBar.Tag as MenuItemTagInfo).KeyName = strGratingArr[5];

            // Only a selection where every level has options is added to history, so partial
            // selections are not offered for restore.
            if (listGratingSeries.Count != 0 &&
                listBearingBarSpacing.Count != 0 &&
                listCrossBarSpacing.Count != 0 &&
                listBarThickness.Count != 0 &&
                listBarWidth.Count != 0 &&
                listCrossBar.Count != 0)
            {
                AddCurrentToHistory();
            }
        }

        /// <summary>
        /// Shared catalogue instance that supplies every option list in FillControls.
        /// </summary>
        private readonly AstorGratings _extAstorGratings = AstorGratings.Instance;
        private readonly AstorCurrentAddIn _extAstAddin = AstorCurrentAddIn.Instance;
        /// <summary>
        /// Backing store for GratingString; the constructor writes it directly, so loading a value
        /// raises no change event, while MenuItem_Click goes through the property.
        /// </summary>
        private string _gratingString = string.Empty;
        /// <summary>
        /// Display paths already in menuHistory, used to skip duplicates; entries are only ever
        /// added, never removed.
        /// </summary>
        private readonly List<string> _historyList = [];
    }
}
