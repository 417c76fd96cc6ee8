// Stand-in for the host's WinForms control Autodesk.AdvanceSteel.ASControls.ASStringEdit: a text box
// that offers a list of tokens (kernel name, run name, category) to insert into the text.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.ASControls
{
    public partial class ASStringEdit : UserControl
    {
        readonly TextBox m_text = new TextBox { Dock = DockStyle.Fill };
        readonly List<(string Kernel, string RunName, string Category)> m_tokens = new List<(string, string, string)>();

        public ASStringEdit() { Controls.Add(m_text); }

        public override string Text { get => m_text.Text; set => m_text.Text = value; }
        public IReadOnlyList<(string Kernel, string RunName, string Category)> Tokens => m_tokens;

        public void EnableControl(bool enable) { m_text.Enabled = enable; Enabled = enable; }
        public void ResetTokenList() => m_tokens.Clear();
        public void AddToken(string kernelName, string runName, string category) => m_tokens.Add((kernelName, runName, category));
    }
}
