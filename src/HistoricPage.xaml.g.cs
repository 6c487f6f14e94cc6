using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvovan
{
    public partial class HistoricPage
    {
        private ChartView chartViewFlowLeft;
        private ChartView chartViewFlowRight;
        private ChartView chartViewFrequence;

        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(HistoricPage));
            chartViewFlowLeft = this.FindByName<ChartView>("chartViewFlowLeft");
            chartViewFlowRight = this.FindByName<ChartView>("chartViewFlowRight");
            chartViewFrequence = this.FindByName<ChartView>("chartViewFrequence");
        }
    }
}
