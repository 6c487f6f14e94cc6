/*
 * Holds the values the heart page shows (two flows, a frequency and the connection state) and
 * raises PropertyChanged from every setter, even when the value is unchanged, so bound views
 * refresh. The banner colour is not stored: it is derived from the connection state and a separate
 * receiving flag, so a change to either one also raises a change for
 * ConnectionStateBackgroundColor.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.BluetoothClassic.Abstractions;
using Xamarin.Forms;

namespace Elvovan.ViewModel
{
    public class HeartViewModel : INotifyPropertyChanged
    {
        private float _flowLeft;
        private float _flowRight;
        private int _frequence;
        private ConnectionState _connectionState;
        private bool _reciving;

        public event PropertyChangedEventHandler PropertyChanged;

        public float FlowLeft
        {
            get => _flowLeft;
            set
            {
                _flowLeft = value;
                OnPropertyChanged();
            }
        }

        public float FlowRight
        {
            get => _flowRight;
            set
            {
                _flowRight = value;
                OnPropertyChanged();
            }
        }

        public int Frequence
        {
            get => _frequence;
            set
            {
                _frequence = value;
                OnPropertyChanged();
            }
        }

        public ConnectionState ConnectionState
        {
            get => _connectionState;
            set
            {
                _connectionState = value;
                OnPropertyChanged();
                // The colour is derived from the state, so listeners bound to it must be told as
                // well; without this the banner would keep its old colour after a connect or
                // disconnect.
                OnPropertyChanged(nameof(ConnectionStateBackgroundColor));
            }
        }

        /// <summary>
        /// Banner colour: amber while a frame is being received, else green when connected and red when not.
        /// </summary>
        public Color ConnectionStateBackgroundColor => _reciving ? Color.FromHex("#FFA000")
            : ConnectionState == ConnectionState.Connected ? Color.FromHex("#2E7D32") : Color.FromHex("#C62828");

        public void SetReciving() => SetReciving(true);

        public void SetRecived() => SetReciving(false);

        /// <summary>
        /// Only the flag changes here. While it is true the colour is amber whatever the state, so
        /// Connected, then SetReciving, then SetRecived gives green, amber and green again.
        /// </summary>
        private void SetReciving(bool reciving)
        {
            _reciving = reciving;
            OnPropertyChanged(nameof(ConnectionStateBackgroundColor));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass nothing and
        /// only the derived colour is named explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
