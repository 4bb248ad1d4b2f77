// Replacement for the ADS client of the TwinCAT ADS client library, which no registry here
// serves. Written from what BHMotion calls: only those members are here. It talks to the
// PlcStandIn at the address it is connected to, and a value goes to and from the PLC's bytes
// with its type's sequential marshalled layout (a bool is one byte, an array element by element).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace TwinCAT.Ads {
    public class TcAdsClient : IDisposable {
        string netId;
        int port;

        public event AdsNotificationExEventHandler AdsNotificationEx;

        /// <summary>
        /// Notifications are raised on the thread of the write that caused them, not synchronized
        /// to any other thread.
        /// </summary>
        public bool Synchronize { get; }

        public void Connect(string netId, int port) {
            this.netId = netId;
            this.port = port;
        }

        public void Disconnect() {
            PlcStandIn plc = PlcStandIn.Find(netId, port);
            if (plc != null)
                plc.RemoveNotifications(this);
            netId = null;
        }

        public void Dispose() {
            Disconnect();
        }

        public int CreateVariableHandle(string symbol) {
            return Target().CreateHandle(symbol);
        }

        public void DeleteVariableHandle(int handle) {
            Target().DeleteHandle(handle);
        }

        public object ReadAny(int handle, Type type) {
            return FromBytes(Target().Read(handle, SizeOf(type)), type);
        }

        public void WriteAny(int handle, object value) {
            Target().Write(handle, ToBytes(value));
        }

        /// <summary>
        /// Fills the stream, from its start, with as many bytes of the variable as it holds.
        /// </summary>
        public void Read(int handle, AdsStream stream) {
            byte[] data = Target().Read(handle, (int)stream.Length);
            stream.Position = 0;
            stream.Write(data, 0, data.Length);
        }

        public StateInfo ReadState() {
            return Target().State;
        }

        public void WriteControl(StateInfo state) {
            Target().State = state;
        }

        public int AddDeviceNotificationEx(string symbol, AdsTransMode mode, int cycleTime, int maxDelay, object userData, Type type) {
            return Target().AddNotification(this, symbol, SizeOf(type),
                data => AdsNotificationEx?.Invoke(this, new AdsNotificationExEventArgs(FromBytes(data, type))));
        }

        /// <summary>
        /// Throws when no PLC answers at the address, as a client does when its target is silent.
        /// </summary>
        PlcStandIn Target() {
            PlcStandIn plc = netId == null ? null : PlcStandIn.Find(netId, port);
            if (plc == null)
                throw new TimeoutException(string.Format("No ADS device answers at {0}:{1}.", netId, port));
            return plc;
        }

        static int SizeOf(Type type) {
            return type == typeof(bool) ? 1 : Marshal.SizeOf(type);
        }

        static byte[] ToBytes(object value) {
            if (value is bool b)
                return new byte[] { (byte)(b ? 1 : 0) };
            if (value is Array array) {
                List<byte> bytes = new List<byte>();
                foreach (object element in array)
                    bytes.AddRange(ToBytes(element));
                return bytes.ToArray();
            }
            int size = Marshal.SizeOf(value.GetType());
            byte[] data = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.Copy(buffer, data, 0, size);
            }
            finally {
                Marshal.FreeHGlobal(buffer);
            }
            return data;
        }

        static object FromBytes(byte[] data, Type type) {
            if (type == typeof(bool))
                return data[0] != 0;
            IntPtr buffer = Marshal.AllocHGlobal(data.Length);
            try {
                Marshal.Copy(data, 0, buffer, data.Length);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
