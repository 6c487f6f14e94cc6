// Stand-in for Plugin.BluetoothClassic, which is not served here, and for the phone's radio: the paired
// devices are declared in the settings file named by BLUETOOTH_DEVICES, one a line, "Name;Address;stream file",
// and a connection streams the bytes of its device's file, following it as bytes are appended to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BluetoothClassic.Abstractions
{
    public interface IBluetoothAdapter
    {
        bool Enabled { get; }
        IEnumerable<BluetoothDeviceModel> BondedDevices { get; }
        void Enable();
        void Disable();
        IBluetoothManagedConnection CreateManagedConnection(BluetoothDeviceModel device);
    }

    public interface IBluetoothManagedConnection : IDisposable
    {
        event EventHandler<StateChangedEventArgs> OnStateChanged;
        event EventHandler<RecivedEventArgs> OnRecived;
        event EventHandler<ThreadExceptionEventArgs> OnError;
        void Connect();
    }

    public class BluetoothDeviceModel(string name, string address, string streamPath)
    {
        public string Name => name;
        public string Address => address;
        internal string StreamPath => streamPath;
    }

    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ConnectionState connectionState) => ConnectionState = connectionState;

        public ConnectionState ConnectionState { get; }
    }

    public class RecivedEventArgs : EventArgs
    {
        public RecivedEventArgs(Memory<byte> buffer) => Buffer = buffer;

        public Memory<byte> Buffer { get; }
    }

    public class BluetoothConnectionException : Exception
    {
        public BluetoothConnectionException(string message) : base(message)
        {
        }
    }

    public class BluetoothAdapter : IBluetoothAdapter
    {
        public bool Enabled { get; private set; }

        public IEnumerable<BluetoothDeviceModel> BondedDevices
        {
            get
            {
                var settings = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES");
                if (!File.Exists(settings)) return [];
                var folder = Path.GetDirectoryName(Path.GetFullPath(settings));
                return File.ReadLines(settings).Where(line => line.Contains(';')).Select(line => line.Split(';'))
                    .Select(device => new BluetoothDeviceModel(device[0], device[1], Path.Combine(folder, device[2])))
                    .ToList();
            }
        }

        /// <summary>
        /// Only flips the flag, where the plugin turns the radio on; BondedDevices still reads the
        /// settings file either way.
        /// </summary>
        public void Enable() => Enabled = true;

        public void Disable() => Enabled = false;

        public IBluetoothManagedConnection CreateManagedConnection(BluetoothDeviceModel device) =>
            new BluetoothManagedConnection(device.StreamPath);
    }

    internal class BluetoothManagedConnection(string streamPath) : IBluetoothManagedConnection
    {
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private EventHandler<RecivedEventArgs> _onRecived;

        public event EventHandler<StateChangedEventArgs> OnStateChanged;
        public event EventHandler<ThreadExceptionEventArgs> OnError;

        public event EventHandler<RecivedEventArgs> OnRecived
        {
            add
            {
                var first = _onRecived == null;
                _onRecived += value;
                if (first) Task.Run(Read);
            }
            remove => _onRecived -= value;
        }

        /// <summary>
        /// Opens nothing, unlike the plugin, which connects to the device: it only checks that the
        /// stream file exists. Reading starts on a pool thread when the first OnRecived handler is
        /// added, and that thread raises Connected.
        /// </summary>
        public void Connect()
        {
            if (!File.Exists(streamPath)) throw new BluetoothConnectionException("The device does not answer.");
        }

        public void Dispose()
        {
            if (_disposed.IsCancellationRequested) return;
            _disposed.Cancel();
            OnStateChanged?.Invoke(this, new StateChangedEventArgs(ConnectionState.Disconnected));
        }

        private void Read()
        {
            OnStateChanged?.Invoke(this, new StateChangedEventArgs(ConnectionState.Connected));
            try
            {
                using var stream = new FileStream(streamPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                var buffer = new byte[1024];
                while (!_disposed.IsCancellationRequested)
                {
                    var count = stream.Read(buffer, 0, buffer.Length);
                    if (count > 0) _onRecived?.Invoke(this, new RecivedEventArgs(buffer[..count]));
                    else if (!File.Exists(streamPath)) throw new IOException("The connection to the device is lost.");
                    else Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ThreadExceptionEventArgs(ex));
                OnStateChanged?.Invoke(this, new StateChangedEventArgs(ConnectionState.Disconnected));
            }
        }
    }
}
