/*
 * Returns opacity 1.0 when the bound ScanStatus equals the status named by the string parameter,
 * and 0.0 otherwise, so one element can be shown per state.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Converters
{
    public class ScanStageToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both casts are direct, so a value of another type or a parameter that is not a
            // string throws InvalidCastException.
            var scanStatus = (ScanStatus)value;
            var stage = (string)parameter;

            // The parameter names map to ScanStatusEnum members as follows: "OperationCompleted"
            // to Completed, "OperationFailed" to Failed and "OperationCanceled" to Canceled, while
            // "Offline" and "InProgress" match members of the same name. Each test builds a new
            // ScanStatus and relies on its Equals.
            if (stage == "OperationCompleted")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Completed)))
                {
                    return 1.0;
                }

                return 0.0;
            }
            if (stage == "OperationFailed")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Failed)))
                {
                    return 1.0;
                }

                return 0.0;
            }
            if (stage == "OperationCanceled")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Canceled)))
                {
                    return 1.0;
                }

                return 0.0;
            }
            if (stage == "Offline")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.Offline)))
                {
                    return 1.0;
                }

                return 0.0;
            }
            if (stage == "InProgress")
            {
                if (scanStatus.Equals(new ScanStatus(ScanStatusEnum.InProgress)))
                {
                    return 1.0;
                }

                return 0.0;
            }

            // Any other parameter gives 0.0, and no parameter matches Child.
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
