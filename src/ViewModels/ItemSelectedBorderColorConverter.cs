/*
 * Maps a nullable bool binding value to a border colour: Brown when true, WhiteSmoke when false or
 * null; ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Newtonsoft.Json.Linq;

namespace Belbeza.ViewModels
{
    public class ItemSelectedBorderColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool?)value ?? false) ? Colors.Brown : Colors.WhiteSmoke;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
