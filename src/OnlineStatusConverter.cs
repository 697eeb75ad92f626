/*
 * Binding converter that turns a status value into an image loaded from /Images/<value>.png.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace IXSALIA {
    public class OnlineStatusConverter: IValueConverter {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value is formatted into the path, so a status of online loads /Images/online.png
            // as a relative URI.
            return new BitmapImage(new Uri(string.Format("/Images/{0}.png", value), UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return new NotImplementedException();
        }

        #endregion
    }
}
