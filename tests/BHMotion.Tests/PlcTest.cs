using System;
using BHMotion;
using TwinCAT.Ads;
using Xunit;
using static BHMotion.BeckHoffMotionControl;

namespace BHMotion.Tests {
    /// <summary>
    /// Opens the library on two axes and one group against a PlcStandIn at its own address, and
    /// plays the PLC program's part through a second client. Each test class takes its own net id,
    /// so classes running in parallel share no stand-in.
    /// </summary>
    public abstract class PlcTest : IDisposable {
        protected readonly string NetId;
        protected readonly PlcStandIn StandIn;
        protected readonly BeckHoffMotionControl Mc = new BeckHoffMotionControl();
        protected readonly TcAdsClient Plc = new TcAdsClient();

        protected PlcTest(string netId) {
            NetId = netId;
            StandIn = new PlcStandIn(netId, 851);
            Mc.AmsNetId = netId;
            Assert.Equal(0, Mc.MC_Open(2, 1));
            Plc.Connect(netId, 851);
        }

        public void Dispose() {
            Mc.MC_Close();
            Plc.Dispose();
            StandIn.Dispose();
        }

        protected T Read<T>(string symbol) {
            return (T)Plc.ReadAny(Plc.CreateVariableHandle(symbol), typeof(T));
        }

        protected void Write(string symbol, object value) {
            Plc.WriteAny(Plc.CreateVariableHandle(symbol), value);
        }

        protected byte[] Bytes(string symbol, int count) {
            AdsStream stream = new AdsStream(count);
            Plc.Read(Plc.CreateVariableHandle(symbol), stream);
            return stream.ToArray();
        }

        protected void PushStatus(params AxisSts[] axes) {
            AxesSts sts = new AxesSts();
            axes.CopyTo(sts.axisSts, 0);
            Write("GVL.axesSts", sts);
        }

        protected static void AssertFails(ErrorCode code, int rt) {
            Assert.Equal((int)code, rt);
        }
    }
}
