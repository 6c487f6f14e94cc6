using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvovan
{
    public partial class SelectDevicePage
    {
        private ListView devicesListView;
        private Button btnEnableBluetooth;
        private Button btnDisableBluetooth;

        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(SelectDevicePage));
            devicesListView = this.FindByName<ListView>("devicesListView");
            btnEnableBluetooth = this.FindByName<Button>("btnEnableBluetooth");
            btnDisableBluetooth = this.FindByName<Button>("btnDisableBluetooth");
        }
    }
}
