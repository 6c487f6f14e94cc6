using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvovan
{
    public partial class HeartPage : ContentPage
    {
        private Label connectionStatusLabel;

        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(HeartPage));
            connectionStatusLabel = this.FindByName<Label>("connectionStatusLabel");
        }
    }
}
