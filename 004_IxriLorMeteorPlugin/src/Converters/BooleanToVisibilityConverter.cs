/*
 * Maps a boolean to a WPF Visibility for bindings: true gives Visible, and false gives Collapsed
 * or Hidden depending on the Collapse flag. Converting back yields true only for Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxriLor.MeteorPlugin.Converters
{
    internal class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// When false, which is the default, a false input returns Hidden, so the element keeps its
        /// layout space.
        /// </summary>
        public bool Collapse { get; set; }

        public BooleanToVisibilityConverter()
        {
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly, so a null or non-bool binding value throws here.
            if ((bool)value)
                return Visibility.Visible;
            else
            {
                if (Collapse)
                    return Visibility.Collapsed;
                else
                    return Visibility.Hidden;
            }            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false, so the Collapse choice is lost on the
            // round trip.
            if ((Visibility)value == Visibility.Visible)
                return true;
            else
                return false;
        }

        #endregion
    }
}
