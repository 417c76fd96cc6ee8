/*
 * Groups the three WPF parts of one data panel: the CategoryCtrl tile that selects it, the
 * ResultsCtrl that shows its data, and a horizontal row of command buttons. Data comes in either
 * as single id/data pairs appended to an internal list or as an XML file read by the results
 * control. AddCommand hands out command ids and adds a button only for commands that need one.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Interop;

namespace Advance.AdvDataPanel
{
    public class Category : IDisposable
    {
        private CategoryCtrl                m_CategoryCtrl;
        private ResultsCtrl                 m_ResultsCtrl;
        private StackPanel                  m_CommandButtons;

        /// <summary>
        /// Every pair added through AddData(id, data); after each append, the whole list is
        /// assigned to ResultsCtrl.Results again.
        /// </summary>
        private List<ResultItem>            m_Items = new List<ResultItem>();
        public Category(
                            int nPanelId, string strName, 
                            string strActiveImageId, string strInactiveImageId, 
                            DataPanelWindow dpw
                       )
        {
            m_CategoryCtrl                              = new CategoryCtrl(nPanelId, strName, strActiveImageId, strInactiveImageId, dpw);            
            m_ResultsCtrl                               = new ResultsCtrl(dpw);
            m_CommandButtons                            = new StackPanel();
            m_CommandButtons.Orientation                = Orientation.Horizontal;
        }

        #region IDisposable Members

        /// <summary>
        /// Only the category control is disposed; the results control and the buttons are left as
        /// they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_CategoryCtrl != null)
                {
                    m_CategoryCtrl.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public CategoryCtrl CategoryCtrl
        {
            get { return m_CategoryCtrl; }
            set { m_CategoryCtrl = value; }
        }

        public ResultsCtrl ResultsCtrl
        {
            get { return m_ResultsCtrl; }
            set { m_ResultsCtrl = value; }
        }
        public StackPanel CommandButtons
        {
            get { return m_CommandButtons; }
            set { m_CommandButtons = value; }
        }

        #region Internal methods

        /// <summary>
        /// The results control is handed the list again after each append, so after two calls it
        /// receives both items.
        /// </summary>
        internal void AddData(string strId, string strData)
        {
            try
            {
                var resultItem = new ResultItem();
                resultItem.Id               = strId;
                resultItem.Data             = strData;
                m_Items.Add(resultItem);
                m_ResultsCtrl.Results       = m_Items;
            }
            catch (Exception oEx)
            { }
        }

        internal void AddData(string strDataFullFileName)
        {
            try
            {
                m_ResultsCtrl.ReadXML(strDataFullFileName);  
            }
            catch (Exception oEx)
            { }
        }

        /// <summary>
        /// A button command's id is its position in the row: with two buttons already present, the
        /// new one gets 2. If creating the button throws, that id is still returned but no button
        /// is added.
        /// </summary>
        internal void AddCommand(string strName, string strImageId, eCommandsTriggerType nCommandTriggerType, DataPanelWindow dpw, out int nCommandId)
        {
            nCommandId                                      = m_CommandButtons.Children.Count;
            try
            {
                // The two non-button trigger types get the fixed ids 100 and 101 and add no
                // button.
                if (nCommandTriggerType == eCommandsTriggerType.kUserCommand)
                {
                    nCommandId = 100;
                }
                else if (nCommandTriggerType == eCommandsTriggerType.kGridDoubleClick)
                {
                    nCommandId = 101;
                }
                else
                {
                    m_CommandButtons.Children.Add(new CommandsCtrl(nCommandId, strName, strImageId, dpw));
                }
            }
            catch (Exception oEx)
            { }
        }
        #endregion
    }
}
