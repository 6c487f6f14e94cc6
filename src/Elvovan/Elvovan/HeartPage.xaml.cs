/*
 * Turns bytes from the app's Bluetooth connection into left flow, right flow and frequency
 * readings on the bound HeartViewModel. Incoming bytes collect in a buffer until it holds the
 * frame length given in its third byte. The frame is then walked record by record, and records
 * tagged 0x39 are decoded. The constructor subscribes to the connection's events and starts a
 * 2-second timer. Each tick lets the next decoded reading be stored in three static queues capped
 * at 150 entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elvovan.ViewModel;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvovan
{
    [XamlFilePath("HeartPage.xaml")]
    public partial class HeartPage
    {
        /// <summary>
        /// Static queues shared by every instance and by other pages; at most one value per timer
        /// tick, oldest dropped past 150.
        /// </summary>
        public static Queue<float> FlowsLeft = new Queue<float>();
        public static Queue<float> FlowsRight = new Queue<float>();
        public static Queue<int> Frequences = new Queue<int>();
        /// <summary>
        /// Set by the timer and cleared once a reading is queued, so samples are spaced at least 2
        /// s apart.
        /// </summary>
        private bool _timeExpired;
        /// <summary>
        /// Holds bytes across receive events until a whole frame has arrived.
        /// </summary>
        private readonly List<byte> _globalBuffer = new List<byte>();

        public HeartPage()
        {
            InitializeComponent();
            if (App.CurrentBluetoothConnection != null)
            {
                App.CurrentBluetoothConnection.OnStateChanged += CurrentBluetoothConnectionOnStateChanged;
                App.CurrentBluetoothConnection.OnRecived += CurrentBluetoothConnectionOnRecived;
                App.CurrentBluetoothConnection.OnError += CurrentBluetoothConnectionOnError;
            }

            InitTimer();
        }

        ~HeartPage()
        {
            if (App.CurrentBluetoothConnection != null)
            {
                App.CurrentBluetoothConnection.OnStateChanged -= CurrentBluetoothConnectionOnStateChanged;
                App.CurrentBluetoothConnection.OnRecived -= CurrentBluetoothConnectionOnRecived;
                App.CurrentBluetoothConnection.OnError -= CurrentBluetoothConnectionOnError;
            }
        }

        private void CurrentBluetoothConnectionOnStateChanged(object sender,
            StateChangedEventArgs stateChangedEventArgs)
        {
            // BindingContext can be null before binding, in which case the state change is
            // dropped.
            var viewModel = (HeartViewModel) BindingContext;
            if (viewModel != null) viewModel.ConnectionState = stateChangedEventArgs.ConnectionState;
        }

        private async void CurrentBluetoothConnectionOnError(object sender,
            System.Threading.ThreadExceptionEventArgs threadExceptionEventArgs)
        {
            await DisplayAlert("Erreur", threadExceptionEventArgs.Exception.Message, "Ok");
        }

        private void CurrentBluetoothConnectionOnRecived(object sender,
            RecivedEventArgs recivedEventArgs)
        {
            var viewModel = (HeartViewModel) BindingContext;
            if (viewModel != null)
            {
                viewModel.SetReciving();
                for (var i = 0; i < recivedEventArgs.Buffer.Length; i++)
                {
                    _globalBuffer.Add(recivedEventArgs.Buffer.ToArray()[i]);
                }

                // More than 3 bytes are needed before byte 2 can be read. For example, if byte 2
                // is 20, parsing waits until 20 bytes are buffered.
                if (_globalBuffer.Count > 3 && _globalBuffer.Count >= _globalBuffer[2]) ParseGlobalBuffer();

                viewModel.SetRecived();
            }
        }


        private void ParseGlobalBuffer()
        {
            // Records start at offset 8 and each record's length byte sits two bytes after its
            // start, hence 10.
            var bufferLength = _globalBuffer[2];
            var currentIndex = 8;
            var currentIndexLength = 10;

            while (currentIndex < bufferLength - 4)
            {
                if (currentIndexLength >= bufferLength) break;

                var currentElement = _globalBuffer[currentIndex];
                var currentElementLength = _globalBuffer[currentIndexLength];

                // A zero length would never advance the loop, and a record running past the frame
                // end cannot be read whole.
                if (currentElementLength == 0 || currentIndex + currentElementLength > bufferLength) break;

                if (currentElement == 0x39) ParseMessage57(currentIndex, currentElementLength);

                // Both indexes advance together. A record at 8 of length 12 moves the next record
                // to 20, with its length byte at 22.
                currentIndex += currentElementLength;
                currentIndexLength += currentElementLength;
            }

            // Drops the consumed frame so any bytes of the next frame move to the front.
            _globalBuffer.RemoveRange(0, bufferLength);
        }

        private void ParseMessage57(int offset, int lengthMessage)
        {
            // Bytes 4 to 8 are read, so shorter records are ignored.
            if (lengthMessage < 9 || offset + lengthMessage > _globalBuffer.Count) return;

            var bufferToParse = new List<byte>();

            for (var i = 0; i < lengthMessage; i++)
            {
                bufferToParse.Add(_globalBuffer[offset + i]);
            }

            // The high byte comes first in the hex string. Byte 5 = 0x01 and byte 4 = 0xF4 give
            // "01F4" = 500, which becomes 0.5.
            var flowLeft = int.Parse(BitConverter.ToString(new[] {bufferToParse[5], bufferToParse[4]}).Replace("-", ""),
                               NumberStyles.HexNumber) / 1000f;
            var flowRight = int.Parse(BitConverter.ToString(new[] {bufferToParse[7], bufferToParse[6]}).Replace("-", ""),
                                NumberStyles.HexNumber) / 1000f;
            var frequence = int.Parse(BitConverter.ToString(new[] {bufferToParse[8]}).Replace("-", ""),
                NumberStyles.HexNumber);

            var viewModel = (HeartViewModel) BindingContext;
            viewModel.FlowLeft = flowLeft;
            viewModel.FlowRight = flowRight;
            viewModel.Frequence = frequence;

            // Only the first reading after a tick is queued; later ones update just the view
            // model.
            if (_timeExpired)
            {
                if (FlowsLeft.Count >= 150) FlowsLeft.Dequeue();
                if (FlowsRight.Count >= 150) FlowsRight.Dequeue();
                if (Frequences.Count >= 150) Frequences.Dequeue();
                FlowsLeft.Enqueue(flowLeft);
                FlowsRight.Enqueue(flowRight);
                Frequences.Enqueue(frequence);

                _timeExpired = false;
            }
        }

        public void InitTimer()
        {
            // Returning true keeps the timer repeating every 2 seconds.
            Device.StartTimer(new TimeSpan(0, 0, 2), () =>
            {
                _timeExpired = true;
                return true;
            });
        }


        private void BtnShowHistoricClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new HistoricPage());
        }
    }
}
