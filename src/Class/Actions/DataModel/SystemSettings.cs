/*
 * Reports whether the current UI culture reads right to left.
 */
using System.Globalization;

namespace BluetoothManager.Class.Actions.DataModel;

public static class SystemSettings
{
    public static bool IsRTL => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
}
