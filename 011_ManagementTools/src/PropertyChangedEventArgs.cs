/*
 * Carries a changed property's name with its old and new values as event data; the values can be
 * reset only within this assembly.
 */
using System;

namespace ManagementTools
{
    public class PropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; internal set; }
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }

        public PropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
