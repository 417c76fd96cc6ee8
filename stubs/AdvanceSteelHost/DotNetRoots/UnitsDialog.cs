// Stand-in for the host's units dialog (Autodesk.AdvanceSteel.DotNetRoots.Units.UnitsDialog): one row per
// unit of the UnitsSet with the unit (symbols of the unit's kind) and its number of decimals; OK writes
// the chosen keys into the set's units, Cancel leaves them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.DotNetRoots.Units
{
    public partial class UnitsDialog
    {
        readonly List<(Unit Unit, ComboBox Kind, NumericUpDown Decimals)> m_rows = new List<(Unit, ComboBox, NumericUpDown)>();

        protected override void OnLoad(EventArgs e)
        {
            var units = new (string, Unit)[]
            {
                ("Length", Units.UnitOfDistance), ("Length (m)", Units.UnitOfDistanceM), ("Weight", Units.UnitOfWeight),
                ("Weight per length", Units.UnitOfWeightPerDistance), ("Area per length", Units.UnitOfAreaPerDistance),
                ("Angle", Units.UnitOfAngle), ("Area", Units.UnitOfArea), ("Density", Units.UnitOfDensity),
            };
            int y = 12;
            foreach (var (name, unit) in units)
            {
                unit.getKeys(out int type, out int repre, out int prec);
                var kind = new ComboBox { Location = new Point(130, y), Size = new Size(90, 21), DropDownStyle = ComboBoxStyle.DropDownList };
                // The unit types of one kind share their thousands: 1-999 lengths, 1001-1999 weights, ...
                int first = type / 1000 * 1000;
                for (int key = first; key < first + 1000; key++)
                {
                    var candidate = new Unit();
                    candidate.setKeys(key, repre, prec);
                    if (candidate.Symbol.Length == 0) continue;
                    kind.Items.Add(new KeyValuePair<int, string>(key, candidate.Symbol));
                    if (key == type) kind.SelectedIndex = kind.Items.Count - 1;
                }
                kind.DisplayMember = "Value";
                var decimals = new NumericUpDown { Location = new Point(230, y), Size = new Size(50, 21), Maximum = 9, Value = prec % 10 };
                Controls.Add(new Label { Text = name, Location = new Point(12, y + 3), Size = new Size(115, 16) });
                Controls.Add(kind);
                Controls.Add(decimals);
                m_rows.Add((unit, kind, decimals));
                y += 28;
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(124, y + 8), Size = new Size(75, 23) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(205, y + 8), Size = new Size(75, 23) };
            ok.Click += (s, a) => Apply();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(292, y + 42);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            base.OnLoad(e);
        }

        void Apply()
        {
            foreach (var (unit, kind, decimals) in m_rows)
            {
                unit.getKeys(out int type, out int repre, out int prec);
                if (kind.SelectedItem is KeyValuePair<int, string> chosen) type = chosen.Key;
                unit.setKeys(type, repre, prec / 10 * 10 + (int)decimals.Value);
            }
        }
    }
}
