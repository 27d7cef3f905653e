/*
 * Checks that the red and green states set on one debug LED come back unchanged after another LED
 * is set, with each call returning Success.
 */
using DbgLedApi;
using _calnoTo.ReturnCodes;
using Xunit;

namespace Tests
{
    public class LedTests
    {
        [Fact]
        public void LedStateIsSetAndReadBackWithoutTouchingItsNeighbour()
        {
            LedCtrl leds = new LedCtrl();
            // The two LEDs get different pairs, so a read that returned the other LED's states
            // would fail the comparison.
            Assert.Equal(enumRetCodes.Success, leds.SetDbgLED((ushort)enumDebugLeds.FPGA, enumLedState.Off, enumLedState.BlinkFast));
            Assert.Equal(enumRetCodes.Success, leds.SetDbgLED((ushort)enumDebugLeds.SOFTWARE, enumLedState.On, enumLedState.BlinkSlow));
            enumLedState red, green;
            Assert.Equal(enumRetCodes.Success, leds.GetDbgLED((ushort)enumDebugLeds.FPGA, out red, out green));
            // The out values are compared as an ordered pair, red first.
            Assert.Equal(new[] { enumLedState.Off, enumLedState.BlinkFast }, new[] { red, green });
            Assert.Equal(enumRetCodes.Success, leds.GetDbgLED((ushort)enumDebugLeds.SOFTWARE, out red, out green));
            Assert.Equal(new[] { enumLedState.On, enumLedState.BlinkSlow }, new[] { red, green });
        }
    }
}
