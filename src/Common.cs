/*
 * Sets the shared IsChinese flag from the registry's DefaultLCID value: false only when it equals
 * 1033, otherwise true.
 */
namespace BluetoothManager
{
    public class Common
    {
        public static bool IsChinese=true;


        public static void GetLanguageType()
        {
            int lcid = (int)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\nls", "DefaultLCID", 0);
            if (lcid == 1033)
                IsChinese = false;
            else
                IsChinese = true;
        }
    }
}
