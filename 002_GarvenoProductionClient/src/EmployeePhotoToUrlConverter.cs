/*
 * Builds an image Uri for an Employee's photo from the server base URL, taking the Employee from
 * the bound value or else from the converter parameter, and returns null when neither is an
 * Employee. The Photo value goes into a timestamp query, so a changed Photo yields a different
 * Uri.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient
{
    [ValueConversion(typeof(Employee), typeof(Uri))]
    public class EmployeePhotoToUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Employee employee = value as Employee;
            if (employee != null)
            {
                // For Id 7 and Photo 123 this gives ServerUrl +
                // "Employees/Photos/7?timestamp=123"; ServerUrl is concatenated as is, so it must
                // end with a slash.
                return new Uri(AppStatus.Default.ServerUrl + $"Employees/Photos/{employee.Id}?timestamp={employee.Photo}");
            }

            employee = parameter as Employee;
            if (employee != null)
            {
                return new Uri(AppStatus.Default.ServerUrl + $"Employees/Photos/{employee.Id}?timestamp={employee.Photo}");
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding that writes back throws.
            throw new NotImplementedException();
        }
    }
}
