// Stand-in for the TwinCAT PLC runtime at one AMS address, a device that can't be had here. No
// PLC program runs in it: it holds the PLC's variables as bytes by name and its ADS state, and
// nothing changes unless a TcAdsClient connected to its address writes.
using System;
using System.Collections.Generic;
using System.Linq;
namespace TwinCAT.Ads {
    public class PlcStandIn : IDisposable {
        /// <summary>
        /// The PLC's BOOL arrays, one byte an element.
        /// </summary>
        static readonly string[] BoolArrays = { "GVL.digitInput", "GVL.digitOutput", "GVL_XFC.Input" };
        static readonly Dictionary<string, PlcStandIn> running = new Dictionary<string, PlcStandIn>();

        readonly string address;
        readonly object memoryLock = new object();
        readonly Dictionary<string, byte[]> memory = new Dictionary<string, byte[]>();
        readonly Dictionary<int, string> handles = new Dictionary<int, string>();
        readonly List<Notification> notifications = new List<Notification>();
        int lastHandle = 0;
        StateInfo state = new StateInfo(AdsState.Run, 0);

        class Notification {
            public object Owner;
            public string Symbol;
            public int Size;
            public byte[] Last;
            public Action<byte[]> Deliver;
        }

        public PlcStandIn(string netId, int port) {
            address = netId + ":" + port;
            lock (running) {
                running.Add(address, this);
            }
        }

        public void Dispose() {
            lock (running) {
                running.Remove(address);
            }
        }

        /// <summary>
        /// The stand-in at the address, or null when nothing is there.
        /// </summary>
        internal static PlcStandIn Find(string netId, int port) {
            lock (running) {
                running.TryGetValue(netId + ":" + port, out PlcStandIn plc);
                return plc;
            }
        }

        internal StateInfo State {
            get { lock (memoryLock) { return state; } }
            set { lock (memoryLock) { state = value; } }
        }

        internal int CreateHandle(string symbol) {
            lock (memoryLock) {
                handles.Add(++lastHandle, symbol);
                return lastHandle;
            }
        }

        internal void DeleteHandle(int handle) {
            lock (memoryLock) {
                handles.Remove(handle);
            }
        }

        internal byte[] Read(int handle, int size) {
            lock (memoryLock) {
                return ReadSymbol(handles[handle], size);
            }
        }

        /// <summary>
        /// Writes the bytes, then hands every notification whose bytes changed its new value,
        /// before the call returns.
        /// </summary>
        internal void Write(int handle, byte[] data) {
            List<(Notification, byte[])> changed = new List<(Notification, byte[])>();
            lock (memoryLock) {
                Locate(handles[handle], data.Length, out byte[] bytes, out int offset, out int length);
                Array.Copy(data, 0, bytes, offset, length);
                foreach (Notification n in notifications) {
                    byte[] now = ReadSymbol(n.Symbol, n.Size);
                    if (!now.SequenceEqual(n.Last)) {
                        n.Last = now;
                        changed.Add((n, now));
                    }
                }
            }
            foreach ((Notification n, byte[] now) in changed) {
                n.Deliver(now);
            }
        }

        /// <summary>
        /// Delivers the current value at once, and again after each write that changes it.
        /// </summary>
        internal int AddNotification(object owner, string symbol, int size, Action<byte[]> deliver) {
            Notification n = new Notification { Owner = owner, Symbol = symbol, Size = size, Deliver = deliver };
            int handle;
            lock (memoryLock) {
                handle = ++lastHandle;
                n.Last = ReadSymbol(symbol, size);
                notifications.Add(n);
            }
            deliver(n.Last);
            return handle;
        }

        internal void RemoveNotifications(object owner) {
            lock (memoryLock) {
                notifications.RemoveAll(n => n.Owner == owner);
            }
        }

        byte[] ReadSymbol(string symbol, int size) {
            Locate(symbol, size, out byte[] bytes, out int offset, out int length);
            byte[] data = new byte[size];
            Array.Copy(bytes, offset, data, 0, length);
            return data;
        }

        /// <summary>
        /// X[i] is element i of the array X, whose elements are as long as the value read or
        /// written, or one byte in a BOOL array. There, as on the device, a longer value runs on
        /// over the elements that follow. The variable grows to hold the element; a part never
        /// written reads as zeros.
        /// </summary>
        void Locate(string symbol, int size, out byte[] bytes, out int offset, out int length) {
            string name = symbol;
            offset = 0;
            length = size;
            int bracket = symbol.IndexOf('[');
            if (bracket >= 0) {
                name = symbol.Substring(0, bracket);
                int index = int.Parse(symbol.Substring(bracket + 1, symbol.IndexOf(']') - bracket - 1));
                offset = index * (BoolArrays.Contains(name) ? 1 : length);
            }
            memory.TryGetValue(name, out bytes);
            if (bytes == null || bytes.Length < offset + length) {
                Array.Resize(ref bytes, offset + length);
                memory[name] = bytes;
            }
        }
    }
}
