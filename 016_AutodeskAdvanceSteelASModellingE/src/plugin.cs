/*
 * Registers the assembly as an Advance Steel extension; Initialize and Terminate do nothing.
 */
using Autodesk.AdvanceSteel.Runtime;

namespace Autodesk.AdvanceSteel.ASModellingExtensions
{
    public sealed class Plugin : IExtensionApplication
    {
        #region IExtensionApplication Members

        void IExtensionApplication.Initialize()
        {
        }

        void IExtensionApplication.Terminate()
        {
        }
        #endregion
    }
}
