/*
 * Checks how a BeckHoffMotionControl connects and how it fails, against a PlcStandIn at its own
 * address. Covered are status pushed after open and the loss of it at close, an address with no
 * PLC, and a second program on another port. The tests also cover ADS state changes, the last
 * error kept per program, every call on a program that was never opened, and the failure code each
 * call gives once the PLC is gone.
 */
using System;
using BHMotion;
using TwinCAT.Ads;
using Xunit;
using static BHMotion.BeckHoffMotionControl;

namespace BHMotion.Tests {
    public class ConnectionTests : PlcTest {
        public ConnectionTests() : base("127.0.0.1.1.1") {
        }

        [Fact]
        public void OpenReceivesPushedStatusAndCloseLetsGo() {
            // Two statuses, one per axis, so axis 1's position must be -3.25, not axis 0's 12.5.
            PushStatus(new AxisSts { actPos = 12.5 }, new AxisSts { actPos = -3.25 });
            Assert.Equal(0, Mc.MC_AxisGetActPos(1, out double actPos));
            Assert.Equal(-3.25, actPos);

            Assert.Equal(0, Mc.MC_Close());
            // After MC_Close the same getter no longer answers from the pushed status and reports
            // no connection.
            AssertFails(ErrorCode.ErrControllerNotConnected, Mc.MC_AxisGetActPos(1, out actPos));
            Assert.Equal("PLC Not Connected!", Mc.MC_GetLastError());
        }

        [Fact]
        public void OpenWithNoPlcAtTheAddressFails() {
            BeckHoffMotionControl mc = new BeckHoffMotionControl { AmsNetId = "127.0.0.99.1.1" };
            AssertFails(ErrorCode.ErrControllerFailed, mc.MC_Open(1, 0));
            Assert.Contains("127.0.0.99.1.1", mc.MC_GetLastError());
        }

        [Fact]
        public void AnotherProgramOpensOnItsOwnPortAndGetsStatus() {
            using PlcStandIn standIn = new PlcStandIn(NetId, 852);
            BeckHoffMotionControl mc = new BeckHoffMotionControl { AmsNetId = NetId };
            Assert.Equal(0, mc.MC_Open(1, 0, 1));
            TcAdsClient plc = new TcAdsClient();
            plc.Connect(NetId, 852);
            AxesSts sts = new AxesSts();
            sts.axisSts[0].state = 3;
            plc.WriteAny(plc.CreateVariableHandle("GVL.axesSts"), sts);

            Assert.Equal(0, mc.MC_AxisGetState(0, out int state, 1));
            Assert.Equal(3, state);
            Assert.Equal(0, mc.MC_Close(1));
        }

        [Fact]
        public void RunStopAndResetKeepTheDeviceState() {
            // Device state 7 is set here so the test can show that each state change keeps it.
            Plc.WriteControl(new StateInfo(AdsState.Stop, 7));
            Assert.Equal(0, Mc.MC_Run(true));
            Assert.Equal(new StateInfo(AdsState.Run, 7), Plc.ReadState());
            Assert.Equal(0, Mc.MC_Run(false));
            Assert.Equal(new StateInfo(AdsState.Stop, 7), Plc.ReadState());
            Assert.Equal(0, Mc.MC_Reset());
            Assert.Equal(new StateInfo(AdsState.Reset, 7), Plc.ReadState());
        }

        [Fact]
        public void LastErrorTellsTheLastCallOfItsProgram() {
            AssertFails(ErrorCode.ErrAxisParameterError, Mc.MC_AxisSetAccel(0, 0));
            Assert.Equal("Parameter Error!", Mc.MC_GetLastError());
            // Program 1 has made no call, so its last error is still empty while program 0's holds
            // the failure.
            Assert.Equal("", Mc.MC_GetLastError(1));
            Assert.Equal(0, Mc.MC_AxisSetAccel(0, 1));
            // A call that succeeds clears the failure text.
            Assert.Equal("", Mc.MC_GetLastError());
        }

