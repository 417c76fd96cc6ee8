/*
 * Wraps one report control so its role, text and data field can be edited and then written back.
 * The constructor copies the control's data field and text and infers a role from the control type
 * and summary settings. Edits stay in the wrapper's fields until UpdateControl copies them onto
 * the control. InitialRole keeps the role first inferred, so callers can see what changed.
 */
using System;
using System.Collections.Generic;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;

namespace Autodesk.AdvanceSteel.AstBomReport
{
  public class ARControlWrapper
  {
    /// <summary>
    /// The constructor reads this control at once, so it must not be null.
    /// </summary>
    private ARControl _ctrl;
    string text = string.Empty;
    string dataField = string.Empty;

    public ARControlWrapper(ARControl ctrl) 
    { 
      _ctrl = ctrl;
      if (!string.IsNullOrEmpty(_ctrl.DataField))
        dataField = _ctrl.DataField;

      Role = eARControlRole.kUnknown;
      if (IsTextBoxControl)
      {
        TextBox txt = _ctrl as TextBox;
        if (!string.IsNullOrEmpty(txt.Text))
          text = txt.Text;

        Role = eARControlRole.kUserText;
        // Example: a TextBox with SummaryType PageCount and SummaryRunning All becomes
        // kCurrentPageNumber; PageCount with any other running mode becomes kNumberOfPages.
        // Controls that are neither TextBox nor Picture stay kUnknown.
        if (txt.SummaryType == SummaryType.PageCount)
        {
          if (txt.SummaryRunning == SummaryRunning.All)
            Role = eARControlRole.kCurrentPageNumber;
          else
            Role = eARControlRole.kNumberOfPages;
        }
        else if (txt.SummaryType == SummaryType.GrandTotal || txt.SummaryType == SummaryType.PageTotal)
          Role = eARControlRole.kSummary;
        else if (dataField.StartsWith("IFormula"))
          Role = eARControlRole.kFormula;
      }
      else if (IsBitmapControl)
      {
        Role = eARControlRole.kPicture;
      }
      InitialRole = Role;
    }

    public eARControlRole Role { get; set; }
    public eARControlRole InitialRole { get; set; }

    public string Text
    {
      get
      {
        return text;
      }
      set
      {
        text = value;
      }
    }

    /// <summary>
    /// Reads the control, not the cached text, so it shows the starting text only until setText or
    /// UpdateControl writes to it.
    /// </summary>
    public string InitialText
    {
      get
      {
        if (IsTextBoxControl && !string.IsNullOrWhiteSpace((_ctrl as TextBox).Text))
          return (_ctrl as TextBox).Text;
        else
          return string.Empty;
      }
    }

    /// <summary>
    /// The "as string" cast gives null when the control's value is not a string, so callers can get
    /// null as well as an empty string.
    /// </summary>
    public string Value
    {
      get
      {
        if (IsTextBoxControl)
          return (_ctrl as TextBox).Value as string;
        return string.Empty;
      }
    }

    public string DataField { get => dataField; set => dataField = value; }

    public bool IsTextBoxControl
    {
      get
      {
        return (_ctrl is DataDynamics.ActiveReports.TextBox);
      }
    }

    public bool IsBitmapControl
    {
      get
      {
        return (_ctrl is DataDynamics.ActiveReports.Picture);
      }
    }

    public bool IsFromHeader
    {
      get
      {
        // The control's parent must be a Section, or this throws. The report and page sections
        // take header tokens (page numbers among them); group sections and the detail, bound to
        // records, return false.
        switch ((_ctrl.Parent as Section).Type)
        {
          case SectionType.ReportHeader:
          case SectionType.ReportFooter:
          case SectionType.PageHeader:
          case SectionType.PageFooter:
            return true;
        }
        return false;
      }
    }

    public List<string> getUnsedTokensInCurrentSection()
    {
      return BomTemplate.getTokensFromSection(_ctrl.Parent as Section);
    }

    public void setText(string newText)
    {
      if (IsTextBoxControl)
        (_ctrl as TextBox).Text = newText;
    }

    public void UpdateControl()
    {
      // Mapping controls in a page or group header get "../" before their field. The prefix goes
      // into the cached dataField too, not only into the control.
      if (Role == eARControlRole.kMapping)
      {
        Section section = _ctrl.Parent as Section;
        switch (section.Type)
        {
          case SectionType.PageHeader:
          case SectionType.GroupHeader:
            dataField = "../" + dataField;
            break;
        }
      }

      _ctrl.DataField = dataField;
      if (IsTextBoxControl)
      {
        TextBox txt = _ctrl as TextBox;
        txt.Text = text;
        // Resetting this first means only kCurrentPageNumber ends with a running count; kSummary
        // keeps its SummaryType but loses any running mode.
        txt.SummaryRunning = SummaryRunning.None;
        switch (Role)
        {
          case eARControlRole.kUserText:
          case eARControlRole.kFormula:
          case eARControlRole.kMapping:
            txt.SummaryType = SummaryType.None;
            break;
          case eARControlRole.kCurrentPageNumber:
            txt.SummaryType = SummaryType.PageCount;
            txt.SummaryRunning = SummaryRunning.All;
            break;
          case eARControlRole.kNumberOfPages:
            txt.SummaryType = SummaryType.PageCount;
            break;
          case eARControlRole.kSummary:
            break;
          default:
            txt.SummaryType = SummaryType.None;
            break;
        }
      }
    }
  }//Class
}//Namespace
