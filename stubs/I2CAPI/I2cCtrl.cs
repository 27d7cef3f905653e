// Stand-in for the native I2CAPI driver (i2cAPI DLL) and the SMBus LED selector at 0x60 behind it,
// which are not on this machine. The selector's registers are kept in memory: LS0 and LS1 start
// with every LED off (01 per output), as the device does at power-on. Only the calls LedCtrl
// makes are here.
using System.Collections.Generic;

namespace I2CAPI
{
    public enum I2CResultCodes
    {
        OK = 0,
        NoDevice = 1,
    }

    public class I2cCtrl
    {
        const byte LedSelectorAddress = 0x60;

        static readonly Dictionary<byte, byte> s_Registers = new Dictionary<byte, byte> { { 0x05, 0x55 }, { 0x06, 0x55 } };

        public I2CResultCodes ReadByte(byte Address, byte Register, out byte Data)
        {
            lock (s_Registers)
            {
                Data = 0;
                if (Address != LedSelectorAddress) return I2CResultCodes.NoDevice;
                s_Registers.TryGetValue(Register, out Data);
                return I2CResultCodes.OK;
            }
        }

        public I2CResultCodes WriteByte(byte Address, byte Register, byte Data)
        {
            lock (s_Registers)
            {
                if (Address != LedSelectorAddress) return I2CResultCodes.NoDevice;
                s_Registers[Register] = Data;
                return I2CResultCodes.OK;
            }
        }
    }
}
