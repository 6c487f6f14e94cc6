using System.Linq;

namespace Elvovan {
    
    public partial class HistoricPage : global::Xamarin.Forms.ContentPage {
        
        public HistoricPage() {
            this.InitializeComponent();
            var chartEntriesLeftFlow = new global::Microcharts.ChartEntry[HeartPage.FlowsLeft.Count];
			var countLeftFlow = 0f;
			for (var i = 0; i < HeartPage.FlowsLeft.Count; i++)
            {
                string countLeftFlowStr;
                if (countLeftFlow == 0 || countLeftFlow != HeartPage.FlowsLeft.ElementAt(i))
                {
                    countLeftFlow = HeartPage.FlowsLeft.ElementAt(i);
                    countLeftFlowStr = countLeftFlow.ToString();
                }
                else
                {
                    countLeftFlowStr = string.Empty;
                }
				chartEntriesLeftFlow[i] = new global::Microcharts.ChartEntry(HeartPage.FlowsLeft.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countLeftFlowStr,
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			chartViewFlowLeft.Chart = new global::Microcharts.LineChart { Entries = chartEntriesLeftFlow };

			var chartEntriesRightFlow = new global::Microcharts.ChartEntry[HeartPage.FlowsRight.Count];
			var countRightFlow = 0f;
			for (var i = 0; i < HeartPage.FlowsRight.Count; i++)
			{
                string countRightFlowStr;
				if (countRightFlow == 0 || countRightFlow != HeartPage.FlowsRight.ElementAt(i))
				{
					countRightFlow = HeartPage.FlowsRight.ElementAt(i);
					countRightFlowStr = countRightFlow.ToString();
				}
				else
				{
					countRightFlowStr = string.Empty;
				}
				chartEntriesRightFlow[i] = new global::Microcharts.ChartEntry(HeartPage.FlowsRight.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countRightFlowStr,
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			chartViewFlowRight.Chart = new global::Microcharts.LineChart { Entries = chartEntriesRightFlow };

			var chartEntriesFrequences = new global::Microcharts.ChartEntry[HeartPage.Frequences.Count];
			var countFrequences = 0;
			for (var i = 0; i < HeartPage.Frequences.Count; i++)
			{
                string countDeviceFlowStr;
				if (countFrequences == 0 || countFrequences != HeartPage.Frequences.ElementAt(i))
				{
					countFrequences = HeartPage.Frequences.ElementAt(i);
					countDeviceFlowStr = countFrequences.ToString();
				}
				else
				{
					countDeviceFlowStr = string.Empty;
				}
				chartEntriesFrequences[i] = new global::Microcharts.ChartEntry(HeartPage.Frequences.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countDeviceFlowStr,
					ValueLabelColor = SkiaSharp.SKColor.Parse("#000000"),
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			chartViewFrequence.Chart = new global::Microcharts.LineChart { Entries = chartEntriesFrequences };
        }
    }
}
