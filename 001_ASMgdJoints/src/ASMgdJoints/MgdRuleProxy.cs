using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.AdvanceSteel.CADAccess;

namespace ASMgdJoints
{
    internal partial class ASIClassFilterProxy : IClassTypeFilter, IDisposable
    {
        #region Members
        /// <summary>
        /// Native class filter wrapped by this proxy. It is used only through the pointer and is
        /// released by ReleaseNative.
        /// </summary>
        unsafe IClassFilter* _filter;
        #endregion Members

        #region IAstClassFilter Members

        /// <summary>
        /// Both Dispose paths end here, so native release happens whichever way the object is
        /// disposed.
        /// </summary>
        private void ReleaseNative()
        {
            wc();
        }

        /// <summary>
        /// Clean up the state of the current object.
        /// </summary>
        protected virtual void Dispose(bool bDeleteNative)
        {            
            // Both branches call ReleaseNative, so the flag does not change what gets released.
            if(bDeleteNative)
                ReleaseNative();     
            else
            {
                ReleaseNative();
            }
        }

        /// <summary>
        /// Clean up any resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Disposes with the native-release flag set, then suppresses finalization so the
            // release is not repeated by the finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps this object reachable until the native release above has returned, so the GC
            // cannot finalize it mid-call.
            GC.KeepAlive(this);
        }
		#endregion IAstClassFilter Members
    }

    internal partial class ASIFilerProxy : Autodesk.AdvanceSteel.ConstructionTypes.IFiler
    {
        #region Members
        /// <summary>
        /// Native filer wrapped by this proxy. It is released by ReleaseNative and by
        /// ASRulePageBuilder.ReleasePages when it is the cached rule data.
        /// </summary>
        unsafe IFiler* _filer;
        bool bCacheUpToDate;
        int _nVersion;
        Dictionary<string, object> _cache;
        #endregion Members

        #region IFiler Members

        private void ReleaseNative()
        {
            wg();
        }

        /// <summary>
        /// Clean up the state of the current object.
        /// </summary>
        protected virtual void Dispose(bool bDeleteNative)
        {
            // Both branches call ReleaseNative, so the flag does not change what gets released.
            if(bDeleteNative)
                ReleaseNative();     
            else
            {
                ReleaseNative();
            }
        }

        /// <summary>
        /// Clean up any resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Disposes with the native-release flag set, then suppresses finalization so the
            // release is not repeated.
            Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps this object alive until native release has finished.
            GC.KeepAlive(this);
        }
		#endregion IFiler Members
    }

    /// <summary>
    /// This class contains the implementation of the defautlt UI for an auto rule.
    /// UI consists of set of pages with images, title and controls to edit the rule's properites
    /// </summary>
    internal class ASRulePageBuilder : IRuleUIBuilder, IDisposable
    {
        #region Members
        /// <summary>
        /// Number of pages built so far, and also the id of the next page. Ids run 0.._nPages-1
        /// with no gaps, which is what the range checks in every Add method rely on.
        /// </summary>
        int _nPages;
        int _nFirstPageBitmapIndex;
        int _nSheetPromptId;
        IRuleUIBuilder.eSheetDimension _sheetDimension;
        ASIFilerProxy _ruleDataCache;
        /// <summary>
        /// The same page objects are held here and in _pagesById. A page lives in exactly one group
        /// list.
        /// </summary>
        Dictionary<int, List<ASSteelControls.IAutoRulePage>> _pagesByGroups;
        Dictionary<int, ASSteelControls.IAutoRulePage> _pagesById;
        #endregion Members

        #region Constructors/Destructors
        public ASRulePageBuilder()
        {
            _pagesById = new Dictionary<int, ASSteelControls.IAutoRulePage>();
            _pagesByGroups = new Dictionary<int, List<ASSteelControls.IAutoRulePage>>();
            _nPages = 0;
            // -1 marks the value as not set yet.
            _nFirstPageBitmapIndex = -1;
            _nSheetPromptId = -1;
            // Stays null until UpdatePagesData is called. ReleasePages checks for null.
            _ruleDataCache = null;
        }
        #endregion

        /// <summary>
        /// Closes and releases all pages and the cached rule data.
        /// </summary>
        private void ReleasePages()
        {
            // Group lists are cleared first. Pages are closed only in the second loop, so each
            // window is closed once even though it appears in both maps.
            foreach (List<ASSteelControls.IAutoRulePage> group in _pagesByGroups.Values)
            {
                IDisposable disposableGroup = group as IDisposable;
                if (disposableGroup != null)
                    disposableGroup.Dispose();
            }
            _pagesByGroups.Clear();
            IDisposable disposableGroups = _pagesByGroups as IDisposable;
            if (disposableGroups != null)
                disposableGroups.Dispose();

            // Every page added by BuildRulePage is a RulePageTemplateWPF, so the window cast holds
            // for them. The window is closed before the page itself is disposed.
            foreach (ASSteelControls.IAutoRulePage page in _pagesById.Values)
            {
                ((System.Windows.Window)(page as ASSteelControls.RulePageTemplateWPF)).Close();
                IDisposable disposablePage = page as IDisposable;
                if (disposablePage != null)
                    disposablePage.Dispose();
            }
            _pagesById.Clear();
            IDisposable disposablePages = _pagesById as IDisposable;
            if (disposablePages != null)
                disposablePages.Dispose();

            // Only the filer last passed to UpdatePagesData is disposed here. Callers must not use
            // it after the pages are released.
            ASIFilerProxy ruleData = _ruleDataCache;
            if (null != ruleData)
                ruleData.Dispose();

            // Keeps the builder alive until all pages and the filer have been released.
            GC.KeepAlive(this);
        }

        #region IAutoRuleUI Members
        /// <summary>
        /// Image index for the first page. It stays -1 unless a caller sets it.
        /// </summary>
        public virtual int FirstPageBitmapIdx
        {
            get
            {
                return _nFirstPageBitmapIndex;
            }

            set
            {
                _nFirstPageBitmapIndex = value;
            }
        }

        public virtual int SheetPromptId
        {
            get
            {
                return _nSheetPromptId;
            }

            set
            {
                _nSheetPromptId = value;
            }
        }

        public virtual IRuleUIBuilder.eSheetDimension SheetDimension
        {
            get
            {
                return _sheetDimension;
            }

            set
            {
                _sheetDimension = value;
            }
        }

        /// <summary>
        /// Creates and appends to the final UI, a new rule page.
        /// </summary>
        /// <param name="nTitleId">The Id for the page title</param>
        /// <param name="nGroupId">The Id for the GroupBox</param>
        /// <param name="nImageIdFromDB">The Id for the image displayed in the page</param>
        /// <returns>The page is returned as an int value. It is used as key</returns>
        public virtual int BuildRulePage(int nTitleId, int nGroupId, int nImageIdFromDB)
        {
            // The page id is taken before the counter is advanced. For example, after three calls
            // the ids are 0, 1 and 2, and _nPages is 3.
            int nNewPageId = _nPages;

            ASSteelControls.RulePageTemplateWPF WPFpage = new ASSteelControls.RulePageTemplateWPF(nImageIdFromDB);

            WPFpage.TitleId = nTitleId;

            _nPages++;
            // Dictionary.Add throws on a duplicate key. Ids never repeat because _nPages only
            // grows.
            _pagesById.Add(nNewPageId, WPFpage);

            // Several pages may share a group id. Within a group they keep the order in which they
            // were built.
            if (_pagesByGroups.ContainsKey(nGroupId))
            {
                _pagesByGroups[nGroupId].Add(WPFpage );
            }
            else
            {
                List<ASSteelControls.IAutoRulePage > newList = new List<ASSteelControls.IAutoRulePage>();
                newList.Add(WPFpage);
                _pagesByGroups.Add(nGroupId, newList);
            }

            GC.KeepAlive(this);
            return nNewPageId;
        }

        /// <summary>
        /// Creates and appends to the final UI, a new rule page.
        /// </summary>
        /// <param name="nTitleId">The Id for the page title</param>
        /// <param name="nGroupId">The Id for the GroupBox</param>
        /// <param name="resourceDllName">The resource library holding the image displayed in the page</param>
        /// <param name="imageResName">The resource name of the image displayed in the page</param>
        /// <returns>The page is returned as an int value. It is used as key</returns>
        public virtual int BuildRulePage(int nTitleId, int nGroupId, string resourceDllName, string imageResName)
        {
            // Same id scheme as the image-id overload: the current count becomes the id, then the
            // count advances.
            int nNewPageId = _nPages;
            ASSteelControls.RulePageTemplateWPF WPFpage = new ASSteelControls.RulePageTemplateWPF(resourceDllName, imageResName);
            WPFpage.TitleId = nTitleId;

            _nPages++;
            _pagesById.Add(nNewPageId, WPFpage);

            if (_pagesByGroups.ContainsKey(nGroupId))
            {
                _pagesByGroups[nGroupId].Add(WPFpage);
            }
            else
            {
                List<ASSteelControls.IAutoRulePage> newList = new List<ASSteelControls.IAutoRulePage>();
                newList.Add(WPFpage);
                _pagesByGroups.Add(nGroupId, newList);
            }

            GC.KeepAlive(this);
            return nNewPageId;
        }

        /// <summary>
        /// Adds a labeld textbox to specified page.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="labelId">The label Id. This is used to read the label text from the control database</param>
        /// <param name="propertyName">The property this textbox will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        /// <param name="unitType">The unit type of the property - used to add units of measurement to the textbox.
        /// This is a <see cref="Unit.eUnitType"/>.</param>
        public virtual void AddTextBox(int nPageId, int labelId, string propertyName, Type propertyType, Unit.eUnitType unitType)
        {
            // The label text is read from the control database by id, then the string overload
            // does the work.
            string sLabel = AstCrtlDb.Instance.readUPS_PRP(labelId);
            AddTextBox(nPageId, sLabel, propertyName, propertyType, unitType);
        }

        /// <summary>
        /// Adds a labeld textbox to specified page.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this textbox will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        /// <param name="unitType">The unit type of the property - used to add units of measurement to the textbox.
        /// This is a <see cref="Unit.eUnitType"/>.</param>
        public virtual void AddTextBox(int nPageId, string label, string propertyName, Type propertyType, Unit.eUnitType unitType)
        {
            // Page ids outside 0.._nPages-1, including negative ones, are ignored silently. No
            // control is added and nothing is thrown.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddTextBox(label, propertyName, propertyType, unitType);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a labeld textbox to specified page.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="labelId">The label Id. This is used to read the label text from the control database</param>
        /// <param name="propertyName">The property this textbox will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        public virtual void AddTextBox(int nPageId, int labelId, string propertyName, Type propertyType)
        {
            string sLabel = AstCrtlDb.Instance.readUPS_PRP(labelId);
            AddTextBox(nPageId, sLabel, propertyName, propertyType);
        }

        /// <summary>
        /// Adds a labeld textbox to specified page.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this textbox will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        public virtual void AddTextBox(int nPageId, string label, string propertyName, Type propertyType)
        {
            // Out-of-range page ids are ignored silently, as in the other Add methods.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddTextBox(label, propertyName, propertyType);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a custom combobox selector control to the specified page. Provide what you so please in the comboboxes.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="labelId">The label Id. This is used to read the label text from the control database</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        /// <param name="items">The enumerable items for the combobox</param>
        public virtual void AddSelectorCustom(int nPageId, int labelId, string propertyName, Type propertyType, IEnumerable<string> items)
        {
            string sLabel = AstCrtlDb.Instance.readUPS_PRP(labelId);
            AddSelectorCustom(nPageId, sLabel, propertyName, propertyType, items);
        }

        /// <summary>
        /// Adds a "standard" selector (with values coming from catalogs for example)
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="labelId">The label Id. This is used to read the label text from the control database</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="TableName">The table name to retrieve values from</param>
        public virtual void AddSelectorCustom(int nPageId, int labelId, string propertyName, string TableName)
        {
            string sLabel = AstCrtlDb.Instance.readUPS_PRP(labelId);
            AddSelectorCustom(nPageId, sLabel, propertyName, TableName);
        }

        /// <summary>
        /// Adds a custom combobox selector control to the specified page. Provide what you so please in the comboboxes.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="propertyType">The <see cref="Type"/> of the property</param>
        /// <param name="items">The enumerable items for the combobox</param>
        public virtual void AddSelectorCustom(int nPageId, string label, string propertyName, Type propertyType, IEnumerable<string> items)
        {
            // An out-of-range page id adds nothing. The items are passed to the page unchanged.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddSelectorCustom(label, propertyName, propertyType, items);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a "standard" selector (with values coming from catalogs for example)
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="TableName">The table name to retrieve values from</param>
        public virtual void AddSelectorCustom(int nPageId, string label, string propertyName, string TableName)
        {
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddSelectorCustom(label, propertyName, TableName);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a selector (combobox) for the specified profile type
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="type">The type of the selector as <see cref="IRuleUIBuilder.eSelectorType"/>.</param>
        /// <param name="labelId">The label Id. This is used to read the label text from the control database</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="filter">The filter applied to the selector items</param>
        public virtual void AddSelector(int nPageId, IRuleUIBuilder.eSelectorType type, int labelId, string propertyName, IEnumerable<string> filter)
        {
            string sLabel = AstCrtlDb.Instance.readUPS_PRP(labelId);
            AddSelector(nPageId, type, sLabel, propertyName, filter);
        }

        /// <summary>
        /// Adds a selector (combobox) for the specified profile type
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="type">The type of the selector as <see cref="IRuleUIBuilder.eSelectorType"/>.</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this selector will hold (written and get from)</param>
        /// <param name="filter">The filter applied to the selector items</param>
        public virtual void AddSelector(int nPageId, IRuleUIBuilder.eSelectorType type, string label, string propertyName, IEnumerable<string> filter)
        {
            // An out-of-range page id adds nothing. The filter is passed to the page unchanged.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddSelector(type, label, propertyName, filter);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a selector for Bolts with label.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="typePropertyName">The bolt type property name</param>
        /// <param name="materialPropertyName">The bolt material property name</param>
        /// <param name="diameterPropertyName">The bolt diameter property name</param>
        /// <param name="setPropertyName">The bolt set property name</param>
        public virtual void AddBoltSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName)
        {
            // An out-of-range page id adds nothing. The four property names are bound by the page.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddBoltSelector(label, typePropertyName, materialPropertyName, diameterPropertyName, setPropertyName);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a selector for anchors with label.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="typePropertyName">The anchor type property name</param>
        /// <param name="materialPropertyName">The anchor material property name</param>
        /// <param name="diameterPropertyName">The anchor diameter property name</param>
        /// <param name="setPropertyName">The anchor set property name</param>
        /// <param name="lengthPropertyName">The anchor length property name</param>
        public virtual void AddAnchorSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName, string setPropertyName, string lengthPropertyName)
        {
            // An out-of-range page id adds nothing. The five property names are bound by the page.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddAnchorSelector(label, typePropertyName, materialPropertyName, diameterPropertyName, setPropertyName, lengthPropertyName);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a selector for connectors with label.
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="typePropertyName">The connector type property name</param>
        /// <param name="materialPropertyName">The connector material property name</param>
        /// <param name="diameterPropertyName">The connector diameter property name</param>
        public virtual void AddConnectorSelector(int nPageId, string label, string typePropertyName, string materialPropertyName, string diameterPropertyName)
        {
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddConnectorSelector(label, typePropertyName, materialPropertyName, diameterPropertyName);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Adds a checkbox (Boolean properties) to the UI
        /// </summary>
        /// <param name="nPageId">The page Id</param>
        /// <param name="label">The label</param>
        /// <param name="propertyName">The property this checkbox will hold (written and get from)</param>
        public virtual void AddCheckBox(int nPageId, string label, string propertyName)
        {
            // An out-of-range page id adds nothing.
            if (0 <= nPageId && nPageId < _nPages)
                _pagesById[nPageId].AddCheckBox(label, propertyName);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets the grouped pages collection. One can get a page from this collection outside the respective
        /// rule class.
        /// </summary>
        public Dictionary<int, List<ASSteelControls.IAutoRulePage > > PagesByGroups
        {
            get
            {
                // Returns the live dictionary, not a copy. Changes made through it affect the
                // builder and ReleasePages.
                return _pagesByGroups;
            }
        }

        /// <summary>
        /// Updates/preopulates pages data with to the current values of the respective rule
        /// </summary>
        public void UpdatePagesData(ASIFilerProxy ruleData, ASSteelControls.IModelUpdater modelUpdater)
        {
            // Replaces the earlier reference. Only this latest filer is disposed later by
            // ReleasePages.
            _ruleDataCache = ruleData;
            foreach (ASSteelControls.IAutoRulePage page in _pagesById.Values)
            {
                // Every page is refreshed from the same filer and model updater, in dictionary
                // order.
                page.UpdateData(ruleData, modelUpdater);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns a zero handle for a null page. Otherwise the page is treated as a
        /// RulePageTemplateWPF window.
        /// </summary>
        public IntPtr GetHWND(ASSteelControls .IAutoRulePage pPage)
        {
            ASSteelControls.RulePageTemplateWPF test;
            IntPtr hPnt = new IntPtr(0);
            if (null != pPage)
            {
                test = pPage as ASSteelControls.RulePageTemplateWPF;
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(test);
                hPnt = helper.Handle;
                // When the window has no handle yet, it is made zero-sized and moved far
                // off-screen before EnsureHandle. This way, creating the handle does not flash a
                // visible window.
                if (hPnt == new IntPtr(0))
                {
                    test.Width = 0.0;
                    test.Height = 0.0;
                    test.Left = -10000.00;
                    test.Top = -10000.00;
                    test.Visibility = System.Windows.Visibility.Visible;
                    hPnt = helper.EnsureHandle();
                }
            }

            GC.KeepAlive(this);
            return hPnt;
        }

        #endregion

        /// <summary>
        /// Creates an ExtensionApp only so the type is referenced. The instance is discarded.
        /// </summary>
        public void DummyMethodForExportingClasses()
        {
            ExtensionApp dummy = new ExtensionApp();
        }		

        #region IDisposable members
        /// <summary>
        /// This method is called internally and releases the native instances of the object.
        /// </summary>
        protected virtual void Dispose(bool bDeleteNative)
        {
            // Pages are released only on the explicit-dispose path. With the flag cleared this
            // method does nothing.
            if(bDeleteNative)
            {            
                ReleasePages();
            }
        }

        /// <summary>
        /// This method release the native instances of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
         #endregion IDisposable members
    }
       
    internal partial class ASModelUpdater : ASSteelControls.IModelUpdater, IDisposable
    {
        /// <summary>
        /// Pointer to the native rule proxy. This class does not free it; disposing only clears the
        /// pointer.
        /// </summary>
        unsafe MgdRuleProxy* _pRuleProxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="ASModelUpdater"/> class.
        /// </summary>
        unsafe public ASModelUpdater(MgdRuleProxy* pRuleProxy)
        {
                _pRuleProxy = pRuleProxy;
        }

        private unsafe void ReleaseRuleProxy()
        {
            _pRuleProxy = null;
        }

        private unsafe void ReleaseRuleProxyOnFinalize()
        {
            _pRuleProxy = null;
        }

        #region IDisposable members
        /// <summary>
        /// This method is called internally and releases the native instances of the object.
        /// </summary>
        protected virtual void Dispose(bool bDeleteNative)
        {
        
            // Both paths only set the pointer to null. The native object itself is left untouched.
            if(bDeleteNative)
            {
                ReleaseRuleProxy();
            }
            else
            {
                ReleaseRuleProxyOnFinalize();
            }
        }

        /// <summary>
        /// This method release the native instances of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion
    }

    internal partial class ASIUIProxy: IUI, IDisposable
    {
        #region variables
        /// <summary>
        /// Native UI object wrapped by this proxy, released through wr.
        /// </summary>
        unsafe IAstUI* _pUI;
        #endregion variables

        #region IAstUI Members

        private void ReleaseNative()
        {
            wr();
        }

        /// <summary>
        /// Clean up the state of the current object.
        /// </summary>
        protected virtual void Dispose(bool bDeleteNative)
        {            
            // Both branches end up calling wr, so the flag does not change what gets released.
            if(bDeleteNative)
                ReleaseNative();     
            else
            {
                wr();
            }
        }

        /// <summary>
        /// Clean up any resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Keeps this object alive until the native release has finished.
            GC.KeepAlive(this);
        }
        #endregion IAstUI Members
    }

    internal partial class ExtensionApp : IExtensionApplication
    {
        /// <summary>
        /// Parameterless constructor, also used by
        /// ASRulePageBuilder.DummyMethodForExportingClasses.
        /// </summary>
        public ExtensionApp()
        {
        }
        public virtual void Terminate()
        {
        }
    }
}