        [Fact]
        public void EveryCallOnAProgramNotOpenAnswersNotConnected() {
            BeckHoffMotionControl mc = new BeckHoffMotionControl();
            Func<int>[] calls = {
                () => mc.MC_Run(true), () => mc.MC_Reset(), () => mc.MC_AxisSetMode(0, 1),
                () => mc.MC_AxisServoOn(0, true), () => mc.MC_AxisResetError(0), () => mc.MC_AxisResetSts(0),
                () => mc.MC_AxisGetMotionIO(0, out _), () => mc.MC_AxisGetState(0, out int _),
                () => mc.MC_AxisGetState(0, out AxisSts _), () => mc.MC_AxisGetAllState(0, out _),
                () => mc.MC_AxisGetCmdPos(0, out _), () => mc.MC_AxisGetActPos(0, out _), () => mc.MC_AxisGetTargetPos(0, out _),
                () => mc.MC_AxisSetVel(0, 1), () => mc.MC_AxisSetAccel(0, 1), () => mc.MC_AxisSetDecel(0, 1), () => mc.MC_AxisSetJerk(0, 1),
                () => mc.MC_AxisMoveRel(0, 1), () => mc.MC_AxisMoveRel(0, 0, 1, 1, 0, 1, 1),
                () => mc.MC_AxisMoveAbs(0, 1), () => mc.MC_AxisMoveAbs(0, 0, 1, 1, 0, 1, 1),
                () => mc.MC_AxisMoveVel(0, 1, 1), () => mc.MC_AxisMoveVel(0, 1, 1, 0, 1, 1),
                () => mc.MC_AxisHome(0, 1, 1, 0, 1, 1, 1, 1, 0),
                () => mc.MC_SetCmdPos(0, 1), () => mc.MC_SetActPos(0, 1), () => mc.MC_SetAxisPos(0, 1, 1),
                () => mc.MC_AxisProbeOn(0, 64, true, true), () => mc.MC_AxisResetProbe(0),
                () => mc.MC_AxisGetProbeState(0, out _, out _), () => mc.MC_GetProbeInput(64, out _),
                () => mc.MC_AxisStop(0), () => mc.MC_AxisStop(0, 1, 1),
                () => mc.MC_CreateGroup(0, 0, 1), () => mc.MC_GroupRemAxis(0, 0), () => mc.MC_GroupClose(0),
                () => mc.MC_GroupResetError(0), () => mc.MC_GroupSetParam(0, 1, 1, 1, 1, 1),
                () => mc.MC_GroupMoveLinearAbs(0, new double[] { 1, 1 }),
                () => mc.MC_GroupAddPath(0, 0, 0, 1, new double[] { 1, 1 }, new double[] { 0, 0 }, 2),
                () => mc.MC_GroupResetPath(0), () => mc.MC_ReadPath(0, out _), () => mc.MC_GroupMovePath(0),
                () => mc.MC_GroupGetPathStatus(0, out _), () => mc.MC_GroupStop(0),
                () => mc.MC_GroupAddMultiPath(0, new int[0], null, null, null, null, null, null, null),
                () => mc.MC_SetDoBit(0, 1), () => mc.MC_GetDoBitValue(0, out _), () => mc.MC_GetDiBitValue(0, out _),
                () => mc.MC_GetDiValue(1, out _), () => mc.MC_GetDoValue(1, out _),
                () => mc.MC_Config(new AxisParam[0], new AxisLmtStopParam[0]),
                () => mc.MC_ReadSoftLimitParam(0, out _), () => mc.MC_WriteSoftLimitParam(0, new AxisSoftLimit()),
                () => mc.MC_StartCam(0, new AxisCamCtrl())
            };
            foreach (Func<int> call in calls) {
                // MC_AxisOpen clears the last error and needs no connection, so the "PLC Not
                // Connected!" text checked after each call comes from that call itself.
                mc.MC_AxisOpen(0);
                AssertFails(ErrorCode.ErrControllerNotConnected, call());
                Assert.Equal("PLC Not Connected!", mc.MC_GetLastError());
            }
        }

        [Fact]
        public void APlcThatGoesAwayAnswersEachCallsOwnFailure() {
            StandIn.Dispose();
            // MC_SetDoBit lets that exception through, while each call below returns its own code.
            Assert.Throws<TimeoutException>(() => Mc.MC_SetDoBit(0, 1));
            (ErrorCode, Func<int>)[] calls = {
                (ErrorCode.ErrStartStopPLCFailed, () => Mc.MC_Run(true)),
                (ErrorCode.ErrResetPLCFailed, () => Mc.MC_Reset()),
                (ErrorCode.ErrAxisServoOnOffFailed, () => Mc.MC_AxisServoOn(0, true)),
                (ErrorCode.ErrAxisResetFailed, () => Mc.MC_AxisResetError(0)),
                (ErrorCode.ErrAxisSetParamFailed, () => Mc.MC_AxisSetVel(0, 1)),
                (ErrorCode.ErrAxisMoveRelFailed, () => Mc.MC_AxisMoveRel(0, 1)),
                (ErrorCode.ErrAxisMoveAbsFailed, () => Mc.MC_AxisMoveAbs(0, 1)),
                (ErrorCode.ErrAxisMoveVelFailed, () => Mc.MC_AxisMoveVel(0, 1, 1)),
                (ErrorCode.ErrAxisStartHomeFailed, () => Mc.MC_AxisHome(0, 1, 1, 0, 1, 1, 1, 1, 0)),
                (ErrorCode.ErrAxisSetCmdPosFailed, () => Mc.MC_SetCmdPos(0, 1)),
                (ErrorCode.ErrAxisSetActPosFailed, () => Mc.MC_SetActPos(0, 1)),
                (ErrorCode.ErrAxisSetCmdAndActPosFailed, () => Mc.MC_SetAxisPos(0, 1, 1)),
                (ErrorCode.ErrAxisProbeFailed, () => Mc.MC_AxisProbeOn(0, 64, true, true)),
                (ErrorCode.ErrAxisStopMotionFailed, () => Mc.MC_AxisStop(0)),
                (ErrorCode.ErrControllerFailed, () => Mc.MC_ReadSoftLimitParam(0, out _)),
                (ErrorCode.ErrDeleteVarHandleFailed, () => Mc.MC_Close())
            };
            foreach ((ErrorCode code, Func<int> call) in calls) {
                AssertFails(code, call());
                // Each failing call keeps the client's exception text as its last error.
                Assert.Contains("No ADS device answers", Mc.MC_GetLastError());
            }
        }
    }
}
