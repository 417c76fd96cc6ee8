/*
 * Drawing-detail items in the bill of materials and their XML output. Each detail starts with its
 * parent drawing name in a list, and cumulate merges other details' drawing names into that list
 * without duplicates. Once cumulate has run, writeXml treats the item as a details list and omits
 * the per-detail title, scale, status and similar fields. The drawing names are then written as
 * one comma-separated element. A separate class writes only the id and UpdReqUsedIds for detail
 * drawings.
 */
using System;
using System.IO.Ports;
using Autodesk.AdvanceSteel;
using Autodesk.AdvanceSteel.ASControls;
using System.Collections;
using DSCROOTSCOMLib;

using System.Xml;
using System.Windows.Controls;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.AstBomReport
{
    public class BomLogicItemDetail : BomLogicItem
    {
        /// <summary>
        /// Starts false and is set true by cumulate; when true, writeXml skips the per-detail
        /// fields.
        /// </summary>
        private bool m_isDetailsList;

        //Object on which the Detail acts
        public string m_detailedObject;
        public string m_detailedObjectType;

        protected ArrayList m_dwgList;

        //===========================================================
        public BomLogicItemDetail(LogicItemType nType, BomItem bomItem) : base(nType, bomItem)
        {
            BomDetailObject myItem = (BomDetailObject)m_myItem;
            // Uses the single-part number when it is non-null, and otherwise falls back to the
            // main-part number.
            m_detailedObject = (myItem.ObjectSPNum != null) ? myItem.ObjectSPNum : myItem.ObjectMPNum;
            m_detailedObjectType = myItem.DrawingTypeName;

            // The list always holds at least the parent drawing name, so writeXml can read index 0
            // without a check.
            m_dwgList = new ArrayList(1);
            m_dwgList.Add(myItem.ParentDrawingName);
        }

        public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            BomDetailObject myItem = (BomDetailObject)m_myItem;

            // Only an item that was never cumulated writes its own title, scale, status, type,
            // style, process and part numbers.
            if (!m_isDetailsList)
            {
                writer.WriteElementString("DDetailTitle", myItem.Title);
                writer.WriteElementString("DDetailScale", myItem.DetailScale);
                writer.WriteElementString("DDetailStatus", myItem.Status);
                writer.WriteElementString("DDetailChangedOn", myItem.ChangedOn);
                writer.WriteElementString("DDetailType", myItem.DrawingTypeName);
                writer.WriteElementString("DDetailStyle", myItem.DrawingStyle);
                writer.WriteElementString("DProcessName", myItem.ProcessName);

                writer.WriteElementString("DDetailMP", myItem.ObjectMPNum);
                writer.WriteElementString("DDetailSP", myItem.ObjectSPNum);
            }
            writer.WriteElementString("DDetailedObject", m_detailedObject);

            // Names are joined with ", " in list order. For example, ["D1", "D2", "D3"] becomes
            // "D1, D2, D3".
            string strDrawingList = (string)m_dwgList[0];
            for (int i = 1; i < m_dwgList.Count; i++)
            {
                strDrawingList += ", ";
                strDrawingList += (string)m_dwgList[i];
            }
            writer.WriteElementString("DDwgList", strDrawingList);
            writer.WriteElementString("DDetailedObjectType", m_detailedObjectType);
            writer.WriteElementString("DDrawingNumber", myItem.ParentDrawingNumber);
            writer.WriteElementString("UpdReqUsedIds", myItem.UpdReqUsedIds);
        }

        /// <summary>
        /// Appends each drawing name from the other item that is not already present, keeping
        /// existing order and then the other item's order. For example, [A, B] merged with [B, C]
        /// gives [A, B, C]. The cast throws if the other item is not a BomLogicItemDetail.
        /// </summary>
        public override void cumulate(BomLogicItem other)
        {
            m_isDetailsList = true;

            BomLogicItemDetail myOtherItem = (BomLogicItemDetail)other;
            for (int i = 0; i < myOtherItem.m_dwgList.Count; i++)
            {
                bool bFound = false;
                for (int j = 0; j < m_dwgList.Count; j++)
                {
                    // The static object.Equals call compares strings by value, so equal names
                    // found in separate instances count as duplicates.
                    if (Equals(myOtherItem.m_dwgList[i], m_dwgList[j]))
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                    m_dwgList.Add(myOtherItem.m_dwgList[i]);
            }
        }
    }

    /// <summary>
    /// A logic item for detail drawings whose XML output is only the item id and its UpdReqUsedIds.
    /// </summary>
    public class BomLogicItemDetailDrawing : BomLogicItem
    {
        //===========================================================
        public BomLogicItemDetailDrawing(LogicItemType nType, BomItem bomItem)
          : base(nType, bomItem)
        {
        }

        public override void writeXml(ref XmlTextWriter writer, ref LogicSummaryInfo ParentInfo)
        {
            writer.WriteElementString("id", m_myItem.Id);
            writer.WriteElementString("UpdReqUsedIds", m_myItem.UpdReqUsedIds);
        }
    }
}
