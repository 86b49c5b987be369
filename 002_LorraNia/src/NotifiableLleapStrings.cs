/*
 * Extends LleapStrings with change notification, so a caller can raise PropertyChanged once for
 * each name it passes in.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LorraNia
{
    public class NotifiableLleapStrings : LleapStrings, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void BroadcastPropertiesChanged(IEnumerable<string> propertyNames) {
            // The local copy keeps a handler removed after the null check from causing a null
            // invocation.
            var handlers = this.PropertyChanged;
            // With no subscribers, propertyNames is never enumerated.
            if (handlers == null) return;
            foreach (var p in propertyNames) {
                handlers(this, new PropertyChangedEventArgs(p));
            }
        }
    }
}
