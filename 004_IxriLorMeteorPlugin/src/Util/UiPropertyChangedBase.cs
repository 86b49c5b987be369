/*
 * Sends the base class's property-change notifications through the WPF dispatcher, so bound
 * controls learn of changes on the UI thread even when a property is set elsewhere.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace IxriLor.MeteorPlugin.Util
{
    public class UiPropertyChangedBase : PropertyChangedBase
    {
        protected override void OnPropertyChanged(string propertyName)
        {
            // The notification is queued, so listeners see it later, and not at all when there is
            // no application.
            UiUtil.OnUi(() => base.OnPropertyChanged(propertyName));
        }

        protected override bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            return base.SetField(ref field, value, selectorExpression);
        }
    }
}
