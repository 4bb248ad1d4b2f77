/*
 * Drives PLC motion programs over TwinCAT ADS. MC_Open connects a TcAdsClient for one of four
 * program indices, creates variable handles for the per-axis and per-group GVL structures, and
 * subscribes to changes of GVL.axesSts. Most commands then read a whole control or parameter
 * structure through its handle, change a few fields and write it back. The axis status getters
 * read _localAxisSts instead, which the notification handler refills. Results are 0 or a negative
 * ErrorCode, with the message kept per program for MC_GetLastError, although several group and I/O
 * methods let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using TwinCAT.Ads;
namespace BHMotion {
    /// <summary>
    /// Every per-program array holds four slots, so iPlcProgram must be 0 to 3. Axis arrays hold 60
    /// entries and group arrays hold 10, so iAxisId must be 0 to 59 and iGroupId 0 to 9. An index
    /// outside these ranges throws IndexOutOfRangeException, which some methods catch and turn into
    /// an error code and others pass on.
    /// </summary>
    public class BeckHoffMotionControl {
        public const bool USE_EVENT_METHOD = true;
        /// <summary>
        /// The AMS net id of the PLC that MC_Open connects to.
        /// </summary>
        public string AmsNetId = "192.168.1.123.1.1";
        /// <summary>
        /// Nothing is connected here, and all arrays come from field initializers. MC_Open must run
        /// before any method that uses an axis or group handle or the axisCtrl mirror.
        /// </summary>
        public BeckHoffMotionControl() {
        }

        /// <summary>
        /// Returns 0 on success or ErrControllerFailed with the exception text stored. Because
        /// locker is a Monitor lock, it is re-entrant, so calling MC_Close while it is already held
        /// does not block. This also means the close step below runs fully under the lock when it
        /// is called from here.
        /// </summary>
        public int MC_Open(int axisCount, int groupCount, int iPlcProgram = 0) {
            try {
                lock (locker) {
                    // An index that is still open is closed first, so its client and handles are
                    // released before they are replaced.
                    if (this.tcClient[iPlcProgram] != null)
                        MC_Close(iPlcProgram);

                    // These counts are single fields for the whole instance, not per program. They
                    // are set after the close above, so that close walks the handles the earlier
                    // open made. A later open of another index with different counts changes how
                    // many handles MC_Close visits and how many entries the notification handler
                    // copies.
                    AxisCount = axisCount;
                    GroupCount = groupCount;

                    // Opening with more than 60 axes or 10 groups throws inside the loops below,
                    // and the open fails with ErrControllerFailed. The client and the handles made
                    // so far stay in place until MC_Close.
                    this.tcClient[iPlcProgram] = new TcAdsClient();
                    // The program index selects the port: index 0 connects to 851, and index 2 to
                    // 853.
                    this.tcClient[iPlcProgram].Connect(AmsNetId, 851 + iPlcProgram);
                    for (int i = 0; i < this.AxisCount; i++) {
                        // Each handle is bound to one element of a GVL array by its symbol name.
                        // If the symbol does not exist in the PLC, CreateVariableHandle throws and
                        // the whole open reports ErrControllerFailed.
                        this.hAxisCtrl[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisCtrl[{0}]", i));
                        this.hAxisParam[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisParam[{0}]", i));
                        this.hAxisStopParam[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisStopParam[{0}]", i));
                        this.hAxisSts[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisSts[{0}]", i));                        
                        this.hAxisProbeCtrl[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisProbeCtrl[{0}]", i));
                        this.hAxisSoftLmt[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.softLimitCtrl[{0}]", i));
                        this.hAxisCamCtrl[iPlcProgram][i] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.axisCamCtrl[{0}]", i));
                        
                        // Fresh mirror objects are needed because the move overloads compare their
                        // arguments against axisParam, and MC_WaitAxisMoveDone reads axisCtrl,
                        // before the PLC has ever been read. A new AxisParam holds zeros, and acc
                        // must be positive, so the first parameterised move always differs and
                        // writes its parameters.
                        this.axisParam[iPlcProgram][i] = new AxisParam();
                        this.axisCtrl[iPlcProgram][i] = new AxisCtrl();
                        
                        this.axisSts[iPlcProgram][i] = new AxisSts();
                    }
                    // This handle covers the whole axesSts array. The notification below
                    // subscribes by symbol name rather than through this handle.
                    this.hAxesSts[iPlcProgram] = this.tcClient[iPlcProgram].CreateVariableHandle("GVL.axesSts");
                    
                    // Group handles exist only for the first GroupCount groups. Group methods
                    // called with a higher index use a zero handle.
                    for (int j = 0; j < this.GroupCount; j++) {
                        this.hGroupCtrl[iPlcProgram][j] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.groupCtrl[{0}]", j));
                        this.hGroupParam[iPlcProgram][j] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.groupParam[{0}]", j));
                        this.hGroupPath[iPlcProgram][j] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.groupPath[{0}]", j));
                        this.hGroupSts[iPlcProgram][j] = this.tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.groupSts[{0}]", j));
                    }
                    
                      // The subscription is made inside the same lock, after all handles exist, on
                      // this program's client.
                      this.MC_AxesStateNotificationEx(iPlcProgram);
                }
            }
            catch (Exception e) {
                // The exception text goes to the slot of the program being opened. The caller gets
                // ErrControllerFailed (-10000).
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrControllerFailed;
            }

            return 0;
        }
        
        /// <summary>
        /// Deletes every nonzero handle of the program under the lock, then disconnects and
        /// disposes the client. On an index that was never opened, all handles are zero and the
        /// client is null, so nothing is done and 0 is returned. Only a failing delete changes the
        /// result, to ErrDeleteVarHandleFailed.
        /// </summary>
        public int MC_Close(int iPlcProgram = 0) {
            int rt = 0;
            try {
                lock (locker) {
                    for (int i = 0; i < this.AxisCount; i++) {
                        // Each handle is set back to zero after it is deleted, so calling close
                        // again skips it.
                        if (this.hAxisCtrl[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisCtrl[iPlcProgram][i]);
                            this.hAxisCtrl[iPlcProgram][i] = 0;
                        }
                        if (this.hAxisParam[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisParam[iPlcProgram][i]);
                            this.hAxisParam[iPlcProgram][i] = 0;
                        }
                        if (this.hAxisStopParam[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisStopParam[iPlcProgram][i]);
                            this.hAxisStopParam[iPlcProgram][i] = 0;
                        }
                        if (this.hAxisSts[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisSts[iPlcProgram][i]);
                            this.hAxisSts[iPlcProgram][i] = 0;
                        }                        
                        if (this.hAxisProbeCtrl[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisProbeCtrl[iPlcProgram][i]);
                            this.hAxisProbeCtrl[iPlcProgram][i] = 0;
                        }
                        if (this.hAxisSoftLmt[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisSoftLmt[iPlcProgram][i]);
                            this.hAxisSoftLmt[iPlcProgram][i] = 0;
                        }
                        if (this.hAxisCamCtrl[iPlcProgram][i] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxisCamCtrl[iPlcProgram][i]);
                            this.hAxisCamCtrl[iPlcProgram][i] = 0;
                        }
                    }
                    // The single whole-array handle is released between the axis and group loops.
                    // The order among the deletes does not matter because each one is independent.
                    if (this.hAxesSts[iPlcProgram] != 0) {
                        this.tcClient[iPlcProgram].DeleteVariableHandle(this.hAxesSts[iPlcProgram]);
                        this.hAxesSts[iPlcProgram] = 0;
                    }
                    // GroupCount is read at close time, so it must still equal the count used when
                    // these handles were made.
                    for (int j = 0; j < this.GroupCount; j++) {
                        if (this.hGroupCtrl[iPlcProgram][j] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hGroupCtrl[iPlcProgram][j]);
                            this.hGroupCtrl[iPlcProgram][j] = 0;
                        }
                        if (this.hGroupParam[iPlcProgram][j] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hGroupParam[iPlcProgram][j]);
                            this.hGroupParam[iPlcProgram][j] = 0;
                        }
                        if (this.hGroupPath[iPlcProgram][j] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hGroupPath[iPlcProgram][j]);
                            this.hGroupPath[iPlcProgram][j] = 0;
                        }
                        if (this.hGroupSts[iPlcProgram][j] != 0) {
                            this.tcClient[iPlcProgram].DeleteVariableHandle(this.hGroupSts[iPlcProgram][j]);
                            this.hGroupSts[iPlcProgram][j] = 0;
                        }
                    }
                }
            }
            catch (Exception e) {
                // If any delete throws, the failure is reported, but the client is still
                // disconnected below.
                err[iPlcProgram] = e.Message;
                // The loop stops at the first failing delete. Handles after it keep their nonzero
                // values and are tried again by the next close.
                rt = (int)ErrorCode.ErrDeleteVarHandleFailed;
            }
            // The disconnect and dispose run outside the lock, after the handles are released. The
            // array entry is set to null so that the other methods report
            // ErrControllerNotConnected. Disconnecting also ends the status notification.
            if (this.tcClient[iPlcProgram] != null) {
                this.tcClient[iPlcProgram].Disconnect();
                this.tcClient[iPlcProgram].Dispose();
                this.tcClient[iPlcProgram] = null;
            }
            return rt;
        }

        /// <summary>
        /// The ADS state is changed only when it differs from the request. With bRun true and the
        /// PLC not in Run, it writes Run; with bRun false and the PLC in Run, it writes Stop;
        /// otherwise it writes nothing and returns 0. The device state is read again for the write
        /// so that only the ADS state changes.
        /// </summary>
        public int MC_Run(bool bRun, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            try {
                lock (locker) {
                    if (tcClient[iPlcProgram] == null) {
                        err[iPlcProgram] = "PLC Not Connected!";
                        return (int)ErrorCode.ErrControllerNotConnected;
                    }
                    // Reading the state itself can throw when the target is unreachable. That ends
                    // in ErrStartStopPLCFailed rather than ErrControllerNotConnected.
                    StateInfo state = tcClient[iPlcProgram].ReadState();
                    if (bRun == true && state.AdsState != AdsState.Run)
                        tcClient[iPlcProgram].WriteControl(new StateInfo(AdsState.Run, tcClient[iPlcProgram].ReadState().DeviceState));
                    else if (bRun == false && state.AdsState == AdsState.Run)
                        tcClient[iPlcProgram].WriteControl(new StateInfo(AdsState.Stop, tcClient[iPlcProgram].ReadState().DeviceState));                
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrStartStopPLCFailed;
            }
            return 0;
        }

        /// <summary>
        /// Requests AdsState.Reset every time, without looking at the current state. The device
        /// state is read again first, so that only the ADS state part of the control word changes.
        /// </summary>
        public int MC_Reset(int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            try {
                lock (locker) {
                    if (tcClient[iPlcProgram] == null) {
                        err[iPlcProgram] = "PLC Not Connected!";
                        return (int)ErrorCode.ErrControllerNotConnected;
                    }
                    tcClient[iPlcProgram].WriteControl(new StateInfo(AdsState.Reset, tcClient[iPlcProgram].ReadState().DeviceState));
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrResetPLCFailed;
            }
            return 0;
        }

        /// <summary>
        /// Performs no PLC access and no connection check. It only clears the stored message, so it
        /// returns 0 even before MC_Open.
        /// </summary>
        public int MC_AxisOpen(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            return 0;
        }

        /// <summary>
        /// Like MC_AxisOpen, it only clears the stored message and returns 0.
        /// </summary>
        public int MC_AxisClose(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            return 0;
        }

        /// <summary>
        /// Unlike most axis methods, the connection check runs before the lock is taken. The three
        /// enable flags are always set together to bOn.
        /// </summary>
        public int MC_AxisServoOn(int iAxisId, bool bOn, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                lock (locker) {
                    // The whole AxisCtrl is read from the PLC and then written back. Any field the
                    // PLC changes between this read and the write below is overwritten with the
                    // value just read. The lock orders only calls made within this process.
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    if (bOn) {
                        axisCtrl[iPlcProgram][iAxisId].bEnable = true;
                        axisCtrl[iPlcProgram][iAxisId].bEnableFW = true;
                        axisCtrl[iPlcProgram][iAxisId].bEnableBW = true;
                    }
                    else {
                        axisCtrl[iPlcProgram][iAxisId].bEnable = false;
                        axisCtrl[iPlcProgram][iAxisId].bEnableFW = false;
                        axisCtrl[iPlcProgram][iAxisId].bEnableBW = false;
                    }
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisServoOnOffFailed;
            }
            return 0;
        }

        /// <summary>
        /// Leaves bExecuteReset set in the PLC structure. The move methods write it back as false,
        /// so a later move clears the request if the PLC has not already done so.
        /// </summary>
        public int MC_AxisResetError(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                lock (locker) {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    // Only this flag changes. Enable, move and stop fields go back exactly as they
                    // were read.
                    axisCtrl[iPlcProgram][iAxisId].bExecuteReset = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisResetFailed;
            }
            return 0;
        }

        /// <summary>
        /// Same read-modify-write as MC_AxisResetError, but it sets bExecuteResetSts. A failure
        /// reports the same ErrAxisResetFailed code.
        /// </summary>
        public int MC_AxisResetSts(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                lock (locker) {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].bExecuteResetSts = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisResetFailed;
            }
            return 0;
        }


        /// <summary>
        /// The value comes from the _localAxisSts cache, not from a new PLC read, so it is only as
        /// fresh as the last notification. The connection check uses iPlcProgram, but the cache is
        /// shared by all programs. An index above 59 throws inside the try and returns
        /// ErrAxisGetMotionIOFailed.
        /// </summary>
        public int MC_AxisGetMotionIO(int iAxisId, out uint ioSts, int iPlcProgram = 0) {
            lock (locker) { 
                ioSts = 0;
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    ioSts = _localAxisSts[iAxisId].motionIOSts;
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetMotionIOFailed;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the cached state, which the PLC's notifications overwrite and the move methods
        /// set to 5 right after a command.
        /// </summary>
        public int MC_AxisGetState(int iAxisId, out int State, int iPlcProgram = 0) {           
            lock (locker) {
                State = 0;
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    State = _localAxisSts[iAxisId].state;
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetStateFailed;
                }
                return 0;
            }
            
        }

        /// <summary>
        /// AxisSts is a struct, so State receives a copy. Changing it leaves the cache untouched.
        /// </summary>
        public int MC_AxisGetState(int iAxisId, out AxisSts State, int iPlcProgram = 0) {       
            lock (locker) {
                State = new AxisSts();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    State = _localAxisSts[iAxisId];
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetStateFailed;
                }
                return 0;
            }
            
        }

        /// <summary>
        /// Copies the first iCount cache entries without a connection check and without touching
        /// err. Everything runs outside a try, so an iCount above 60 throws
        /// IndexOutOfRangeException and a negative one throws OverflowException to the caller. With
        /// an iCount of 0, an empty array is returned.
        /// </summary>
        public int MC_AxesGetState(int iCount, out AxisSts[] State, int iPlcProgram = 0) {           
            
            lock (locker) {
                State = new AxisSts[iCount];
                for (int i = 0; i < iCount; i++) {
                    State[i]=_localAxisSts[i];
                }

                return 0;
            }
        }

        /// <summary>
        /// Status cache of 60 axes shared by all program indices. The notification handler writes
        /// it, and the move methods write the state field, all under locker.
        /// </summary>
        public AxisSts[] _localAxisSts = new AxisSts[60];
        /// <summary>
        /// One preallocated AxesSts per program index. The slot for the program being opened is
        /// passed as the user data of the notification.
        /// </summary>
        AxesSts[] axesSts = new AxesSts[] { new AxesSts(), new AxesSts(), new AxesSts(), new AxesSts() };
        /// <summary>
        /// A new list is made on each subscription, so it holds only the handle from the latest
        /// MC_Open.
        /// </summary>
        ArrayList notificationHandles = null;
        bool bSynchronize = false;

        /// <summary>
        /// Called only from MC_Open, after the client is connected. Each call adds another copy of
        /// the handler to the client's event, so a second call on the same client would run the
        /// handler twice per update. OnChange makes updates arrive only when GVL.axesSts changes.
        /// The 10 and 5 go to the cycle-time and max-delay parameters, and typeof(AxesSts) makes
        /// e.Value arrive as a marshalled AxesSts.
        /// </summary>
        public int MC_AxesStateNotificationEx(int iPlcProgram = 0) {
            tcClient[iPlcProgram].AdsNotificationEx += new
                       AdsNotificationExEventHandler(adsClient_AdsNotificationEx);
            bSynchronize = tcClient[iPlcProgram].Synchronize;
            notificationHandles = new ArrayList();
            notificationHandles.Add(tcClient[iPlcProgram].AddDeviceNotificationEx(
                            "GVL.axesSts", AdsTransMode.OnChange, 10, 5, axesSts[iPlcProgram], typeof(AxesSts)));
            return 0;
        }

        /// <summary>
        /// The sender is not used, so updates from any connected program land in the same cache.
        /// </summary>
        void adsClient_AdsNotificationEx(object sender, AdsNotificationExEventArgs e) {
            // This runs on the notification thread under locker, so the getters and the state 5
            // marks of the moves never meet a copy that is only partly filled. It always stores
            // into slot 0 of axesSts, whichever program sent the update, and then copies the first
            // AxisCount entries into _localAxisSts.
            lock (locker) {
                axesSts[0] = (AxesSts)e.Value;
                // Entries at and above AxisCount are not refreshed and keep their last or default
                // values.
                for (int i = 0; i < AxisCount; i++) {
                    _localAxisSts[i] = axesSts[0].axisSts[i];
                }
            }
        }

        /// <summary>
        /// Output record of MC_AxisGetAllState. That method fills only axisState, ioSts, actPos,
        /// cmdPos and targetPos, and writes motionSts as 0. vel, acc, dec and jerk stay at zero.
        /// </summary>
        public struct StateStruct {
            public double vel;
            public double acc;
            public double dec;
            public double jerk;
            public double cmdPos;
            public double targetPos;
            public double actPos;
            public uint ioSts;
            public Int32 axisState;
            public Int32 motionSts;
        }

        /// <summary>
        /// Built from the cache like the other getters, so no PLC read takes place. An index above
        /// 59 throws inside the try and returns ErrAxisGetAllStateFailed.
        /// </summary>
        public int MC_AxisGetAllState(int iAxisId, out StateStruct state, int iPlcProgram = 0) {
            lock (locker) {
                state = new StateStruct();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    // The cached entry is also copied into the per-program axisSts mirror, which
                    // MC_Open filled with defaults.
                    axisSts[iPlcProgram][iAxisId] = _localAxisSts[iAxisId];

                    state.axisState = axisSts[iPlcProgram][iAxisId].state;
                    state.ioSts = axisSts[iPlcProgram][iAxisId].motionIOSts;
                    state.motionSts = 0;
                    state.actPos = axisSts[iPlcProgram][iAxisId].actPos;
                    state.cmdPos = axisSts[iPlcProgram][iAxisId].cmdPos;
                    state.targetPos = axisSts[iPlcProgram][iAxisId].targetPos;
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetAllStateFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads cmdPos from the cache, under the same rules as MC_AxisGetMotionIO.
        /// </summary>
        public int MC_AxisGetCmdPos(int iAxisId, out double cmdPos, int iPlcProgram = 0) {
            lock (locker) {
                cmdPos = 0;
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    cmdPos = _localAxisSts[iAxisId].cmdPos;
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetCmdPosFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads actPos from the cache. MC_AxisMoveAbs compares its target with this same value.
        /// </summary>
        public int MC_AxisGetActPos(int iAxisId, out double actPos, int iPlcProgram = 0) {
            lock (locker) {
                actPos = 0;
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    actPos = _localAxisSts[iAxisId].actPos;

                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetActPosFailed;
                }
                return 0;
            }
        }
        /// <summary>
        /// Reads targetPos from the cache. MC_WaitAxisMoveDone measures against this value when it
        /// checks the position range.
        /// </summary>
        public int MC_AxisGetTargetPos(int iAxisId, out double targetPos, int iPlcProgram = 0) {
            lock (locker) {
                targetPos = 0;
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    targetPos = _localAxisSts[iAxisId].targetPos;

                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisGetTargetPosFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Checks only the connection and returns 0. It sends nothing to the PLC.
        /// </summary>
        public int MC_AxisSetMode(int iAxisId, int iMode, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                return 0;
            }
        }

        /// <summary>
        /// Rejects zero and negative values before touching the PLC. The read before the write
        /// keeps vel, dec and jerk as the PLC holds them, and it refreshes the local axisParam
        /// mirror that the move overloads compare against.
        /// </summary>
        public int MC_AxisSetAccel(int iAxisId, double acc, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (acc <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }
                try {
                    axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                    axisParam[iPlcProgram][iAxisId].acc = acc;
                    tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);

                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetParamFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as MC_AxisSetAccel for dec: only values above zero are accepted.
        /// </summary>
        public int MC_AxisSetDecel(int iAxisId, double dec, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (dec <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }
                try {
                    axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                    axisParam[iPlcProgram][iAxisId].dec = dec;
                    tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetParamFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same pattern for vel. This sets the parameter block, not the moveVelVel field that
        /// MC_AxisMoveVel writes.
        /// </summary>
        public int MC_AxisSetVel(int iAxisId, double vel, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (vel <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                    axisParam[iPlcProgram][iAxisId].vel = vel;
                    tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetParamFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Zero jerk is accepted, while acc, dec and vel must be above zero. Only negative jerk is
        /// rejected.
        /// </summary>
        public int MC_AxisSetJerk(int iAxisId, double jerk, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (jerk < 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                    axisParam[iPlcProgram][iAxisId].jerk = jerk;
                    tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetParamFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC. Convert.ToInt64 rounds the fractional
        /// milliseconds to the nearest value, with ties to even, so 2.5 becomes 2 and 3.5 becomes
        /// 4.
        /// </summary>
        public long GetTimeSpam() {
            return Convert.ToInt64((DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds);
        }

        /// <summary>
        /// Uses the speed parameters already in the PLC. The timestamp written with the command is
        /// kept in the axisCtrl mirror, and MC_WaitAxisMoveDone waits until the cached status
        /// carries the same timestamp. Reset and stop are written as false so that an earlier
        /// request read back from the PLC is not sent again with the move.
        /// </summary>
        public int MC_AxisMoveRel(int iAxisId, double pos, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                long timeStamp = GetTimeSpam();

                try {
                    // A failed read is tried once more. A second failure reaches the outer catch
                    // and returns ErrAxisMoveRelFailed.
                    try {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    }
                    catch (Exception) {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    }
                    // A failed write is repeated once with the same fields. The fields are set
                    // again in the catch, but they already hold these values.
                    try {
                        axisCtrl[iPlcProgram][iAxisId].timeStamp = timeStamp;
                        axisCtrl[iPlcProgram][iAxisId].moveRelPos = pos;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteMoveRel = true;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;

                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                    }
                    catch (Exception) {
                        axisCtrl[iPlcProgram][iAxisId].timeStamp = timeStamp;
                        axisCtrl[iPlcProgram][iAxisId].moveRelPos = pos;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteMoveRel = true;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                    }
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisMoveRelFailed;
                }
                // Marking the cached state as 5 keeps MC_WaitAxisMoveDone from seeing an old state
                // 1 before the next notification replaces the entry. A zero distance sets no mark.
                if (pos != 0) {
                   _localAxisSts[iAxisId].state = 5;
                }
                return 0;
            }
        }

        /// <summary>
        /// Validates acc, dec, vel (all above zero) and jerk (zero or more) before any PLC access.
        /// The parameter block is written only when an argument differs from the local axisParam
        /// mirror, so repeated moves with the same values skip that read and write.
        /// </summary>
        public int MC_AxisMoveRel(int iAxisId, int mode, double acc, double dec, double jerk, double vel, double pos, int iPlcProgram = 0) {
            lock (locker) {
                long timeStamp = GetTimeSpam();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (acc <= 0 || dec <= 0 || jerk < 0 || vel <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    try {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    }
                    catch (Exception) {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    }
                    // Example: the mirror holds vel 100, acc 500, dec 500, jerk 0. A call with the
                    // same four values skips this block, while vel 120 reads the PLC block, sets
                    // all four and writes it. The comparison uses the mirror, not the PLC, so
                    // changes made in the PLC by other means are not detected here.
                    if (jerk != axisParam[iPlcProgram][iAxisId].jerk || acc != axisParam[iPlcProgram][iAxisId].acc || dec != axisParam[iPlcProgram][iAxisId].dec || vel != axisParam[iPlcProgram][iAxisId].vel) {
                        try {
                            axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                        }
                        catch (Exception) {
                            axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                        }
                        axisParam[iPlcProgram][iAxisId].jerk = jerk;
                        axisParam[iPlcProgram][iAxisId].acc = acc;
                        axisParam[iPlcProgram][iAxisId].dec = dec;
                        axisParam[iPlcProgram][iAxisId].vel = vel;
                        try {
                            tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                        }
                        catch (Exception) {
                            tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                        }
                    }

                    // The parameters are written before the control block that starts the move, so
                    // the move runs with them.
                    axisCtrl[iPlcProgram][iAxisId].timeStamp = timeStamp;
                    axisCtrl[iPlcProgram][iAxisId].moveRelPos = pos;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteMoveRel = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                    try {
                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                    }
                    catch (Exception) {
                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                    }
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisMoveRelFailed;
                }
                // Same state-5 mark as the short overload, again only for a nonzero distance.
                if (pos != 0) {
                   _localAxisSts[iAxisId].state = 5;
                }
                return 0;
            }
        }

        /// <summary>
        /// The read and the write are retried together up to three times. A success stops the loop.
        /// Only the third failure is reported, with its own message, as ErrAxisMoveAbsFailed. The
        /// same timestamp is used on every attempt.
        /// </summary>
        public int MC_AxisMoveAbs(int iAxisId, double pos, int iPlcProgram = 0) {
            lock (locker) {
                long timeStamp = GetTimeSpam();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                for (int i = 0; i < 3; i++) {
                    try {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                        axisCtrl[iPlcProgram][iAxisId].timeStamp = timeStamp;
                        axisCtrl[iPlcProgram][iAxisId].moveAbsPos = pos;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteMoveAbs = true;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                        break;
                    }
                    catch (Exception e) {
                        if (i == 2) {
                            err[iPlcProgram] = e.Message;
                            return (int)ErrorCode.ErrAxisMoveAbsFailed;
                        }
                    }
                }
                // The mark is set only when the target is more than 0.01 from the cached actual
                // position. With actPos 10.000, a target of 10.005 sets no mark, but
                // MC_WaitAxisMoveDone still needs the cached timestamp to equal the one just
                // written.
                if (Math.Abs(pos - _localAxisSts[iAxisId].actPos) > 0.01) {
                   _localAxisSts[iAxisId].state = 5;
                }
                return 0;
            }
        }

        /// <summary>
        /// Combines the parameter update of the long MC_AxisMoveRel with the three-attempt loop of
        /// MC_AxisMoveAbs. Both the parameter block and the control block are inside the retried
        /// step.
        /// </summary>
        public int MC_AxisMoveAbs(int iAxisId, int mode, double acc, double dec, double jerk, double vel, double pos, int iPlcProgram = 0) {
            lock (locker) {
                long timeStamp = GetTimeSpam();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (acc <= 0 || dec <= 0 || jerk < 0 || vel <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }
                for (int i = 0; i < 3; i++) {
                    try {
                        axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                        // If an attempt wrote the parameters and then failed on the control write,
                        // the mirror already holds the new values. The next attempt then skips
                        // this block and only resends the control block.
                        if (jerk != axisParam[iPlcProgram][iAxisId].jerk || acc != axisParam[iPlcProgram][iAxisId].acc || dec != axisParam[iPlcProgram][iAxisId].dec || vel != axisParam[iPlcProgram][iAxisId].vel) {
                            axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                            axisParam[iPlcProgram][iAxisId].jerk = jerk;
                            axisParam[iPlcProgram][iAxisId].acc = acc;
                            axisParam[iPlcProgram][iAxisId].dec = dec;
                            axisParam[iPlcProgram][iAxisId].vel = vel;
                            tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);
                        }

                        axisCtrl[iPlcProgram][iAxisId].timeStamp = timeStamp;
                        axisCtrl[iPlcProgram][iAxisId].moveAbsPos = pos;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteMoveAbs = true;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                        axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                        tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                        break;
                    }
                    catch (Exception e) {
                        if (i == 2) {
                            err[iPlcProgram] = e.Message;
                            return (int)ErrorCode.ErrAxisMoveAbsFailed;
                        }
                    }

                }
                // Uses the same 0.01 threshold as the short overload.
                if (Math.Abs(pos - _localAxisSts[iAxisId].actPos) > 0.01) {
                   _localAxisSts[iAxisId].state = 5;
                }
                return 0;
            }
        }

        /// <summary>
        /// A non-blocking poll: it takes no lock, checks no connection, never sets err and always
        /// returns 0. The axis counts as done when its cached state is 1 and the cached timestamp
        /// equals the one the last move wrote. The axisCtrl entry is null until MC_Open, so calling
        /// earlier throws NullReferenceException.
        /// </summary>
        public int MC_WaitAxisMoveDone(int iAxisId, out bool bDone, bool bNeedPosInRange = false, double posRange = 0.2, int iPlcProgram = 0) {
            bDone = false;
            if (_localAxisSts[iAxisId].state == 1 && _localAxisSts[iAxisId].timeStamp == axisCtrl[iPlcProgram][iAxisId].timeStamp) {//If isn't writing new pos   command.Then we can read axis state.
                if (bNeedPosInRange) {
                    // Example: targetPos 50.0 and actPos 49.85 with posRange 0.2 give a difference
                    // of 0.15, so bDone is true. With actPos 49.7, the difference is 0.3 and the
                    // call reports not done.
                    if (Math.Abs(_localAxisSts[iAxisId].targetPos - _localAxisSts[iAxisId].actPos) <= posRange) {
                        bDone = true;
                    }
                }
                else {
                    bDone = true;
                }
            }
            return 0;
        }


        /// <summary>
        /// The speed goes into moveVelVel in the control block, not into the parameter block. No
        /// timestamp is written and no cached state is marked, so MC_WaitAxisMoveDone keeps
        /// comparing against the timestamp of the last position move.
        /// </summary>
        public int MC_AxisMoveVel(int iAxisId, double vel, int dir, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (vel <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].moveVelVel = vel;
                    // The cast keeps only the low 16 bits, so values outside the short range wrap
                    // around. For example, 65537 becomes 1.
                    axisCtrl[iPlcProgram][iAxisId].moveVelDir = (Int16)dir;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteMoveVel = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisMoveVelFailed;
                }
                return 0;
            }
        }
        /// <summary>
        /// Writes jerk, acc and dec to the parameter block on every call, without comparing them to
        /// the mirror. vel goes to moveVelVel as in the short overload. The parameter write comes
        /// first, so the move starts with the new ramps.
        /// </summary>
        public int MC_AxisMoveVel(int iAxisId, double acc, double dec, double jerk, double vel, int dir, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (vel <= 0 || acc <= 0 || dec <= 0 || jerk < 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    axisParam[iPlcProgram][iAxisId] = (AxisParam)tcClient[iPlcProgram].ReadAny(hAxisParam[iPlcProgram][iAxisId], typeof(AxisParam));
                    axisParam[iPlcProgram][iAxisId].jerk = jerk;
                    axisParam[iPlcProgram][iAxisId].acc = acc;
                    axisParam[iPlcProgram][iAxisId].dec = dec;
                    tcClient[iPlcProgram].WriteAny(hAxisParam[iPlcProgram][iAxisId], axisParam[iPlcProgram][iAxisId]);

                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].moveVelVel = vel;
                    axisCtrl[iPlcProgram][iAxisId].moveVelDir = (Int16)dir;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteMoveVel = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteReset = false;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteStop = false;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisMoveVelFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Rejects a negative maxPos and any non-positive acc, dec or velocity. All homing inputs
        /// and bExecuteHome go in one control write. The mode and direction are cast to short, and
        /// the calibration position is passed through unchanged.
        /// </summary>
        public int MC_AxisHome(int iAxisId, int iHomeMode, int iHomeDir, double maxPos, double acc, double dec, double lowVel, double highVel, double calibrationPos, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }
                if (maxPos < 0 || acc <= 0 || dec <= 0 || lowVel <= 0 || highVel <= 0) {
                    err[iPlcProgram] = "Parameter Error!";
                    return (int)ErrorCode.ErrAxisParameterError;
                }

                try {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].homingMode = (short)iHomeMode;
                    axisCtrl[iPlcProgram][iAxisId].homeDir = (short)iHomeDir;
                    axisCtrl[iPlcProgram][iAxisId].homeAcc = acc;
                    axisCtrl[iPlcProgram][iAxisId].homeDec = dec;
                    axisCtrl[iPlcProgram][iAxisId].homeVelLow = lowVel;
                    axisCtrl[iPlcProgram][iAxisId].homeVelHigh = highVel;
                    axisCtrl[iPlcProgram][iAxisId].calibrationPosition = calibrationPos;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteHome = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisStartHomeFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes the value into set_act_pos with bClearPositionLag and bExecuteSetActPos, in one
        /// read-modify-write of the control block.
        /// </summary>
        public int MC_SetCmdPos(int iAxisId, double cmdPos, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].set_act_pos = cmdPos;
                    axisCtrl[iPlcProgram][iAxisId].bClearPositionLag = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteSetActPos = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetCmdPosFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same write as MC_SetCmdPos. It differs only in the error code it reports,
        /// ErrAxisSetActPosFailed.
        /// </summary>
        public int MC_SetActPos(int iAxisId, double actPos, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].set_act_pos = actPos;
                    axisCtrl[iPlcProgram][iAxisId].bClearPositionLag = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteSetActPos = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetActPosFailed;
                }
                return 0;
            }
        }
        /// <summary>
        /// Only actPos is written, into set_act_pos with the same two flags. A failure reports
        /// ErrAxisSetCmdAndActPosFailed.
        /// </summary>
        public int MC_SetAxisPos(int iAxisId, double cmdPos, double actPos, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].set_act_pos = actPos;                    //Real actPos     Don't need to or acc cmdPos
                    axisCtrl[iPlcProgram][iAxisId].bClearPositionLag = true;
                    axisCtrl[iPlcProgram][iAxisId].bExecuteSetActPos = true;

                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrAxisSetCmdAndActPosFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Runs without the lock. The probe index is shifted down by 64 for the PLC: 64 becomes
        /// TouchInputIndex 0 and 65 becomes 1. Convert.ToInt16 throws OverflowException if the
        /// difference leaves the short range, which lands in the catch as ErrAxisProbeFailed.
        /// </summary>
        public int MC_AxisProbeOn(int iAxisId, short iProbeIndex, bool bTriggerRisingEdge, bool bStopWhenProbeOn, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                axisProbeCtrl[iPlcProgram][iAxisId] = (AxisProbeCtrl)tcClient[iPlcProgram].ReadAny(hAxisProbeCtrl[iPlcProgram][iAxisId], typeof(AxisProbeCtrl));
                axisProbeCtrl[iPlcProgram][iAxisId].bProbeOn = true;
                axisProbeCtrl[iPlcProgram][iAxisId].bTriggerRisingEdge = bTriggerRisingEdge;
                axisProbeCtrl[iPlcProgram][iAxisId].bStopAfterTrigged = bStopWhenProbeOn;
                axisProbeCtrl[iPlcProgram][iAxisId].TouchInputIndex = Convert.ToInt16(iProbeIndex - 64);
                tcClient[iPlcProgram].WriteAny(hAxisProbeCtrl[iPlcProgram][iAxisId], axisProbeCtrl[iPlcProgram][iAxisId]);
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisProbeFailed;
            }

            return 0;
        }

        /// <summary>
        /// Switches the probe off and clears the triggered flag and captured position in a single
        /// write, so a later MC_AxisGetProbeState reports false and 0 until the probe fires again.
        /// </summary>
        public int MC_AxisResetProbe(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                axisProbeCtrl[iPlcProgram][iAxisId] = (AxisProbeCtrl)tcClient[iPlcProgram].ReadAny(hAxisProbeCtrl[iPlcProgram][iAxisId], typeof(AxisProbeCtrl));
                axisProbeCtrl[iPlcProgram][iAxisId].bProbeOn = false;
                axisProbeCtrl[iPlcProgram][iAxisId].bTriggered = false;
                axisProbeCtrl[iPlcProgram][iAxisId].TriggeredEncPos = 0;
                tcClient[iPlcProgram].WriteAny(hAxisProbeCtrl[iPlcProgram][iAxisId], axisProbeCtrl[iPlcProgram][iAxisId]);
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisProbeFailed;
            }
            return 0;
        }
        /// <summary>
        /// Unlike the axis getters, this reads the probe block from the PLC on every call, so the
        /// result does not depend on notifications.
        /// </summary>
        public int MC_AxisGetProbeState(int iAxisId, out bool bTriggered, out double data, int iPlcProgram = 0) {
            bTriggered = false;
            data = 0;
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                axisProbeCtrl[iPlcProgram][iAxisId] = (AxisProbeCtrl)tcClient[iPlcProgram].ReadAny(hAxisProbeCtrl[iPlcProgram][iAxisId], typeof(AxisProbeCtrl));
                bTriggered = axisProbeCtrl[iPlcProgram][iAxisId].bTriggered;
                data = axisProbeCtrl[iPlcProgram][iAxisId].TriggeredEncPos;
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisProbeFailed;
            }
            return 0;
        }
        /// <summary>
        /// Creates and deletes a handle on each call. There is no catch, so a failure to create the
        /// handle, to read, or an index outside 64 to 71 reaches the caller as an exception, and
        /// err stays empty.
        /// </summary>
        public int MC_GetProbeInput(int probeIndex, out bool value, int iPlcProgram = 0) {
            value = false;
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            int inputHandle = tcClient[iPlcProgram].CreateVariableHandle("GVL_XFC.Input");
            try {
                // Eight bytes are read and decoded as eight booleans, one byte each.
                AdsStream dataStream = new AdsStream(8);
                BinaryReader br = new BinaryReader(dataStream);
                tcClient[iPlcProgram].Read(inputHandle, dataStream);
                dataStream.Position = 0;
                bool[] input = new bool[8];
                for (int i = 0; i < 8; i++) {
                    input[i] = br.ReadBoolean();
                }
                // Same 64 offset as MC_AxisProbeOn, over the eight booleans read from
                // GVL_XFC.Input. Only 64 to 71 are in range. Any other value throws here, to the
                // caller, after the temporary handle made above is deleted.
                value = input[probeIndex - 64];
            }
            finally {
                tcClient[iPlcProgram].DeleteVariableHandle(inputHandle);
            }
            return 0;
        }

        /// <summary>
        /// The stop deceleration and jerk are written as given, with no range check. They go out in
        /// the same write as bExecuteStop.
        /// </summary>
        public int MC_AxisStop(int iAxisId, double stopDec, double stopJerk, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                lock (locker) {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].bExecuteStop = true;
                    axisCtrl[iPlcProgram][iAxisId].stop_Dec = stopDec;
                    axisCtrl[iPlcProgram][iAxisId].stop_Jerk = stopJerk;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisStopMotionFailed;
            }
            return 0;
        }
        /// <summary>
        /// Sets only bExecuteStop, so stop_Dec and stop_Jerk keep whatever the PLC block already
        /// holds.
        /// </summary>
        public int MC_AxisStop(int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            try {
                lock (locker) {
                    axisCtrl[iPlcProgram][iAxisId] = (AxisCtrl)tcClient[iPlcProgram].ReadAny(hAxisCtrl[iPlcProgram][iAxisId], typeof(AxisCtrl));
                    axisCtrl[iPlcProgram][iAxisId].bExecuteStop = true;
                    tcClient[iPlcProgram].WriteAny(hAxisCtrl[iPlcProgram][iAxisId], axisCtrl[iPlcProgram][iAxisId]);
                }
            }
            catch (Exception e) {
                err[iPlcProgram] = e.Message;
                return (int)ErrorCode.ErrAxisStopMotionFailed;
            }
            return 0;
        }

        /// <summary>
        /// There is no try and no lock, so ADS failures reach the caller as exceptions. iPlcProgram
        /// comes before iAxisIdZ, so a positional call that gives a Z axis must pass the program
        /// index first. Leaving Z out sends -1.
        /// </summary>
        public int MC_CreateGroup(int iGroupId, int iAxisIdX, int iAxisIdY, int iPlcProgram = 0, int iAxisIdZ = -1) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].GroupID = (short)iGroupId;
            groupCtrl[iPlcProgram][iGroupId].AxisXID = (short)iAxisIdX;//0 index based
            groupCtrl[iPlcProgram][iGroupId].AxisYID = (short)iAxisIdY;
            groupCtrl[iPlcProgram][iGroupId].AxisZID = (short)iAxisIdZ;
            groupCtrl[iPlcProgram][iGroupId].bGroupEnable = true;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }
        /// <summary>
        /// Only clears bGroupEnable for the whole group, exactly as MC_GroupClose does. The axis
        /// argument is not sent.
        /// </summary>
        public int MC_GroupRemAxis(int iGroupId, int iAxisId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bGroupEnable = false;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);
            return 0;
        }
        /// <summary>
        /// Clears bGroupEnable. MC_GroupGetPathStatus then reports 0 without reading the group
        /// status.
        /// </summary>
        public int MC_GroupClose(int iGroupId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bGroupEnable = false;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Sets bGroupReset in the group control block. This code never clears it.
        /// </summary>
        public int MC_GroupResetError(int iGroupId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bGroupReset = true;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }
        /// <summary>
        /// Writes all five values with no range check and no exception handling.
        /// MC_GroupMoveLinearAbs later takes its speed from velHigh.
        /// </summary>
        public int MC_GroupSetParam(int iGroupId, double acc, double dec, double jerk, double velLow, double velHigh, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupParam[iPlcProgram][iGroupId] = (GroupParam)tcClient[iPlcProgram].ReadAny(hGroupParam[iPlcProgram][iGroupId], typeof(GroupParam));
            groupParam[iPlcProgram][iGroupId].acc = acc;
            groupParam[iPlcProgram][iGroupId].dec = dec;
            groupParam[iPlcProgram][iGroupId].jerk = jerk;
            groupParam[iPlcProgram][iGroupId].velLow = velLow;
            groupParam[iPlcProgram][iGroupId].velHigh = velHigh;
            tcClient[iPlcProgram].WriteAny(hGroupParam[iPlcProgram][iGroupId], groupParam[iPlcProgram][iGroupId]);

            return 0;
        }
        /// <summary>
        /// Replaces the whole path with a single segment and starts it. end needs at least two
        /// elements, with a third used as Z. The path is written before bStart is set, so the start
        /// sees the new segment. Entries 1 to 49 keep the other fields they had.
        /// </summary>
        public int MC_GroupMoveLinearAbs(int iGroupId, double[] end, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupParam[iPlcProgram][iGroupId] = (GroupParam)tcClient[iPlcProgram].ReadAny(hGroupParam[iPlcProgram][iGroupId], typeof(GroupParam));
            groupPath[iPlcProgram][iGroupId] = (GroupPath)tcClient[iPlcProgram].ReadAny(hGroupPath[iPlcProgram][iGroupId], typeof(GroupPath));
            for (int i = 0; i < 50; i++)
                groupPath[iPlcProgram][iGroupId].entry[i].Cmd = 4;//4  none
            groupPath[iPlcProgram][iGroupId].iPathCount = 1;
            groupPath[iPlcProgram][iGroupId].entry[0].Cmd = 0;
            groupPath[iPlcProgram][iGroupId].entry[0].EndX = end[0];
            groupPath[iPlcProgram][iGroupId].entry[0].EndY = end[1];
            if (end.Length > 2)
                groupPath[iPlcProgram][iGroupId].entry[0].EndZ = end[2];
            // The segment speed is velHigh as read from the PLC just above, not an argument. Call
            // MC_GroupSetParam first to change it.
            groupPath[iPlcProgram][iGroupId].entry[0].Vel = groupParam[iPlcProgram][iGroupId].velHigh;
            tcClient[iPlcProgram].WriteAny(hGroupPath[iPlcProgram][iGroupId], groupPath[iPlcProgram][iGroupId]);

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bStart = true;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Appends one segment after those already in the PLC. The slots are reset only when the
        /// count is zero. Example: with iPathCount 3, the count becomes 4 and the segment lands in
        /// entry[3]. At 50 entries, the next call throws IndexOutOfRangeException before anything
        /// is written. end and cen each need at least two elements.
        /// </summary>
        public int MC_GroupAddPath(int iGroupId, int cmd, int mode, double fvel, double[] end, double[] cen, int arrayElements, bool bOutput = false, bool bClockWise = false, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupPath[iPlcProgram][iGroupId] = (GroupPath)tcClient[iPlcProgram].ReadAny(hGroupPath[iPlcProgram][iGroupId], typeof(GroupPath));
            if (groupPath[iPlcProgram][iGroupId].iPathCount == 0) {
                for (int i = 0; i < 50; i++)
                    groupPath[iPlcProgram][iGroupId].entry[i].Cmd = 4;//4  none
            }

            groupPath[iPlcProgram][iGroupId].iPathCount++;
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].Cmd = (short)cmd;
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].EndX = end[0];
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].EndY = end[1];
            if (end.Length > 2)
                groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].EndZ = end[2];
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].CenterX = cen[0];
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].CenterY = cen[1];
            if (cen.Length > 2)
                groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].CenterZ = cen[2];
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].Vel = fvel;
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].bClockWise = bClockWise;
            groupPath[iPlcProgram][iGroupId].entry[groupPath[iPlcProgram][iGroupId].iPathCount - 1].bOutput = bOutput;
            tcClient[iPlcProgram].WriteAny(hGroupPath[iPlcProgram][iGroupId], groupPath[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Empties the path by zeroing the count and resetting every Cmd. Coordinates left in the
        /// entries stay until they are overwritten.
        /// </summary>
        public int MC_GroupResetPath(int iGroupId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupPath[iPlcProgram][iGroupId] = (GroupPath)tcClient[iPlcProgram].ReadAny(hGroupPath[iPlcProgram][iGroupId], typeof(GroupPath));
            groupPath[iPlcProgram][iGroupId].iPathCount = 0;
            for (int i = 0; i < 50; i++)
                groupPath[iPlcProgram][iGroupId].entry[i].Cmd = 4;
            tcClient[iPlcProgram].WriteAny(hGroupPath[iPlcProgram][iGroupId], groupPath[iPlcProgram][iGroupId]);
            return 0;
        }

        /// <summary>
        /// Returns the same GroupPath object held in the mirror, because it is a class. Changes the
        /// caller makes to it also change the mirror, until the next read replaces it.
        /// </summary>
        public int MC_ReadPath(int iGroupId, out GroupPath path, int iPlcProgram = 0) {
            path = new GroupPath();
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupPath[iPlcProgram][iGroupId] = (GroupPath)tcClient[iPlcProgram].ReadAny(hGroupPath[iPlcProgram][iGroupId], typeof(GroupPath));
            path = groupPath[iPlcProgram][iGroupId];
            return 0;
        }

        /// <summary>
        /// Sets only bStart on the segments already written. bStop is written back as read, so a
        /// true value left by MC_GroupStop is still in the block.
        /// </summary>
        public int MC_GroupMovePath(int iGroupId, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bStart = true;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Returns 0 for a disabled group without reading GroupSts. An enabled group returns its
        /// state field, which can also be 0.
        /// </summary>
        public int MC_GroupGetPathStatus(int iGroupId, out int pathStatus, int iPlcProgram = 0) {
            pathStatus = 0;
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }
            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            if (groupCtrl[iPlcProgram][iGroupId].bGroupEnable == false) {
                pathStatus = 0;
            }
            else {
                groupSts[iPlcProgram][iGroupId] = (GroupSts)tcClient[iPlcProgram].ReadAny(hGroupSts[iPlcProgram][iGroupId], typeof(GroupSts));
                pathStatus = groupSts[iPlcProgram][iGroupId].state;
            }

            return 0;
        }

        /// <summary>
        /// Replaces the whole path with cmd.Length segments in one write. vel, end, cen, bClockWise
        /// and bOutput must each hold at least cmd.Length items. More than 50 segments throw before
        /// the write, so the PLC path stays unchanged.
        /// </summary>
        public int MC_GroupAddMultiPath(int iGroupId, int[] cmd, int[] mode, double[] vel, double[][] end, double[][] cen, int[] arrayElements, bool[] bClockWise, bool[] bOutput, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupPath[iPlcProgram][iGroupId] = (GroupPath)tcClient[iPlcProgram].ReadAny(hGroupPath[iPlcProgram][iGroupId], typeof(GroupPath));
            groupPath[iPlcProgram][iGroupId].iPathCount = 0;
            for (int i = 0; i < 50; i++)
                groupPath[iPlcProgram][iGroupId].entry[i].Cmd = 4;
            for (int i = 0; i < cmd.Length; i++) {
                groupPath[iPlcProgram][iGroupId].iPathCount++;
                groupPath[iPlcProgram][iGroupId].entry[i].Cmd = (short)cmd[i];
                groupPath[iPlcProgram][iGroupId].entry[i].EndX = end[i][0];
                groupPath[iPlcProgram][iGroupId].entry[i].EndY = end[i][1];
                if (end[i].Length > 2)
                    groupPath[iPlcProgram][iGroupId].entry[i].EndZ = end[i][2];
                groupPath[iPlcProgram][iGroupId].entry[i].CenterX = cen[i][0];
                groupPath[iPlcProgram][iGroupId].entry[i].CenterY = cen[i][1];
                if (cen[i].Length > 2)
                    groupPath[iPlcProgram][iGroupId].entry[i].CenterZ = cen[i][2];
                groupPath[iPlcProgram][iGroupId].entry[i].Vel = vel[i];
                groupPath[iPlcProgram][iGroupId].entry[i].bClockWise = bClockWise[i];
                groupPath[iPlcProgram][iGroupId].entry[i].bOutput = bOutput[i];
            }
            tcClient[iPlcProgram].WriteAny(hGroupPath[iPlcProgram][iGroupId], groupPath[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Clears bStart and sets bStop in one write. The stop mode argument is not sent.
        /// </summary>
        public int MC_GroupStop(int iGroupId, int stopMode = 0, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            groupCtrl[iPlcProgram][iGroupId] = (GroupCtrl)tcClient[iPlcProgram].ReadAny(hGroupCtrl[iPlcProgram][iGroupId], typeof(GroupCtrl));
            groupCtrl[iPlcProgram][iGroupId].bStart = false;
            groupCtrl[iPlcProgram][iGroupId].bStop = true;
            tcClient[iPlcProgram].WriteAny(hGroupCtrl[iPlcProgram][iGroupId], groupCtrl[iPlcProgram][iGroupId]);

            return 0;
        }

        /// <summary>
        /// Each attempt creates a handle for one output element and then writes and reads back up
        /// to three times. A matching read deletes the handle and returns 0. Without a match, the
        /// handle is deleted and 0 is still returned. An exception retries the whole attempt, and
        /// the third one is rethrown to the caller without setting err.
        /// </summary>
        public int MC_SetDoBit(int iPortIndex, int value, int iPlcProgram = 0) {
            // Only 1 switches the output on. Any other value writes false, and for values other
            // than 0 the read-back (0 or 1) never matches, so all three writes happen before 0 is
            // returned.
            bool bValue = value == 1;
            err[iPlcProgram] = "";
            int rt = 0;
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                rt = (int)ErrorCode.ErrControllerNotConnected;
            }
            else {
                for (int tryTime = 0; tryTime < 3; tryTime++) {
                    try {
                        int v;
                        int hOutput = tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.digitOutput[{0}]", iPortIndex));
                        for (int i = 0; i < 3; i++) {
                            tcClient[iPlcProgram].WriteAny(hOutput, bValue);
                            // The output element is read back as the one-byte bool it is, so the
                            // outputs after it do not take part in the comparison with value.
                            v = (bool)tcClient[iPlcProgram].ReadAny(hOutput, typeof(bool)) ? 1 : 0;
                            if (v == value) {
                                tcClient[iPlcProgram].DeleteVariableHandle(hOutput);
                                rt = 0;
                                return rt;
                            }
                        }
                        //not confirmed here, but always return success.
                        tcClient[iPlcProgram].DeleteVariableHandle(hOutput);
                        rt = 0;
                    }
                    catch (Exception) {
                        if (tryTime == 2) {
                            throw;
                        }
                        continue;
                    }

                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// value stays -1 until a read succeeds. Three failed attempts rethrow the last exception
        /// to the caller.
        /// </summary>
        public int MC_GetDoBitValue(int iPortIndex, out int value, int iPlcProgram = 0) {
            value = -1;
            err[iPlcProgram] = "";
            int rt = 0;
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                rt = (int)ErrorCode.ErrControllerNotConnected;
            }
            else {
                for (int tryTime = 0; tryTime < 3; tryTime++) {
                    try {
                        int hOutput = tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.digitOutput[{0}]", iPortIndex));
                        value = (bool)tcClient[iPlcProgram].ReadAny(hOutput, typeof(bool)) ? 1 : 0;
                        tcClient[iPlcProgram].DeleteVariableHandle(hOutput);
                        rt = 0;
                    }
                    catch (Exception) {
                        if (tryTime == 2) {
                            throw;
                        }
                        continue;
                    }

                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Same three-attempt pattern on GVL.digitInput. value stays 0 when the call throws.
        /// </summary>
        public int MC_GetDiBitValue(int iPortIndex, out int value, int iPlcProgram = 0) {
            value = 0;
            err[iPlcProgram] = "";
            int rt = 0;
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                rt = (int)ErrorCode.ErrControllerNotConnected;
            }
            else {
                for (int tryTime = 0; tryTime < 3; tryTime++) {
                    try {
                        int hInput = tcClient[iPlcProgram].CreateVariableHandle(string.Format("GVL.digitInput[{0}]", iPortIndex));
                        value = (bool)tcClient[iPlcProgram].ReadAny(hInput, typeof(bool)) ? 1 : 0;
                        tcClient[iPlcProgram].DeleteVariableHandle(hInput);
                        rt = 0;
                    }
                    catch (Exception) {
                        if (tryTime == 2) {
                            throw;
                        }
                        continue;
                    }
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Reads count bytes from the start of GVL.digitInput and turns each one into 0 or 1. A
        /// count larger than the PLC array makes the read fail three times, and the exception
        /// reaches the caller.
        /// </summary>
        public int MC_GetDiValue(int count, out int[] value, int iPlcProgram = 0) {
            value = new int[count];
            err[iPlcProgram] = "";
            int rt = 0;
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                rt = (int)ErrorCode.ErrControllerNotConnected;
            }
            else {
                for (int tryTime = 0; tryTime < 3; tryTime++) {
                    try {
                        int hInput = tcClient[iPlcProgram].CreateVariableHandle("GVL.digitInput");
                        AdsStream dataStream = new AdsStream(count);
                        BinaryReader br = new BinaryReader(dataStream);
                        tcClient[iPlcProgram].Read(hInput, dataStream);
                        dataStream.Position = 0;
                        for (int i = 0; i < count; i++) {
                            value[i] = br.ReadBoolean() ? 1 : 0;
                        }
                        tcClient[iPlcProgram].DeleteVariableHandle(hInput);
                        rt = 0;
                    }
                    catch (Exception) {
                        if (tryTime == 2) {
                            throw;
                        }
                        continue;
                    }
                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Same as MC_GetDiValue but on GVL.digitOutput.
        /// </summary>
        public int MC_GetDoValue(int count, out int[] value, int iPlcProgram = 0) {
            value = new int[count];
            err[iPlcProgram] = "";
            int rt = 0;
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                rt = (int)ErrorCode.ErrControllerNotConnected;
            }
            else {
                for (int tryTime = 0; tryTime < 3; tryTime++) {
                    try {
                        int hOutput = tcClient[iPlcProgram].CreateVariableHandle("GVL.digitOutput");
                        AdsStream dataStream = new AdsStream(count);
                        BinaryReader br = new BinaryReader(dataStream);
                        tcClient[iPlcProgram].Read(hOutput, dataStream);
                        dataStream.Position = 0;
                        for (int i = 0; i < count; i++) {
                            value[i] = br.ReadBoolean() ? 1 : 0;
                        }
                        tcClient[iPlcProgram].DeleteVariableHandle(hOutput);
                        rt = 0;
                    }
                    catch (Exception) {
                        if (tryTime == 2) {
                            throw;
                        }
                        continue;
                    }

                    break;
                }
            }

            return rt;
        }

        /// <summary>
        /// Writes both whole arrays through temporary handles, with no try. The axisParam argument
        /// hides the field of the same name, so the local mirror is not updated, and the move
        /// overloads keep comparing against older values.
        /// </summary>
        public int MC_Config(AxisParam[] axisParam, AxisLmtStopParam[] axisStopParam, int iPlcProgram = 0) {
            err[iPlcProgram] = "";
            if (tcClient[iPlcProgram] == null) {
                err[iPlcProgram] = "PLC Not Connected!";
                return (int)ErrorCode.ErrControllerNotConnected;
            }

            int hAxisParam = tcClient[iPlcProgram].CreateVariableHandle("GVL.axisParam");
            tcClient[iPlcProgram].WriteAny(hAxisParam, axisParam);
            tcClient[iPlcProgram].DeleteVariableHandle(hAxisParam);

            int hAxisStopParam = tcClient[iPlcProgram].CreateVariableHandle("GVL.axisStopParam");
            tcClient[iPlcProgram].WriteAny(hAxisStopParam, axisStopParam);
            tcClient[iPlcProgram].DeleteVariableHandle(hAxisStopParam);

            return 0;
        }

        /// <summary>
        /// Holds the message of the last call on that program. Methods that let exceptions escape
        /// leave whatever was stored before, often an empty string.
        /// </summary>
        public string MC_GetLastError(int iPlcProgram = 0) {
            return err[iPlcProgram];
        }
        
        /// <summary>
        /// Reads the soft-limit block from the PLC every call. The struct is returned as a copy.
        /// </summary>
        public int MC_ReadSoftLimitParam(int iAxisId, out AxisSoftLimit softLmt, int iPlcProgram = 0) {
            lock (locker) {
                softLmt = new AxisSoftLimit();
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisSoftLmt[iPlcProgram][iAxisId] = (AxisSoftLimit)tcClient[iPlcProgram].ReadAny(hAxisSoftLmt[iPlcProgram][iAxisId], typeof(AxisSoftLimit));
                    softLmt = axisSoftLmt[iPlcProgram][iAxisId];
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrControllerFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes the caller's struct as is, with no prior read, so every field, including bRead
        /// and bWrite, comes from the argument.
        /// </summary>
        public int MC_WriteSoftLimitParam(int iAxisId, AxisSoftLimit _axisSoftLmt, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisSoftLmt[iPlcProgram][iAxisId] = _axisSoftLmt;
                    tcClient[iPlcProgram].WriteAny(hAxisSoftLmt[iPlcProgram][iAxisId], _axisSoftLmt);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrControllerFailed;
                }
                return 0;
            }
        }

        /// <summary>
        /// Writes the caller's cam block directly and keeps a copy in the mirror. Since it is a C#
        /// struct, its default layout is sequential.
        /// </summary>
        public int MC_StartCam(int iAxisId, AxisCamCtrl _axisCamCtrl, int iPlcProgram = 0) {
            lock (locker) {
                err[iPlcProgram] = "";
                if (tcClient[iPlcProgram] == null) {
                    err[iPlcProgram] = "PLC Not Connected!";
                    return (int)ErrorCode.ErrControllerNotConnected;
                }

                try {
                    axisCamCtrl[iPlcProgram][iAxisId] = _axisCamCtrl;
                    tcClient[iPlcProgram].WriteAny(hAxisCamCtrl[iPlcProgram][iAxisId], _axisCamCtrl);
                }
                catch (Exception e) {
                    err[iPlcProgram] = e.Message;
                    return (int)ErrorCode.ErrControllerFailed;
                }
                return 0;
            }
        }





        /// <summary>
        /// One client per program index. A null entry is what every connection check tests.
        /// </summary>
        private TcAdsClient[] tcClient = new TcAdsClient[4];
        /// <summary>
        /// Handles indexed by program and axis. Zero means no handle, which MC_Close relies on to
        /// skip entries.
        /// </summary>
        private int[][] hAxisCtrl = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        private int[][] hAxisParam = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        private int[][] hAxisSts = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        /// <summary>
        /// One whole-array handle per program.
        /// </summary>
        private int[] hAxesSts = new int[4];
        private int[][] hAxisStopParam = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        private int[][] hAxisProbeCtrl = new int[][] { new int[60], new int[60], new int[60], new int[60] };

        /// <summary>
        /// Static, so one lock is shared by every instance and every program index. Many group,
        /// probe and I/O methods do not take it.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Local copies of the last structures read or written per program and axis. axisCtrl and
        /// axisParam also carry the move timestamp and the values the move overloads compare
        /// against.
        /// </summary>
        private AxisCtrl[][] axisCtrl = new AxisCtrl[][] { new AxisCtrl[60], new AxisCtrl[60], new AxisCtrl[60], new AxisCtrl[60] };
        private AxisParam[][] axisParam = new AxisParam[][] { new AxisParam[60], new AxisParam[60], new AxisParam[60], new AxisParam[60] };
        private AxisSts[][] axisSts = new AxisSts[][] { new AxisSts[60], new AxisSts[60], new AxisSts[60], new AxisSts[60] };

        private int[][] hAxisSoftLmt = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        private int[][] hAxisCamCtrl = new int[][] { new int[60], new int[60], new int[60], new int[60] };
        private AxisSoftLimit[][] axisSoftLmt = new AxisSoftLimit[][] { new AxisSoftLimit[60], new AxisSoftLimit[60], new AxisSoftLimit[60], new AxisSoftLimit[60] };
        private AxisCamCtrl[][] axisCamCtrl = new AxisCamCtrl[][] { new AxisCamCtrl[60], new AxisCamCtrl[60], new AxisCamCtrl[60], new AxisCamCtrl[60] };
       
        
        private AxisLmtStopParam[][] axisStopParam = new AxisLmtStopParam[][] { new AxisLmtStopParam[60], new AxisLmtStopParam[60], new AxisLmtStopParam[60], new AxisLmtStopParam[60] };
        private AxisProbeCtrl[][] axisProbeCtrl = new AxisProbeCtrl[][] { new AxisProbeCtrl[60], new AxisProbeCtrl[60], new AxisProbeCtrl[60], new AxisProbeCtrl[60] };
        

        /// <summary>
        /// Group handles indexed by program and group, ten groups each.
        /// </summary>
        private int[][] hGroupCtrl = new int[][] { new int[10], new int[10], new int[10], new int[10] };
        private int[][] hGroupParam = new int[][] { new int[10], new int[10], new int[10], new int[10] };
        private int[][] hGroupPath = new int[][] { new int[10], new int[10], new int[10], new int[10] };
        private int[][] hGroupSts = new int[][] { new int[10], new int[10], new int[10], new int[10] };

        /// <summary>
        /// Group mirrors. GroupPath entries are class references, which MC_ReadPath hands out
        /// directly.
        /// </summary>
        private GroupCtrl[][] groupCtrl = new GroupCtrl[][] { new GroupCtrl[10], new GroupCtrl[10], new GroupCtrl[10], new GroupCtrl[10] };
        private GroupParam[][] groupParam = new GroupParam[][] { new GroupParam[10], new GroupParam[10], new GroupParam[10], new GroupParam[10] };
        private GroupPath[][] groupPath = new GroupPath[][] { new GroupPath[10], new GroupPath[10], new GroupPath[10], new GroupPath[10] };
        private GroupSts[][] groupSts = new GroupSts[][] { new GroupSts[10], new GroupSts[10], new GroupSts[10], new GroupSts[10] };

        /// <summary>
        /// One message per program index, read by MC_GetLastError.
        /// </summary>
        private string[] err = new string[] { "", "", "", "" };

        /// <summary>
        /// Set by MC_Open and read by MC_Close and the notification handler. Both counts start at
        /// 0, so before any open nothing is walked or copied.
        /// </summary>
        private int AxisCount = 0;
        private int GroupCount = 0;


        /// <summary>
        /// Marshalled as one block by ReadAny and WriteAny. Field order and the MarshalAs sizes (I1
        /// for one-byte bools, R8 for doubles, I2 for shorts) must match the PLC structure, or
        /// every later field shifts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AxisCtrl {
            [MarshalAs(UnmanagedType.I1)]
            public bool bEnable;
            [MarshalAs(UnmanagedType.I1)]
            public bool bEnableFW;
            [MarshalAs(UnmanagedType.I1)]
            public bool bEnableBW;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteSetActPos;
            [MarshalAs(UnmanagedType.I1)]
            public bool bClearPositionLag;
            [MarshalAs(UnmanagedType.R8)]
            public double set_act_pos;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteReset;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteResetSts;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteHome;
            [MarshalAs(UnmanagedType.R8)]
            public double calibrationPosition;
            [MarshalAs(UnmanagedType.I2)]
            public short homingMode;
            [MarshalAs(UnmanagedType.I2)]
            public short homeDir;
            [MarshalAs(UnmanagedType.R8)]
            public double homeAcc;
            [MarshalAs(UnmanagedType.R8)]
            public double homeDec;
            [MarshalAs(UnmanagedType.R8)]
            public double homeJerk;
            [MarshalAs(UnmanagedType.R8)]
            public double homeVelHigh;
            [MarshalAs(UnmanagedType.R8)]
            public double homeVelLow;
            [MarshalAs(UnmanagedType.R8)]
            public double homeCrossDist;//尽量在一侧Trigger
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteMoveRel;
            [MarshalAs(UnmanagedType.R8)]
            public double moveRelPos;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteMoveAbs;
            [MarshalAs(UnmanagedType.R8)]
            public double moveAbsPos;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteMoveVel;
            [MarshalAs(UnmanagedType.R8)]
            public double moveVelVel;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 moveVelDir;
            [MarshalAs(UnmanagedType.I1)]
            public bool bExecuteStop;
            [MarshalAs(UnmanagedType.R8)]
            public double stop_Dec;
            [MarshalAs(UnmanagedType.R8)]
            public double stop_Jerk;
            /// <summary>
            /// Set from GetTimeSpam by the position moves and compared with AxisSts.timeStamp in
            /// MC_WaitAxisMoveDone.
            /// </summary>
            [MarshalAs(UnmanagedType.I8)]
            public long timeStamp;
        }

        /// <summary>
        /// Speed parameters for one axis. The move overloads compare against the copy of this kept
        /// in axisParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AxisParam {
            [MarshalAs(UnmanagedType.R8)]
            public double vel;
            [MarshalAs(UnmanagedType.R8)]
            public double acc;
            [MarshalAs(UnmanagedType.R8)]
            public double dec;
            [MarshalAs(UnmanagedType.R8)]
            public double jerk;
        }

        /// <summary>
        /// Written only as a whole array by MC_Config.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AxisLmtStopParam {
            [MarshalAs(UnmanagedType.R8)]
            public double dec;
            [MarshalAs(UnmanagedType.R8)]
            public double jerk;
        }

        /// <summary>
        /// Received whole from each notification. SizeConst 60 matches the 60 entries of
        /// _localAxisSts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AxesSts {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
            public AxisSts[] axisSts = new AxisSts[60];
        };

        /// <summary>
        /// Group control block. bStart and bStop are set by the group start and stop methods, and
        /// bGroupEnable by create, close and remove.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GroupCtrl {
            [MarshalAs(UnmanagedType.I2)]
            public short GroupID;
            [MarshalAs(UnmanagedType.I1)]
            public bool bGroupEnable;
            [MarshalAs(UnmanagedType.I1)]
            public bool bGroupReset;
            [MarshalAs(UnmanagedType.I1)]
            public bool bClearPath;

            [MarshalAs(UnmanagedType.I1)]
            public bool bStart;
            [MarshalAs(UnmanagedType.I1)]
            public bool bStop;

            [MarshalAs(UnmanagedType.I2)]
            public short AxisXID;//0 index based    //-1 means invalid
            [MarshalAs(UnmanagedType.I2)]
            public short AxisYID;
            [MarshalAs(UnmanagedType.I2)]
            public short AxisZID;
            [MarshalAs(UnmanagedType.I2)]
            public short DOBit;
        }

        /// <summary>
        /// Group speed parameters. velHigh doubles as the speed of MC_GroupMoveLinearAbs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GroupParam {
            [MarshalAs(UnmanagedType.R8)]
            public double acc;
            [MarshalAs(UnmanagedType.R8)]
            public double dec;
            [MarshalAs(UnmanagedType.R8)]
            public double jerk;
            [MarshalAs(UnmanagedType.R8)]
            public double velLow;
            [MarshalAs(UnmanagedType.R8)]
            public double velHigh;
        }

        /// <summary>
        /// Count plus a fixed 50 entries. The append methods increase iPathCount and use it as the
        /// next index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GroupPath {
            [MarshalAs(UnmanagedType.I2)]
            public Int16 iPathCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public Entry[] entry = new Entry[50];
        }

        /// <summary>
        /// Read only when the group is enabled. state is what MC_GroupGetPathStatus returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GroupSts {
            [MarshalAs(UnmanagedType.I1)]
            public bool bGroupError;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 GroupErrorId;
            [MarshalAs(UnmanagedType.I1)]
            public bool bBusy;
            [MarshalAs(UnmanagedType.I1)]
            public bool bReady;
            [MarshalAs(UnmanagedType.I1)]
            public bool bDone;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 iRemainPath;
            [MarshalAs(UnmanagedType.I4)]
            public int state;
        }

        /// <summary>
        /// Probe block read and written whole by the three probe methods. TouchInputIndex holds the
        /// caller's index minus 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class AxisProbeCtrl {
            [MarshalAs(UnmanagedType.I1)]
            public bool bProbeOn;
            [MarshalAs(UnmanagedType.I1)]
            public bool bTriggerRisingEdge;//if false, trigger falling edge.
            [MarshalAs(UnmanagedType.I1)]
            public bool bStopAfterTrigged;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 TouchInputIndex;
            [MarshalAs(UnmanagedType.I1)]
            public bool bTriggered;
            [MarshalAs(UnmanagedType.R8)]
            public double TriggeredEncPos;
        }


        /// <summary>
        /// Sent as given by MC_StartCam.
        /// </summary>
        public struct AxisCamCtrl {
            [MarshalAs(UnmanagedType.I1)]
            public bool bEnable;
            [MarshalAs(UnmanagedType.I2)]
            public short mode;
            [MarshalAs(UnmanagedType.I2)]
            public short direction;
            [MarshalAs(UnmanagedType.R8)]
            public double firstOnPosition;
            [MarshalAs(UnmanagedType.R8)]
            public double lastOnPosition;
            [MarshalAs(UnmanagedType.R8)]
            public double duration;
            [MarshalAs(UnmanagedType.I2)]
            public short outputIndex;
        }
        
        /// <summary>
        /// Read and written whole by the soft-limit methods.
        /// </summary>
        public struct AxisSoftLimit {
            [MarshalAs(UnmanagedType.I1)]
            public bool bRead;
            [MarshalAs(UnmanagedType.I1)]
            public bool bWrite;
            [MarshalAs(UnmanagedType.I1)]
            public bool bPosLimitEnable;
            [MarshalAs(UnmanagedType.I1)]
            public bool bNegLimitEnable;
            [MarshalAs(UnmanagedType.R8)]
            public double posLimitPosition;
            [MarshalAs(UnmanagedType.R8)]
            public double negLimitPosition;
        }

        /// <summary>
        /// A struct, so every assignment from the cache makes a copy. state and timeStamp together
        /// drive MC_WaitAxisMoveDone.
        /// </summary>
        public struct AxisSts {
            [MarshalAs(UnmanagedType.R8)]
            public double actPos;
            [MarshalAs(UnmanagedType.R8)]
            public double cmdPos;
            [MarshalAs(UnmanagedType.R8)]
            public double targetPos;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 state;
            [MarshalAs(UnmanagedType.U4)]
            public uint motionIOSts;
            [MarshalAs(UnmanagedType.I1)]
            public bool bError;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 errorId;
            [MarshalAs(UnmanagedType.I1)]
            public bool bBusy;
            [MarshalAs(UnmanagedType.I1)]
            public bool bReady;
            [MarshalAs(UnmanagedType.I1)]
            public bool bHomeDone;
            [MarshalAs(UnmanagedType.I1)]
            public bool bHomeSucceed;
            [MarshalAs(UnmanagedType.I1)]
            public bool bHomeBusy;
            [MarshalAs(UnmanagedType.I2)]
            public short homeStep;
            [MarshalAs(UnmanagedType.I1)]
            public bool bInGroup;
            [MarshalAs(UnmanagedType.I2)]
            public short iGroupId;
            [MarshalAs(UnmanagedType.I8)]
            public long timeStamp;
        }

        /// <summary>
        /// One path segment. Cmd is set by the path methods, and Mode is never written by them.
        /// </summary>
        public struct Entry {
            [MarshalAs(UnmanagedType.I2)]
            public Int16 Cmd;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 Mode;
            [MarshalAs(UnmanagedType.R8)]
            public double Vel;
            [MarshalAs(UnmanagedType.R8)]
            public double EndX;
            [MarshalAs(UnmanagedType.R8)]
            public double EndY;
            [MarshalAs(UnmanagedType.R8)]
            public double EndZ;
            [MarshalAs(UnmanagedType.R8)]
            public double CenterX;
            [MarshalAs(UnmanagedType.R8)]
            public double CenterY;
            [MarshalAs(UnmanagedType.R8)]
            public double CenterZ;
            [MarshalAs(UnmanagedType.I1)]
            public bool bClockWise;

            [MarshalAs(UnmanagedType.I1)]
            public bool bOutput;
        }

        /// <summary>
        /// Each value is one below the one before it, starting at -10000. Success is 0 and never
        /// one of these values.
        /// </summary>
        public enum ErrorCode : int {
            ErrControllerFailed = -10000,
            ErrDeleteVarHandleFailed = ErrControllerFailed - 1,
            ErrStartStopPLCFailed = ErrDeleteVarHandleFailed - 1,
            ErrControllerNotConnected = ErrStartStopPLCFailed - 1,
            ErrResetPLCFailed = ErrControllerNotConnected - 1,
            ErrAxisServoOnOffFailed = ErrResetPLCFailed - 1,    //-10005
            ErrAxisResetFailed = ErrAxisServoOnOffFailed - 1,
            ErrAxisGetMotionIOFailed = ErrAxisResetFailed - 1,
            ErrAxisGetStateFailed = ErrAxisGetMotionIOFailed - 1,
            ErrAxisGetAllStateFailed = ErrAxisGetStateFailed - 1,
            ErrAxisGetCmdPosFailed = ErrAxisGetAllStateFailed - 1,
            ErrAxisGetActPosFailed = ErrAxisGetCmdPosFailed - 1,
            ErrAxisGetTargetPosFailed = ErrAxisGetActPosFailed - 1,
            ErrAxisParameterError = ErrAxisGetTargetPosFailed - 1,
            ErrAxisSetParamFailed = ErrAxisParameterError - 1,
            ErrAxisMoveRelFailed = ErrAxisSetParamFailed - 1,
            /// <summary>
            /// MoveRel is -10015, so this value is -10016. The chain ends at ErrAxisProbeFailed,
            /// -10023.
            /// </summary>
            ErrAxisMoveAbsFailed = ErrAxisMoveRelFailed - 1,    //-10015
            ErrAxisMoveVelFailed = ErrAxisMoveAbsFailed - 1,
            ErrAxisStartHomeFailed = ErrAxisMoveVelFailed - 1,
            ErrAxisSetCmdPosFailed = ErrAxisStartHomeFailed - 1,
            ErrAxisSetActPosFailed = ErrAxisSetCmdPosFailed - 1,
            ErrAxisSetCmdAndActPosFailed = ErrAxisSetActPosFailed - 1,
            ErrAxisStopMotionFailed = ErrAxisSetCmdAndActPosFailed - 1,
            ErrAxisProbeFailed = ErrAxisStopMotionFailed - 1
        }
    }
}
