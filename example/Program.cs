/*
 * Runs one BeckHoffMotionControl against a PlcStandIn: it opens two axes and a group, starts the
 * PLC, enables axis 0 and commands an absolute move. A raw TcAdsClient then reads that command
 * back and writes a finished status for it. The program prints the move-done wait before and after
 * that status, then a digital output round trip, a move with acceleration 0 with its error text,
 * and an axis read after close.
 */
using System;
using BHMotion;
using TwinCAT.Ads;
using static BHMotion.BeckHoffMotionControl;

// Drives axis 0 of a PlcStandIn on this machine, and plays the PLC program's part through a
// second client at the same address.
const string netId = "127.0.0.1.1.1";
using PlcStandIn standIn = new PlcStandIn(netId, 851);
BeckHoffMotionControl mc = new BeckHoffMotionControl();
// Set before MC_Open, because the open connects to the PLC at this address.
mc.AmsNetId = netId;

Console.WriteLine("MC_Open(2 axes, 1 group): " + mc.MC_Open(2, 1));
Console.WriteLine("MC_AxisOpen(0): " + mc.MC_AxisOpen(0) + ", MC_AxisOpen(1): " + mc.MC_AxisOpen(1));
Console.WriteLine("MC_CreateGroup(0, x 0, y 1): " + mc.MC_CreateGroup(0, 0, 1));
Console.WriteLine("MC_Run(true): " + mc.MC_Run(true));
Console.WriteLine("MC_AxisServoOn(0, true): " + mc.MC_AxisServoOn(0, true));
Console.WriteLine("MC_AxisMoveAbs(0, 25.5): " + mc.MC_AxisMoveAbs(0, 25.5));

TcAdsClient plc = new TcAdsClient();
plc.Connect(netId, 851);
Console.WriteLine("PLC state: " + plc.ReadState().AdsState);
int hCtrl = plc.CreateVariableHandle("GVL.axisCtrl[0]");
AxisCtrl ctrl = (AxisCtrl)plc.ReadAny(hCtrl, typeof(AxisCtrl));
Console.WriteLine("PLC received GVL.axisCtrl[0]: bEnable " + ctrl.bEnable + ", bExecuteMoveAbs " + ctrl.bExecuteMoveAbs
    + ", moveAbsPos " + ctrl.moveAbsPos + ", timeStamp " + ctrl.timeStamp);

// False here, because no status carrying this move's stamp has been written yet.
mc.MC_WaitAxisMoveDone(0, out bool done);
Console.WriteLine("MC_WaitAxisMoveDone before the PLC answers: " + done);
// The PLC program reports the move as done: state 1, the command's stamp, the axis at its target.
AxesSts sts = new AxesSts();
sts.axisSts[0].state = 1;
sts.axisSts[0].timeStamp = ctrl.timeStamp;
sts.axisSts[0].targetPos = ctrl.moveAbsPos;
// This is 0.05 off the target. With the stricter check asked for below, the tests accept 0.15 off
// and refuse 0.3.
sts.axisSts[0].actPos = ctrl.moveAbsPos + 0.05;
plc.WriteAny(plc.CreateVariableHandle("GVL.axesSts"), sts);
mc.MC_WaitAxisMoveDone(0, out done, true);
Console.WriteLine("MC_WaitAxisMoveDone after the PLC answers: " + done);
mc.MC_AxisGetActPos(0, out double actPos);
Console.WriteLine("MC_AxisGetActPos(0): " + actPos);

Console.WriteLine("MC_SetDoBit(2, 1): " + mc.MC_SetDoBit(2, 1));
mc.MC_GetDoValue(4, out int[] outputs);
Console.WriteLine("MC_GetDoValue(4): " + string.Join(" ", outputs));

int rt = mc.MC_AxisMoveAbs(0, 0, 0, 1000, 0, 100, 50);
Console.WriteLine("MC_AxisMoveAbs with acceleration 0: " + rt + " (" + (ErrorCode)rt + "), MC_GetLastError: " + mc.MC_GetLastError());

Console.WriteLine("MC_Close: " + mc.MC_Close());
// After MC_Close the axis read answers ErrControllerNotConnected, with "PLC Not Connected!" as the
// last error.
Console.WriteLine("MC_AxisGetActPos after close: " + (ErrorCode)mc.MC_AxisGetActPos(0, out actPos) + ", " + mc.MC_GetLastError());
plc.Dispose();
