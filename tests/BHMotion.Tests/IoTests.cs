/*
 * Checks the digital output and input calls. Outputs are set through the library and read back by
 * bit, as an array and as raw PLC bytes, while inputs are written straight to the PLC and read
 * through the library.
 */
using BHMotion;
using Xunit;

namespace BHMotion.Tests {
    public class IoTests : PlcTest {
        public IoTests() : base("127.0.0.4.1.1") {
        }

        [Fact]
        public void OutputBitsReadBackAloneAndTogether() {
            Assert.Equal(0, Mc.MC_SetDoBit(1, 1));
            Assert.Equal(0, Mc.MC_SetDoBit(3, 1));
            Assert.Equal(0, Mc.MC_GetDoBitValue(1, out int bit));
            Assert.Equal(1, bit);
            Mc.MC_GetDoBitValue(2, out bit);
            Assert.Equal(0, bit);
            // Bits 1 and 3 are set and index 0 comes first, so the first four read 0,1,0,1, stored
            // as one byte per output.
            Assert.Equal(0, Mc.MC_GetDoValue(4, out int[] outputs));
            Assert.Equal(new[] { 0, 1, 0, 1 }, outputs);
            Assert.Equal(new byte[] { 0, 1, 0, 1 }, Bytes("GVL.digitOutput", 4));
        }

        [Fact]
        public void AnyValueOtherThanOneWritesFalse() {
            Mc.MC_SetDoBit(2, 1);
            // A value of 2 still returns 0 but clears the bit.
            Assert.Equal(0, Mc.MC_SetDoBit(2, 2));
            Mc.MC_GetDoBitValue(2, out int bit);
            Assert.Equal(0, bit);
        }

        [Fact]
        public void InputsAreWhatThePlcHolds() {
            Write("GVL.digitInput", new[] { true, false, true });
            Assert.Equal(0, Mc.MC_GetDiBitValue(2, out int bit));
            Assert.Equal(1, bit);
            Mc.MC_GetDiBitValue(1, out bit);
            Assert.Equal(0, bit);
            Assert.Equal(0, Mc.MC_GetDiValue(3, out int[] inputs));
            Assert.Equal(new[] { 1, 0, 1 }, inputs);
        }
    }
}
