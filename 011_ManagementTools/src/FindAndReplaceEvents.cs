using System;

namespace ManagementTools
{
    // Events of the find and replace window (FindAndReplace), handled by the table editor.
    public delegate void FindNextEventHandler(object sender, EventArgs e);
    public delegate void ReplaceEventHandler(object sender, EventArgs e);
    public delegate void ReplaceAllEventHandler(object sender, EventArgs e);
    public delegate void GetFocusEventHandler(object sender, EventArgs e);
}
