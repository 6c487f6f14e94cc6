/*
 * Fills the page's three line charts with the left-flow, right-flow and frequency readings from
 * HeartPage, one chart entry per reading in collection order. The same loop builds each chart, and
 * it prints a value label only where the reading changes.
 */
using System.Linq;
using Microcharts;
using Xamarin.Forms;

namespace Elvovan {
    
    public partial class HistoricPage : ContentPage {
        
        public HistoricPage() {
            // InitializeComponent must run first so that chartViewFlowLeft and the other chart
            // views exist before their Chart is set.
            InitializeComponent();
            var chartEntriesLeftFlow = new ChartEntry[HeartPage.FlowsLeft.Count];
			// Holds the last labelled reading, and starting at 0 labels the first entry. For
			// example, readings 5, 5, 7, 7, 5 get labels "5", "", "7", "", "5".
			var countLeftFlow = 0f;
			for (var i = 0; i < HeartPage.FlowsLeft.Count; i++)
            {
                string countLeftFlowStr;
                // A tracker of 0 always forces a label, so consecutive zero readings are each
                // labelled.
                if (countLeftFlow == 0 || countLeftFlow != HeartPage.FlowsLeft.ElementAt(i))
                {
                    countLeftFlow = HeartPage.FlowsLeft.ElementAt(i);
                    countLeftFlowStr = countLeftFlow.ToString();
                }
                else
                {
                    countLeftFlowStr = string.Empty;
                }
				chartEntriesLeftFlow[i] = new ChartEntry(HeartPage.FlowsLeft.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countLeftFlowStr,
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			// The entries are copied into an array here, once, so readings added to HeartPage
			// later appear only on a newly created page.
			chartViewFlowLeft.Chart = new LineChart { Entries = chartEntriesLeftFlow };

			var chartEntriesRightFlow = new ChartEntry[HeartPage.FlowsRight.Count];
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
				chartEntriesRightFlow[i] = new ChartEntry(HeartPage.FlowsRight.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countRightFlowStr,
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			chartViewFlowRight.Chart = new LineChart { Entries = chartEntriesRightFlow };

			var chartEntriesFrequences = new ChartEntry[HeartPage.Frequences.Count];
			// This tracker is an int, so frequency labels print as whole numbers.
			var countFrequences = 0;
			for (var i = 0; i < HeartPage.Frequences.Count; i++)
			{
                string countFrequencesStr;
				if (countFrequences == 0 || countFrequences != HeartPage.Frequences.ElementAt(i))
				{
					countFrequences = HeartPage.Frequences.ElementAt(i);
					countFrequencesStr = countFrequences.ToString();
				}
				else
				{
					countFrequencesStr = string.Empty;
				}
				chartEntriesFrequences[i] = new ChartEntry(HeartPage.Frequences.ElementAt(i))
				{
					Label = " ",
					ValueLabel = countFrequencesStr,
					ValueLabelColor = SkiaSharp.SKColor.Parse("#000000"),
					Color = SkiaSharp.SKColor.Parse("#1A2C80")
				};
			}
			chartViewFrequence.Chart = new LineChart { Entries = chartEntriesFrequences };
        }
    }
}
