using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace IxriLor.MeteorPlugin.Util
{
    /// <summary>
    /// INotifyPropertyChanged with the property named by an expression, so a rename keeps the
    /// notices in step. Every notice goes through the virtual OnPropertyChanged(string).
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
        {
            OnPropertyChanged(ExpressionsUtil.GetPropertyName(selectorExpression));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs; returns whether it did.
        /// </summary>
        protected virtual bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(selectorExpression);
            return true;
        }
    }
}
