/*
 * Exercises the group calls of BeckHoffMotionControl on group 0. Each test calls an MC_ method,
 * expects 0 for success, then reads the GVL group symbols through the base class's second client
 * to see what the call wrote. The tests cover creating, parameterizing, resetting and closing a
 * group, building and replacing the path table, and starting and stopping motion.
 */
using BHMotion;
using Xunit;
using static BHMotion.BeckHoffMotionControl;

namespace BHMotion.Tests {
    public class GroupTests : PlcTest {
        /// <summary>
        /// The net id differs from IoTests', so the two classes talk to separate PlcStandIn
        /// instances when run in parallel.
        /// </summary>
        public GroupTests() : base("127.0.0.3.1.1") {
        }

        GroupCtrl Ctrl() {
            return Read<GroupCtrl>("GVL.groupCtrl[0]");
        }

        GroupPath Path() {
            return Read<GroupPath>("GVL.groupPath[0]");
        }

        [Fact]
        public void GroupIsCreatedParameterizedResetAndClosed() {
            Assert.Equal(0, Mc.MC_CreateGroup(0, 1, 0, 0, 2));
            GroupCtrl ctrl = Ctrl();
            Assert.Equal(((short)0, (short)1, (short)0, (short)2, true), (ctrl.GroupID, ctrl.AxisXID, ctrl.AxisYID, ctrl.AxisZID, ctrl.bGroupEnable));
            Assert.Equal(0, Mc.MC_GroupSetParam(0, 10, 20, 30, 40, 50));
            GroupParam param = Read<GroupParam>("GVL.groupParam[0]");
            Assert.Equal((10, 20, 30, 40, 50), (param.acc, param.dec, param.jerk, param.velLow, param.velHigh));
            Assert.Equal(0, Mc.MC_GroupResetError(0));
            Assert.True(Ctrl().bGroupReset);

            // Removing axis 1, the group's X axis, turns bGroupEnable off.
            Assert.Equal(0, Mc.MC_GroupRemAxis(0, 1));
            Assert.False(Ctrl().bGroupEnable);
            Mc.MC_CreateGroup(0, 0, 1);
            // With only X and Y given, Z reads back as -1.
            Assert.Equal(-1, Ctrl().AxisZID);
            Assert.Equal(0, Mc.MC_GroupClose(0));
            Assert.False(Ctrl().bGroupEnable);
        }

        [Fact]
        public void LinearMoveReplacesThePathWithOneSegmentAtHighSpeed() {
            // velHigh is 80, the speed the linear segment is expected to take.
            Mc.MC_GroupSetParam(0, 1, 1, 0, 5, 80);
            Mc.MC_GroupAddPath(0, 1, 0, 10, new double[] { 1, 1 }, new double[] { 0, 0 }, 2);
            Mc.MC_GroupAddPath(0, 1, 0, 10, new double[] { 2, 2 }, new double[] { 0, 0 }, 2);
            Assert.Equal(0, Mc.MC_GroupMoveLinearAbs(0, new double[] { 4, 5, 6 }));
            GroupPath path = Path();
            // The two paths added above are gone, so the move leaves a single entry.
            Assert.Equal(1, path.iPathCount);
            Entry entry = path.entry[0];
            Assert.Equal(((short)0, 4, 5, 6, 80), (entry.Cmd, entry.EndX, entry.EndY, entry.EndZ, entry.Vel));
            // The entry after the last segment holds Cmd 4, as it does after AddPath and ResetPath
            // below.
            Assert.Equal(4, path.entry[1].Cmd);
            Assert.True(Ctrl().bStart);
        }

        [Fact]
        public void PathEntriesAppendReplaceAndStartAgainAfterReset() {
            Assert.Equal(0, Mc.MC_GroupAddPath(0, 0, 0, 10, new double[] { 1, 2 }, new double[] { 0, 0 }, 2));
            // With a count of 3, the Z end and all three center values are stored, along with the
            // clockwise and output flags.
            Assert.Equal(0, Mc.MC_GroupAddPath(0, 2, 0, 20, new double[] { 3, 4, 5 }, new double[] { 6, 7, 8 }, 3, true, true));
            Assert.Equal(0, Mc.MC_ReadPath(0, out GroupPath path));
            Assert.Equal(2, path.iPathCount);
            Assert.Equal(((short)0, 1, 2, 10), (path.entry[0].Cmd, path.entry[0].EndX, path.entry[0].EndY, path.entry[0].Vel));
            Entry second = path.entry[1];
            Assert.Equal(((short)2, 3, 4, 5, 6, 7, 8, 20, true, true),
                (second.Cmd, second.EndX, second.EndY, second.EndZ, second.CenterX, second.CenterY, second.CenterZ, second.Vel, second.bClockWise, second.bOutput));
            Assert.Equal(4, path.entry[2].Cmd);

            // Reset brings the count to 0, and the next AddPath writes entry 0 again.
            Assert.Equal(0, Mc.MC_GroupResetPath(0));
            Assert.Equal((0, (short)4), (Path().iPathCount, Path().entry[1].Cmd));
            Mc.MC_GroupAddPath(0, 1, 0, 30, new double[] { 9, 9 }, new double[] { 0, 0 }, 2);
            Assert.Equal((1, (short)1, 9.0), (Path().iPathCount, Path().entry[0].Cmd, Path().entry[0].EndX));

            // MultiPath replaces the table rather than appending, so two inputs give a count of 2,
            // not 3. Arrays are indexed per segment: the first segment takes velocity 11 and
            // output true, the second center 5 and clockwise true.
            Assert.Equal(0, Mc.MC_GroupAddMultiPath(0, new[] { 2, 3 }, new int[2], new double[] { 11, 12 },
                new[] { new double[] { 1, 1 }, new double[] { 2, 2 } }, new[] { new double[] { 0, 0 }, new double[] { 5, 5 } },
                new int[2], new[] { false, true }, new[] { true, false }));
            path = Path();
            Assert.Equal(2, path.iPathCount);
            Assert.Equal(((short)2, 11, true), (path.entry[0].Cmd, path.entry[0].Vel, path.entry[0].bOutput));
            Assert.Equal(((short)3, 5, true), (path.entry[1].Cmd, path.entry[1].CenterX, path.entry[1].bClockWise));
        }

        [Fact]
        public void PathStartsAndReportsItsStatusOnlyWhileEnabled() {
            // State 3 is written while the group is not yet enabled, so status reads 0 at first
            // and shows 3 only after CreateGroup.
            Write("GVL.groupSts[0]", new GroupSts { state = 3 });
            Assert.Equal(0, Mc.MC_GroupGetPathStatus(0, out int status));
            Assert.Equal(0, status);
            Mc.MC_CreateGroup(0, 0, 1);
            Mc.MC_GroupGetPathStatus(0, out status);
            Assert.Equal(3, status);
            Assert.Equal(0, Mc.MC_GroupMovePath(0));
            Assert.True(Ctrl().bStart);
        }

        [Fact]
        public void StopClearsTheStart() {
            Mc.MC_GroupMovePath(0);
            Assert.Equal(0, Mc.MC_GroupStop(0));
            GroupCtrl ctrl = Ctrl();
            // Stop sets bStop and clears the bStart that MovePath set.
            Assert.True(ctrl.bStop && !ctrl.bStart);
        }
    }
}
