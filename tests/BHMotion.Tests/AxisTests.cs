/*
 * Checks each axis call of BeckHoffMotionControl against the bytes a PlcStandIn holds, using the
 * helpers it inherits from PlcTest. For each call it checks which fields of GVL.axisCtrl,
 * GVL.axisParam and the probe, stop, soft-limit and cam arrays the call sets, and which fields it
 * leaves as they were. Writes made by the test itself stand in for the PLC program: presetting
 * fields, pushing axis status or setting probe results. The getters and waits are then checked
 * against those values.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using BHMotion;
using TwinCAT.Ads;
using Xunit;
using static BHMotion.BeckHoffMotionControl;

namespace BHMotion.Tests {
    public class AxisTests : PlcTest {
        public AxisTests() : base("127.0.0.2.1.1") {
        }

        AxisCtrl Ctrl(int axis) {
            return Read<AxisCtrl>(string.Format("GVL.axisCtrl[{0}]", axis));
        }

        AxisParam Param(int axis) {
            return Read<AxisParam>(string.Format("GVL.axisParam[{0}]", axis));
        }

        [Fact]
        public void AxisBookkeepingClearsTheErrorAndWritesNothing() {
            // MC_AxisSetVel(1, 0) is a rejected profile value, so before each of these calls the
            // last error is "Parameter Error!". An empty error afterwards shows the call itself
            // cleared it.
            Func<int>[] calls = { () => Mc.MC_AxisOpen(1), () => Mc.MC_AxisSetMode(1, 2), () => Mc.MC_AxisClose(1) };
            foreach (Func<int> call in calls) {
                Mc.MC_AxisSetVel(1, 0);
                Assert.Equal(0, call());
                Assert.Equal("", Mc.MC_GetLastError());
            }
            Assert.All(Bytes("GVL.axisCtrl", 2 * Marshal.SizeOf<AxisCtrl>()), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ServoOnAndOffSetTheEnablesAndKeepTheRest() {
            // The move position is preset so the servo call has to keep fields it does not own; 4
            // must survive the write.
            Write("GVL.axisCtrl[1]", new AxisCtrl { moveAbsPos = 4 });
            Assert.Equal(0, Mc.MC_AxisServoOn(1, true));
            AxisCtrl ctrl = Ctrl(1);
            Assert.True(ctrl.bEnable && ctrl.bEnableFW && ctrl.bEnableBW);
            Assert.Equal(4, ctrl.moveAbsPos);
            // Enabling axis 1 leaves axis 0's element untouched.
            Assert.False(Ctrl(0).bEnable);

            Assert.Equal(0, Mc.MC_AxisServoOn(1, false));
            ctrl = Ctrl(1);
            Assert.False(ctrl.bEnable || ctrl.bEnableFW || ctrl.bEnableBW);
        }

        [Fact]
        public void ResetErrorAndResetStatusSetTheirFlags() {
            Assert.Equal(0, Mc.MC_AxisResetError(0));
            Assert.Equal(0, Mc.MC_AxisResetSts(1));
            // Each reset flag lands only on its own axis: axis 0 gets the error reset, axis 1 the
            // status reset.
            Assert.True(Ctrl(0).bExecuteReset);
            Assert.False(Ctrl(0).bExecuteResetSts);
            Assert.True(Ctrl(1).bExecuteResetSts);
        }

        [Fact]
        public void ProfileSettersChangeOneValueEach() {
            Assert.Equal(0, Mc.MC_AxisSetVel(1, 100));
            Assert.Equal(0, Mc.MC_AxisSetAccel(1, 200));
            Assert.Equal(0, Mc.MC_AxisSetDecel(1, 300));
            Assert.Equal(0, Mc.MC_AxisSetJerk(1, 400));
            AxisParam param = Param(1);
            Assert.Equal((100, 200, 300, 400), (param.vel, param.acc, param.dec, param.jerk));
            // Axis 0's parameters stay zero while axis 1's are set.
            Assert.Equal(0, Param(0).vel);
        }

        [Fact]
        public void BadProfileValuesAreRejectedAndWriteNothing() {
            // Each call carries exactly one zero or negative value: a speed, acceleration,
            // deceleration, jerk or homing value. Argument order, as traced in the later tests, is
            // axis, then a value left at 0, then acceleration, deceleration, jerk, speed and
            // position.
            Func<int>[] calls = {
                () => Mc.MC_AxisSetVel(0, 0), () => Mc.MC_AxisSetAccel(0, -1), () => Mc.MC_AxisSetDecel(0, 0),
                () => Mc.MC_AxisSetJerk(0, -0.5),
                () => Mc.MC_AxisMoveRel(0, 0, 0, 1, 0, 1, 5), () => Mc.MC_AxisMoveAbs(0, 0, 1, 1, -1, 1, 5),
                () => Mc.MC_AxisMoveAbs(0, 0, 1, 0, 0, 1, 5), () => Mc.MC_AxisMoveVel(0, 0, 1),
                () => Mc.MC_AxisMoveVel(0, 1, 1, 0, -2, 1), () => Mc.MC_AxisHome(0, 1, 1, -1, 1, 1, 1, 1, 0),
                () => Mc.MC_AxisHome(0, 1, 1, 0, 1, 1, 0, 1, 0)
            };
            foreach (Func<int> call in calls) {
                AssertFails(ErrorCode.ErrAxisParameterError, call());
                Assert.Equal("Parameter Error!", Mc.MC_GetLastError());
            }
            // The rejected calls reach neither axis 0's control element nor its parameters.
            Assert.All(Bytes("GVL.axisCtrl", Marshal.SizeOf<AxisCtrl>()), b => Assert.Equal(0, b));
            Assert.All(Bytes("GVL.axisParam", Marshal.SizeOf<AxisParam>()), b => Assert.Equal(0, b));

            // Zero jerk is accepted both on its own and inside a move, so only a negative jerk is
            // refused.
            Assert.Equal(0, Mc.MC_AxisSetJerk(0, 0));
            Assert.Equal(0, Mc.MC_AxisMoveRel(0, 0, 1, 1, 0, 1, 5));
        }

        [Fact]
        public void RelativeMoveStampsTheCommandAndWritesAChangedProfile() {
            // Reset and stop are preset so the test can show that a move clears them.
            Write("GVL.axisCtrl[0]", new AxisCtrl { bExecuteReset = true, bExecuteStop = true });
            long before = Mc.GetTimeSpam();
            Assert.Equal(0, Mc.MC_AxisMoveRel(0, 5));
            AxisCtrl ctrl = Ctrl(0);
            Assert.True(ctrl.bExecuteMoveRel && !ctrl.bExecuteReset && !ctrl.bExecuteStop);
            Assert.Equal(5, ctrl.moveRelPos);
            // The command's stamp falls between two GetTimeSpam readings taken around the call.
            Assert.InRange(ctrl.timeStamp, before, Mc.GetTimeSpam());

            Assert.Equal(0, Mc.MC_AxisMoveRel(1, 0, 100, 200, 0, 50, -2));
            AxisParam param = Param(1);
            // Worked mapping: the arguments acceleration 100, deceleration 200, jerk 0, speed 50
            // land as vel 50, acc 100, dec 200, jerk 0.
            Assert.Equal((50, 100, 200, 0), (param.vel, param.acc, param.dec, param.jerk));
            Assert.Equal(-2, Ctrl(1).moveRelPos);
            // The same profile again is not written: a value the PLC changed stays.
            Write("GVL.axisParam[1]", new AxisParam { vel = 7, acc = 100, dec = 200 });
            Assert.Equal(0, Mc.MC_AxisMoveRel(1, 0, 100, 200, 0, 50, 3));
            // The PLC's vel 7 differs from the 50 this call asks for, yet it stays. So the skip is
            // decided without comparing against the PLC's current bytes.
            Assert.Equal(7, Param(1).vel);
        }

        [Fact]
        public void AbsoluteMoveStampsTheCommandAndWritesItsProfile() {
            long before = Mc.GetTimeSpam();
            Assert.Equal(0, Mc.MC_AxisMoveAbs(0, 12.5));
            AxisCtrl ctrl = Ctrl(0);
            Assert.True(ctrl.bExecuteMoveAbs);
            Assert.Equal(12.5, ctrl.moveAbsPos);
            Assert.InRange(ctrl.timeStamp, before, Mc.GetTimeSpam());

            Assert.Equal(0, Mc.MC_AxisMoveAbs(1, 0, 10, 20, 30, 40, -8));
            AxisParam param = Param(1);
            // The same order as the relative move: 10, 20, 30, 40 arrive as acc, dec, jerk and
            // vel.
            Assert.Equal((40, 10, 20, 30), (param.vel, param.acc, param.dec, param.jerk));
            Assert.Equal(-8, Ctrl(1).moveAbsPos);
        }

        [Fact]
        public void MovesMarkTheCachedStateOnlyForADistance() {
            // The status reports state 1 at position 10 for axis 0.
            PushStatus(new AxisSts { state = 1, actPos = 10 });
            Assert.Equal(0, Mc.MC_AxisMoveRel(0, 0));
            Assert.Equal(0, Mc.MC_AxisMoveAbs(0, 10.005));
            Mc.MC_AxisGetState(0, out int state);
            // A move of zero, and an absolute move 0.005 away, both leave the cached state at 1.
            Assert.Equal(1, state);
            Assert.Equal(0, Mc.MC_AxisMoveAbs(0, 10.02));
            Mc.MC_AxisGetState(0, out state);
            // A move 0.02 away marks the cached state as 5 without waiting for the PLC.
            Assert.Equal(5, state);

            PushStatus(new AxisSts { state = 1 });
            // A relative move of 0.5 from position 0 also counts as a distance.
            Assert.Equal(0, Mc.MC_AxisMoveRel(0, 0, 1, 1, 0, 1, 0.5));
            Mc.MC_AxisGetState(0, out state);
            Assert.Equal(5, state);
        }

        [Fact]
        public void VelocityMoveWritesSpeedAndDirection() {
            Assert.Equal(0, Mc.MC_AxisMoveVel(0, 15, -1));
            AxisCtrl ctrl = Ctrl(0);
            Assert.True(ctrl.bExecuteMoveVel);
            Assert.Equal((15, (short)-1), (ctrl.moveVelVel, ctrl.moveVelDir));

            Assert.Equal(0, Mc.MC_AxisMoveVel(1, 10, 20, 30, 40, 1));
            ctrl = Ctrl(1);
            // The velocity-move form writes its speed into the control element, not into
            // GVL.axisParam, where vel stays 0.
            Assert.Equal((40, (short)1), (ctrl.moveVelVel, ctrl.moveVelDir));
            AxisParam param = Param(1);
            // Only acceleration, deceleration and jerk reach the parameters: 10, 20, 30 here.
            Assert.Equal((0, 10, 20, 30), (param.vel, param.acc, param.dec, param.jerk));
        }

        [Fact]
        public void HomingWritesItsSettings() {
            Assert.Equal(0, Mc.MC_AxisHome(1, 3, -1, 0, 100, 200, 5, 50, 1.5));
            AxisCtrl ctrl = Ctrl(1);
            Assert.True(ctrl.bExecuteHome);
            Assert.Equal(((short)3, (short)-1), (ctrl.homingMode, ctrl.homeDir));
            // The low homing speed comes before the high one in the arguments: 5 and 50.
            Assert.Equal((100, 200, 5, 50, 1.5), (ctrl.homeAcc, ctrl.homeDec, ctrl.homeVelLow, ctrl.homeVelHigh, ctrl.calibrationPosition));
        }

        [Fact]
        public void WaitIsDoneOnlyForTheLastMovesStampWithinRange() {
            Mc.MC_AxisMoveAbs(0, 100);
            long stamp = Ctrl(0).timeStamp;
            Mc.MC_WaitAxisMoveDone(0, out bool done);
            Assert.False(done);
            // The positions match the target, but the stamp is one older than the last move's, so
            // the move still counts as not done.
            PushStatus(new AxisSts { state = 1, timeStamp = stamp - 1, targetPos = 100, actPos = 100 });
            Mc.MC_WaitAxisMoveDone(0, out done);
            Assert.False(done);

            // 0.3 off the target fails the stricter check asked for with true, but passes the
            // default one.
            PushStatus(new AxisSts { state = 1, timeStamp = stamp, targetPos = 100, actPos = 99.7 });
            Mc.MC_WaitAxisMoveDone(0, out done, true);
            Assert.False(done);
            Mc.MC_WaitAxisMoveDone(0, out done);
            Assert.True(done);
            // 0.15 off passes the stricter check.
            PushStatus(new AxisSts { state = 1, timeStamp = stamp, targetPos = 100, actPos = 99.85 });
            Mc.MC_WaitAxisMoveDone(0, out done, true);
            Assert.True(done);
        }

        [Fact]
        public void StatusGettersHandBackWhatThePlcPushed() {
            // One status per axis, in axis order. Distinct numbers show which field each getter
            // reads.
            PushStatus(new AxisSts { actPos = 1, cmdPos = 2, targetPos = 3, state = 4, motionIOSts = 5 },
                new AxisSts { actPos = 6, cmdPos = 7, targetPos = 8, state = 9, motionIOSts = 10, bHomeDone = true });
            Assert.Equal(0, Mc.MC_AxisGetState(1, out int state));
            Assert.Equal(0, Mc.MC_AxisGetState(1, out AxisSts sts));
            Assert.Equal(0, Mc.MC_AxisGetMotionIO(1, out uint io));
            Assert.Equal(0, Mc.MC_AxisGetCmdPos(1, out double cmdPos));
            Assert.Equal(0, Mc.MC_AxisGetActPos(1, out double actPos));
            Assert.Equal(0, Mc.MC_AxisGetTargetPos(1, out double targetPos));
            Assert.Equal((9, 10u, 7.0, 6.0, 8.0, true), (state, io, cmdPos, actPos, targetPos, sts.bHomeDone));
            Assert.Equal(0, Mc.MC_AxisGetAllState(0, out StateStruct all));
            // MC_AxisGetAllState hands state back as axisState and motionIOSts as ioSts.
            Assert.Equal((1.0, 2.0, 3.0, 4, 5u), (all.actPos, all.cmdPos, all.targetPos, all.axisState, all.ioSts));
            Assert.Equal(0, Mc.MC_AxesGetState(2, out AxisSts[] axes));
            Assert.Equal((4, 9), (axes[0].state, axes[1].state));
        }

        [Fact]
        public void SetPositionsWriteTheActualPosition() {
            // The position to write comes last in each call. MC_SetAxisPos(0, 99, 13) writes 13,
            // and the 99 appears nowhere in the checked fields.
            Func<int>[] calls = { () => Mc.MC_SetCmdPos(0, 11), () => Mc.MC_SetActPos(0, 12), () => Mc.MC_SetAxisPos(0, 99, 13) };
            for (int i = 0; i < calls.Length; i++) {
                // The element is cleared before each call, so each setter must raise both flags
                // itself.
                Write("GVL.axisCtrl[0]", new AxisCtrl());
                Assert.Equal(0, calls[i]());
                AxisCtrl ctrl = Ctrl(0);
                Assert.True(ctrl.bClearPositionLag && ctrl.bExecuteSetActPos);
                Assert.Equal(11 + i, ctrl.set_act_pos);
            }
        }

        [Fact]
        public void TouchProbeArmsReportsAndResets() {
            Assert.Equal(0, Mc.MC_AxisProbeOn(1, 65, true, false));
            AxisProbeCtrl probe = Read<AxisProbeCtrl>("GVL.axisProbeCtrl[1]");
            Assert.True(probe.bProbeOn && probe.bTriggerRisingEdge && !probe.bStopAfterTrigged);
            // Probe input 65 is stored as TouchInputIndex 1.
            Assert.Equal(1, probe.TouchInputIndex);

            probe.bTriggered = true;
            probe.TriggeredEncPos = 3.25;
            // The test plays the PLC here, reporting a trigger at encoder position 3.25.
            Write("GVL.axisProbeCtrl[1]", probe);
            Assert.Equal(0, Mc.MC_AxisGetProbeState(1, out bool triggered, out double pos));
            Assert.Equal((true, 3.25), (triggered, pos));
            Assert.Equal(0, Mc.MC_AxisResetProbe(1));
            Mc.MC_AxisGetProbeState(1, out triggered, out pos);
            // The reset clears both the trigger and its position, and switches the probe off.
            Assert.Equal((false, 0.0), (triggered, pos));
            Assert.False(Read<AxisProbeCtrl>("GVL.axisProbeCtrl[1]").bProbeOn);

            // GVL_XFC.Input is a BOOL array of one byte per element, and only element 3 is set.
            Write("GVL_XFC.Input", new bool[] { false, false, false, true, false, false, false, false });
            Assert.Equal(0, Mc.MC_GetProbeInput(67, out bool input));
            // Only element 3 is set, so input 67 reads it, while 66 reads a cleared one.
            Assert.True(input);
            Mc.MC_GetProbeInput(66, out input);
            Assert.False(input);
        }

        [Fact]
        public void StopSetsTheRequestAndTheLongFormItsRamp() {
            Assert.Equal(0, Mc.MC_AxisStop(0));
            Assert.Equal(0, Mc.MC_AxisStop(1, 500, 50));
            Assert.True(Ctrl(0).bExecuteStop);
            AxisCtrl ctrl = Ctrl(1);
            Assert.True(ctrl.bExecuteStop);
            Assert.Equal((500, 50), (ctrl.stop_Dec, ctrl.stop_Jerk));

            // A stop from another thread while a move writes its profile waits for the move, and
            // is not overwritten by it.
            Thread stop = null;
            // The handler sees axis 0's parameters once at subscription (acc 0, ignored) and then
            // on each change. A change raises it on the thread of the write, inside the move call.
            // Join(200) gives the stop thread time to run in the middle of the move, if it could.
            Plc.AdsNotificationEx += (sender, e) => {
                if (((AxisParam)e.Value).acc == 9 && stop == null) {
                    stop = new Thread(() => Mc.MC_AxisStop(0));
                    stop.Start();
                    stop.Join(200);
                }
            };
            Plc.AddDeviceNotificationEx("GVL.axisParam[0]", AdsTransMode.OnChange, 10, 5, null, typeof(AxisParam));
            Assert.Equal(0, Mc.MC_AxisMoveAbs(0, 0, 9, 9, 0, 9, 4));
            stop.Join();
            ctrl = Ctrl(0);
            // A move clears bExecuteStop, so both flags standing shows the stop wrote after the
            // move's command, not before it.
            Assert.True(ctrl.bExecuteMoveAbs && ctrl.bExecuteStop);
        }

        [Fact]
        public void ConfigWritesTheWholeArrays() {
            AxisParam[] param = { new AxisParam { vel = 1 }, new AxisParam { vel = 2, acc = 3, dec = 4, jerk = 5 } };
            AxisLmtStopParam[] stop = { new AxisLmtStopParam { dec = 6 }, new AxisLmtStopParam { dec = 7, jerk = 8 } };
            Assert.Equal(0, Mc.MC_Config(param, stop));
            AxisParam second = Param(1);
            Assert.Equal((2, 3, 4, 5), (second.vel, second.acc, second.dec, second.jerk));
            // Element 0 of each array is written too, not only the element checked.
            Assert.Equal(1, Param(0).vel);
            AxisLmtStopParam stop1 = Read<AxisLmtStopParam>("GVL.axisStopParam[1]");
            Assert.Equal((7, 8), (stop1.dec, stop1.jerk));
        }

        [Fact]
        public void SoftLimitsAreWrittenAndReadBack() {
            Assert.Equal(0, Mc.MC_WriteSoftLimitParam(0, new AxisSoftLimit { bPosLimitEnable = true, posLimitPosition = 100 }));
            Assert.Equal(0, Mc.MC_WriteSoftLimitParam(1, new AxisSoftLimit { bNegLimitEnable = true, negLimitPosition = -50 }));
            AxisSoftLimit plcSide = Read<AxisSoftLimit>("GVL.softLimitCtrl[1]");
            Assert.Equal(-50, plcSide.negLimitPosition);
            plcSide.negLimitPosition = -60;
            // The PLC side changes axis 1's negative limit after the write.
            Write("GVL.softLimitCtrl[1]", plcSide);

            Assert.Equal(0, Mc.MC_ReadSoftLimitParam(0, out AxisSoftLimit first));
            Assert.Equal(0, Mc.MC_ReadSoftLimitParam(1, out AxisSoftLimit second));
            Assert.Equal((true, 100.0), (first.bPosLimitEnable, first.posLimitPosition));
            // -60 comes back, not the -50 that was written, so the read goes to the PLC.
            Assert.Equal((true, -60.0), (second.bNegLimitEnable, second.negLimitPosition));
        }

        [Fact]
        public void CamSettingsReachThePlc() {
            AxisCamCtrl cam = new AxisCamCtrl { bEnable = true, mode = 2, direction = 1, firstOnPosition = 10, lastOnPosition = 90, duration = 0.5, outputIndex = 3 };
            Assert.Equal(0, Mc.MC_StartCam(1, cam));
            // The whole struct arrives field for field as passed.
            Assert.Equal(cam, Read<AxisCamCtrl>("GVL.axisCamCtrl[1]"));
        }
    }
}
