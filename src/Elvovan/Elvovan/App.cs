using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;

namespace Elvovan
{
    public class App : Application
    {
        /// <summary>
        /// The connection to the chosen device, saved by SelectDevicePage and read by HeartPage.
        /// </summary>
        public static IBluetoothManagedConnection CurrentBluetoothConnection { get; set; }

        public App()
        {
            // The device list is the root page, so popping HeartPage always returns to it.
            MainPage = new NavigationPage(new SelectDevicePage());
        }
    }
}
