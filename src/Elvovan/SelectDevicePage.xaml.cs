using System;
using System.Threading.Tasks;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvovan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDevicePage : ContentPage
    {
        /// <summary>
        /// BluetoothAdapter.
        /// </summary>
        private readonly IBluetoothAdapter _bluetoothAdapter;

        /// <summary>
        /// Constructor of SelectDevicePage
        /// </summary>
        public SelectDevicePage()
        {
            _bluetoothAdapter = DependencyService.Resolve<IBluetoothAdapter>();

            InitializeComponent();
        }

        /// <summary>
        /// Refresh UI according the Device Bluetooth status.
        /// </summary>
        private void RefreshUI()
        {
            if (_bluetoothAdapter.Enabled)
            {
                btnDisableBluetooth.IsEnabled = true;
                btnEnableBluetooth.IsEnabled = false;
                devicesListView.ItemsSource = _bluetoothAdapter.BondedDevices;
            }
            else
            {
                btnDisableBluetooth.IsEnabled = false;
                btnEnableBluetooth.IsEnabled = true;
                devicesListView.ItemsSource = null;
            }
        }

        /// <summary>
        /// Click handler of Enable Bluetooth button
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void BtnEnableBluetoothClicked(object sender, EventArgs e)
        {
            _bluetoothAdapter.Enable();
            // The buttons and list follow the adapter's reported state rather than assuming the
            // call worked.
            RefreshUI();
        }

        /// <summary>
        /// Click handler of Disable Bluetooth button
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">EventArgs e</param>
        private void BtnDisableBluetoothClicked(object sender, EventArgs e)
        {
            _bluetoothAdapter.Disable();
            RefreshUI();
        }

        /// <summary>
        /// On page appear action
        /// </summary>
        protected override async void OnAppearing()
        {
            // OnAppearing also runs when HeartPage is popped, so returning here re-reads the
            // adapter state and drops the previous connection.
            RefreshUI();

            // Disconnect to current Bluetooth device if necessary.
            await DisconnectIfConnectedAsync();
        }

        /// <summary>
        /// Disconnect the current bluetooth connection if it exists
        /// </summary>
        /// <returns></returns>
        private async Task DisconnectIfConnectedAsync()
        {
            // The field is not reset after Dispose; only a successful TryConnect replaces it.
            if (App.CurrentBluetoothConnection != null)
            {
                try
                {
                    App.CurrentBluetoothConnection.Dispose();
                }
                catch (Exception ex)
                {
                    // The exception is shown instead of rethrown because OnAppearing is async void
                    // and cannot pass it on.
                    await DisplayAlert("Erreur", ex.Message, "Ok");
                }
            }
        }

        /// <summary>
        /// Handler for list item selected
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">SelectedItemChangedEventArgs e</param>
        private async void DeviceItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem below raises this handler again with a null item, so the
            // device is captured first and the null check skips that second call. The reset also
            // lets the same device be tapped again.
            var selectedDevice = e.SelectedItem as BluetoothDeviceModel;

            // Ignore all null event.
            devicesListView.SelectedItem = null;

            if (selectedDevice != null)
            {
                // Navigation happens only when the connection succeeded.
                if (await TryConnect(selectedDevice))
                {
                    await Navigation.PushAsync(new HeartPage());
                }
            }
        }

        /// <summary>
        /// Try to connect a bluetooth device by address
        /// </summary>
        /// <param name="bluetoothDeviceModel">device , BluetoothDeviceModel bluetoothDeviceModel</param>
        /// <returns></returns>
        private async Task<bool> TryConnect(BluetoothDeviceModel bluetoothDeviceModel)
        {
            // Created outside the try, so exceptions from creating the connection are not caught
            // here.
            var bluetoothConnection = _bluetoothAdapter.CreateManagedConnection(bluetoothDeviceModel);

            try
            {
                // The connection is stored only after Connect succeeds, so a failed attempt never
                // replaces the current one.
                bluetoothConnection.Connect();

                // Save the current bluetooth connection
                App.CurrentBluetoothConnection = bluetoothConnection;

                return true;
            }
            catch (BluetoothConnectionException ex)
            {
                await DisplayAlert("Erreur", "Impossible de se connecter à " + bluetoothDeviceModel.Name + " (" + bluetoothDeviceModel.Address+").\nErreur: \"" + ex.Message + "\"\n", "Ok");
                return false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", ex.Message, "Ok");
                return false;
            }

        }
    }
}
