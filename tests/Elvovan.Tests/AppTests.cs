using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Elvovan;
using Elvovan.ViewModel;
using Microcharts.Forms;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvovan.Tests
{
    public class AppTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter _output = new StringWriter();
        private readonly NavigationPage _navigationPage;

        public AppTests()
        {
            // Only the first device gets a stream file, so a connection to the second fails its
            // existence check while the first can connect.
            File.WriteAllText(Path.Combine(_folder, "devices.txt"),
                "Elvovan 1;00:11:22:33:44:55;heart1.bin\nElvovan 2;66:77:88:99:AA:BB;heart2.bin\n");
            File.WriteAllBytes(Path.Combine(_folder, "heart1.bin"), []);
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", Path.Combine(_folder, "devices.txt"));
            Console.SetOut(_output);
            // The sample queues are static and outlive each page, so without clearing them samples
            // from an earlier test would leak in.
            HeartPage.FlowsLeft.Clear();
            HeartPage.FlowsRight.Clear();
            HeartPage.Frequences.Clear();
            App.CurrentBluetoothConnection = null;
            // A new adapter for each test, so Bluetooth starts disabled whatever an earlier test
            // switched on.
            DependencyService.RegisterSingleton<IBluetoothAdapter>(new BluetoothAdapter());
            _navigationPage = (NavigationPage) new App().MainPage;
            _navigationPage.CurrentPage.SendAppearing();
        }

        public void Dispose()
        {
            // Disposing cancels the stub connection's read loop, so it stops polling the stream
            // file before the folder is deleted.
            App.CurrentBluetoothConnection?.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartsOnTheDeviceList()
        {
            Assert.IsType<SelectDevicePage>(_navigationPage.CurrentPage);
        }

        [Fact]
        public void BluetoothOnListsThePairedDevicesAndOffEmptiesTheList()
        {
            var page = _navigationPage.CurrentPage;
            var list = page.FindByName<ListView>("devicesListView");
            var enable = page.FindByName<Button>("btnEnableBluetooth");
            var disable = page.FindByName<Button>("btnDisableBluetooth");
            // Before Bluetooth is turned on, the list is empty and only the enable button can be
            // pressed.
            Assert.Null(list.ItemsSource);
            Assert.True(enable.IsEnabled && !disable.IsEnabled);

            enable.SendClicked();
            // Each row is rendered the way the Host does it: a fresh TextCell from the
            // ItemTemplate, bound to the item.
            var rows = list.ItemsSource.Cast<object>().Select(item =>
            {
                var cell = (TextCell) list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                return cell.Text + " - " + cell.Detail;
            });
            // The rows follow the order of the lines in devices.txt.
            Assert.Equal(["Elvovan 1 - 00:11:22:33:44:55", "Elvovan 2 - 66:77:88:99:AA:BB"], rows);
            Assert.True(!enable.IsEnabled && disable.IsEnabled);

            disable.SendClicked();
            Assert.Null(list.ItemsSource);
            Assert.True(enable.IsEnabled && !disable.IsEnabled);
        }

        [Fact]
        public void ConnectsToAReachableDeviceAndAlertsForAnUnreachableOne()
        {
            var page = _navigationPage.CurrentPage;
            page.FindByName<Button>("btnEnableBluetooth").SendClicked();
            var list = page.FindByName<ListView>("devicesListView");
            var devices = list.ItemsSource.Cast<BluetoothDeviceModel>().ToList();

            // devices[1] has no heart2.bin, so the attempt must end in the French alert, with the
            // list page still shown and no connection kept.
            list.SelectedItem = devices[1];
            Assert.Contains("[Erreur] Impossible de se connecter à Elvovan 2 (66:77:88:99:AA:BB).", _output.ToString());
            Assert.Same(page, _navigationPage.CurrentPage);
            Assert.Null(App.CurrentBluetoothConnection);

            // SelectedItem raises ItemSelected only when the value changes, so switching to
            // devices[0] triggers a second attempt.
            list.SelectedItem = devices[0];
            Assert.IsType<HeartPage>(_navigationPage.CurrentPage);
            Assert.NotNull(App.CurrentBluetoothConnection);
        }

        [Fact]
        public void ShowsTheValuesOfEachFrameAndAlertsWhenTheConnectionIsLost()
        {
            var page = Connect();
            // Raw flows are thousandths: 1234 must show as 1.234 L/min. string.Format uses the
            // current culture, so the decimal separator matches the page's.
            Send(Frame(1234, 567, 72));
            WaitUntil(() => Labels(page).Contains(string.Format("{0:F3} L/min", 1.234f)));
            Assert.Contains(string.Format("{0:F3} L/min", 0.567f), Labels(page));
            Assert.Contains("72 bpm", Labels(page));
            Assert.Equal("Connected", Status(page));

            // With the file gone, the stub's read finds no bytes and no file, so it raises OnError
            // with that message and then Disconnected.
            File.Delete(Path.Combine(_folder, "heart1.bin"));
            WaitUntil(() => Status(page) == "Disconnected");
            Assert.Contains("[Erreur] The connection to the device is lost.", _output.ToString());
        }

        [Fact]
        public void KeepsASampleEveryTwoSecondsAndShowsThemInTheHistory()
        {
            var page = Connect();
            Send(Frame(1234, 567, 72));
            WaitUntil(() => Labels(page).Contains("72 bpm"));
            Assert.Empty(HeartPage.FlowsLeft);

            // The first frame came before two seconds had passed and was not kept; after waiting,
            // exactly one of the next two frames becomes a sample.
            Thread.Sleep(2100);
            Send(Frame(1500, 600, 80));
            WaitUntil(() => HeartPage.Frequences.Count == 1);
            Send(Frame(1600, 700, 90));
            WaitUntil(() => Labels(page).Contains("90 bpm"));
            Assert.Single(HeartPage.Frequences);
            All(page).OfType<Button>().Single(b => b.Text == "Voir l'historique").SendClicked();

            // The kept frame was (1500, 600, 80), so the history charts hold 1.5, 0.6 and 80.
            Assert.Equal([1.5f, 0.6f, 80], Charts(_navigationPage.CurrentPage).Select(c => c.Chart.Entries.Single().Value));
        }

        [Fact]
        public void GoingBackToTheListClosesTheConnection()
        {
            var page = Connect();
            WaitUntil(() => Status(page) == "Connected");

            _navigationPage.PopAsync();

            Assert.IsType<SelectDevicePage>(_navigationPage.CurrentPage);
            Assert.Equal("Disconnected", Status(page));
        }

        [Fact]
        public void ParsesTheMessage57OfWholeFramesOnly()
        {
            // Built directly, off the navigation stack, so bytes can be fed straight into its
            // receive handler.
            var page = new HeartPage();
            var viewModel = (HeartViewModel) page.BindingContext;

            // A captured frame must yield the listed values. The steps after it check split frames
            // and frames that must be ignored.
            Receive(page, Convert.FromHexString("aa5527000000000012000900090009000939000900050006000712000900080008000800000000"));
            Assert.Equal((0.005f, 0.006f, 7), (viewModel.FlowLeft, viewModel.FlowRight, viewModel.Frequence));

            var frame = Frame(2000, 100, 60);
            // The first ten bytes alone change nothing; FlowLeft keeps 0.005 until the rest of the
            // frame arrives.
            Receive(page, frame[..10]);
            Assert.Equal(0.005f, viewModel.FlowLeft);
            Receive(page, frame[10..]);
            Assert.Equal((2f, 0.1f, 60), (viewModel.FlowLeft, viewModel.FlowRight, viewModel.Frequence));

            // This frame must leave FlowLeft at 2, and the well-formed frame after it must still
            // parse, so the parser carries on past it.
            Receive(page, Convert.FromHexString("aa551900000000001200000039000900b80b01000100000000"));
            Assert.Equal(2f, viewModel.FlowLeft);
            Receive(page, Frame(3000, 100, 60));
            Assert.Equal(3f, viewModel.FlowLeft);
        }

        [Fact]
        public void KeepsTheLast150Samples()
        {
            var page = new HeartPage();
            // Setting _timeExpired by reflection before each frame makes every frame count as a
            // sample without waiting two seconds.
            var timeExpired = typeof(HeartPage).GetField("_timeExpired", BindingFlags.NonPublic | BindingFlags.Instance);
            for (var i = 1; i <= 151; i++)
            {
                timeExpired.SetValue(page, true);
                Receive(page, Frame(i, i, (byte) i));
            }

            // Out of 151 samples, 150 are kept and the oldest (i = 1) is dropped. The head is i =
            // 2, which gives 2/1000 = 0.002 for the flows.
            Assert.Equal((150, 150, 150), (HeartPage.FlowsLeft.Count, HeartPage.FlowsRight.Count, HeartPage.Frequences.Count));
            Assert.Equal((0.002f, 0.002f, 2), (HeartPage.FlowsLeft.Peek(), HeartPage.FlowsRight.Peek(), HeartPage.Frequences.Peek()));
        }

        [Fact]
        public void LabelsTheHistoryOnlyWhereTheValueChanges()
        {
            // The values 1, 1 and 2 must give the labels "1", "" and "2": a value that repeats the
            // previous one gets an empty label.
            foreach (var value in new[] {1, 1, 2})
            {
                HeartPage.FlowsLeft.Enqueue(value);
                HeartPage.FlowsRight.Enqueue(value);
                HeartPage.Frequences.Enqueue(value);
            }

            // HistoricPage is created directly and reads the static queues filled above.
            foreach (var chartView in Charts(new HistoricPage()))
                Assert.Equal(["1", "", "2"], chartView.Chart.Entries.Select(e => e.ValueLabel));
        }

        [Fact]
        public void ColoursTheBannerByConnectionStateAndWhileReceiving()
        {
            var viewModel = new HeartViewModel();
            var colours = new List<Color> {viewModel.ConnectionStateBackgroundColor};
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(viewModel.ConnectionStateBackgroundColor)) colours.Add(viewModel.ConnectionStateBackgroundColor);
            };

            viewModel.ConnectionState = ConnectionState.Connected;
            viewModel.SetReciving();
            viewModel.SetRecived();

            // Four colours are expected: red at first (Disconnected is the default), green on
            // connect, amber while receiving, then green again. So there are three distinct
            // colours, and the second equals the fourth.
            Assert.Equal(4, colours.Count);
            Assert.Equal(3, colours.Distinct().Count());
            Assert.Equal(colours[1], colours[3]);
        }

        /// <summary>
        /// Turns Bluetooth on and selects the first device, the one with a stream file. The cast
        /// fails if the selection did not push a HeartPage.
        /// </summary>
        private HeartPage Connect()
        {
            var page = _navigationPage.CurrentPage;
            page.FindByName<Button>("btnEnableBluetooth").SendClicked();
            var list = page.FindByName<ListView>("devicesListView");
            list.SelectedItem = list.ItemsSource.Cast<object>().First();
            return (HeartPage) _navigationPage.CurrentPage;
        }

        /// <summary>
        /// Appending to the file is how bytes reach the page: the stub connection polls it and
        /// sleeps 100 ms when it finds nothing new.
        /// </summary>
        private void Send(byte[] bytes) => File.AppendAllBytes(Path.Combine(_folder, "heart1.bin"), bytes);

        /// <summary>
        /// Builds a 21-byte frame that starts 0xaa 0x55, with 21 in byte 2 and 0x39 at offset 8.
        /// The flows go little-endian at offsets 12 to 15 and the frequency at 16, so 1234 (0x04D2)
        /// gives D2 04. Flows above 65535 are truncated.
        /// </summary>
        private static byte[] Frame(int flowLeft, int flowRight, byte frequence) =>
            [0xaa, 0x55, 21, 0, 0, 0, 0, 0, 0x39, 0, 9, 0, (byte) flowLeft, (byte) (flowLeft >> 8),
                (byte) flowRight, (byte) (flowRight >> 8), frequence, 0, 0, 0, 0];

        /// <summary>
        /// Calls the private receive handler by reflection with a null sender, so parsing is tested
        /// without a connection or any timing.
        /// </summary>
        private static void Receive(HeartPage page, byte[] bytes) =>
            typeof(HeartPage).GetMethod("CurrentBluetoothConnectionOnRecived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(page, [null, new RecivedEventArgs(bytes)]);

        /// <summary>
        /// Walks the logical tree depth first, each element before its children, as the Host does.
        /// </summary>
        private static IEnumerable<BindableObject> All(BindableObject element) =>
            element.LogicalChildren.SelectMany(All).Prepend(element);

        private static List<string> Labels(Page page) => All(page).OfType<Label>().Select(l => l.Text).ToList();

        private static IEnumerable<ChartView> Charts(Page page) => All(page).OfType<ChartView>();

        private static string Status(Page page) => page.FindByName<Label>("connectionStatusLabel").Text;

        /// <summary>
        /// Polls every 20 ms and fails after five seconds; it is needed because frames are handled
        /// on the stub's reading thread, not on the test's.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
