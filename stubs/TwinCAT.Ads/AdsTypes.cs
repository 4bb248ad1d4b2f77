// Replacement for the value types of the TwinCAT ADS client library, which no registry here
// serves. Written from what BHMotion calls: only those members are here.
using System;
using System.IO;
namespace TwinCAT.Ads {
    /// <summary>
    /// The ADS states that the library asks for, with their numbers from the ADS protocol.
    /// </summary>
    public enum AdsState : short {
        Reset = 2,
        Run = 5,
        Stop = 6
    }

    public enum AdsTransMode {
        OnChange
    }

    public struct StateInfo {
        public AdsState AdsState;
        public short DeviceState;

        public StateInfo(AdsState adsState, short deviceState) {
            AdsState = adsState;
            DeviceState = deviceState;
        }
    }

    /// <summary>
    /// A fixed-length buffer that a read fills from its start.
    /// </summary>
    public class AdsStream : MemoryStream {
        public AdsStream(int length) : base(new byte[length]) {
        }
    }

    public delegate void AdsNotificationExEventHandler(object sender, AdsNotificationExEventArgs e);

    public class AdsNotificationExEventArgs : EventArgs {
        /// <summary>
        /// A new object of the type given at subscription, holding the variable's current bytes.
        /// </summary>
        public object Value { get; }

        public AdsNotificationExEventArgs(object value) {
            Value = value;
        }
    }
}
