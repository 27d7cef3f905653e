using System;
using System.Diagnostics;
using I2CAPI;
using _calnoTo;
using System.Threading;

namespace DbgLedApi
{
    public class LedCtrl
    {
        public const byte LED_SMBUS_ADDRESS = 0x60;     //pg: 14-127 
        public const byte LED_REG_LS0       = 0x05;     //pg: 14-128
        public const byte LED_REG_LS1       = 0x06;     //pg: 14-128
        public const byte LED_STATE_MASK    = 0x03;     //pg: 14-129

        /// <summary>
        /// I2C control for using i2cAPI DLL protocol
        /// </summary>
        protected I2cCtrl m_I2C;

        /// <summary>
        /// Mutual exclusion object for accessing I2C API in a thread-safe manner.
        /// </summary>
        protected Mutex m_LedMutex;

        
        /// <summary>
        /// Constructor.  Instantiates necessary objects.
        /// </summary>
        public LedCtrl()
        {
            // A named Mutex is visible system-wide, so every process creating "DbgLedDllApi"
            // shares it. Calls are serialised across processes, not just threads. WaitOne has no
            // timeout and blocks until the mutex is free.
            m_LedMutex = new Mutex(false, "DbgLedDllApi");
            m_I2C = new I2cCtrl();
        }

        /// <summary>
        /// Use LED library API to set the LED state. 
        /// </summary>
        /// <param name="nLed">Which LED to set the state of.</param>
        /// <param name="RedState">Set the state of the red LED for the LED being referred to.</param>
        /// <param name="GreenState">Set the state of the green LED for the LED.</param>
        /// <returns>ReturnCodes.SUCCESS if OK.  ReturnCodes.FAIL if the I2C read or write failed.</returns>
        public ReturnCodes.enumRetCodes SetDbgLED(UInt16 nLed, enumLedState RedState, enumLedState GreenState)
        {
            // The result stays FAIL unless the write succeeds. A failed read skips the write, so
            // the register is left untouched.
            ReturnCodes.enumRetCodes nRetVal = ReturnCodes.enumRetCodes.Failure;

            //thread-safe access to DLL
            m_LedMutex.WaitOne();

            I2CAPI.I2CResultCodes I2CResultCode;
            byte PL_UC_LED_SEL;
            byte I2CData;
            UInt16 usGreenStateValue;
            UInt16 usRedStateValue;

            //which LED reg to use
            PL_UC_LED_SEL = (byte)((nLed < 2) ? LED_REG_LS1 : LED_REG_LS0);

            // convert green state from uint16 to bit fields for reg (shift 2)
            usGreenStateValue = (UInt16)(GreenState);
            // The mask keeps a cast enum value above 3 from spilling into the other colour's bits.
            usGreenStateValue &= LED_STATE_MASK;             // green state bits
            // Nibble layout: bits 3-2 are green and bits 1-0 are red. Example: Red Off (1) and
            // Green BlinkFast (3) give (3<<2)|1 = 0x0D. For light 0 this becomes 0xD0.
            usGreenStateValue = (UInt16)(usGreenStateValue << 2);     // green state bits

            // convert red state to uint16 to bit fields for reg (no shift)
            usRedStateValue = (UInt16)(RedState);
            usRedStateValue &= LED_STATE_MASK;                // red state bits

            // or the bits together
            I2CData = (byte)(usGreenStateValue | usRedStateValue);

            // shift the data bits and mask bits if led 0 or 1
            byte ucByteMask;
            if ( nLed < 2 )
            {
                // Light 0 uses the high nibble of LS1 and light 1 the low nibble. Any nLed of 2 or
                // more that is not 3 is treated like light 2: the low nibble of LS0.
                I2CData = (byte)(nLed == 0 ? I2CData <<= 4 : I2CData); // shift data
                ucByteMask = (byte)(nLed == 0 ? 0xF0 : 0x0F); // set mask
            }
            else
            {
                // Light 3 uses the high nibble of LS0 and light 2 the low nibble.
                I2CData = (byte)(nLed == 3 ? I2CData <<= 4 : I2CData); // shift data
                ucByteMask = (byte)(nLed == 3 ? 0xF0 : 0x0F); // set mask
            }

            // ReadWrite -- get current state first, merge the new bits in, then write
            byte ucCurrentWriteByte;
            // Read-modify-write: each register holds two lights, so the current byte is read
            // first. Writing only our nibble would overwrite the other light. Holding the mutex
            // across both steps stops another caller changing that light in between.
            I2CResultCode = m_I2C.ReadByte(LED_SMBUS_ADDRESS, PL_UC_LED_SEL, out ucCurrentWriteByte);
            if ( I2CResultCode == I2CResultCodes.OK )
            {

                //clear current bits to zero
                ucCurrentWriteByte ^= (byte)(ucCurrentWriteByte & ucByteMask);  //clear to zero current data only
                I2CData = (byte)(ucCurrentWriteByte | I2CData);     //set bits

                    //new state, write
                    I2CResultCode = m_I2C.WriteByte(LED_SMBUS_ADDRESS, PL_UC_LED_SEL, I2CData);
                    if ( I2CResultCode == I2CResultCodes.OK)
                    {
                        nRetVal = ReturnCodes.enumRetCodes.Success;
                    }               
                
            }

            //thread-safe access to DLL done
            m_LedMutex.ReleaseMutex();

            return nRetVal;
        }




        /// <summary>
        /// Get LED state of debug.
        /// </summary>
        /// <param name="nLed">Which LED to get the state of.</param>
        /// <param name="RedState">Red state of nLed; Off if the read failed.</param>
        /// <param name="GreenState">Green state of nLed; Off if the read failed.</param>
        /// <returns>ReturnCodes.SUCCESS if OK.  FAIL otherwise.</returns>
        public ReturnCodes.enumRetCodes GetDbgLED(UInt16 nLed, out enumLedState RedState, out enumLedState GreenState)
        {
            ReturnCodes.enumRetCodes nRetVal = ReturnCodes.enumRetCodes.Failure;
            // The out values are assigned before any I2C access, so a failed read still returns
            // Off/Off.
            RedState = enumLedState.Off;
            GreenState = enumLedState.Off;

            //thread-safe access to DLL
            m_LedMutex.WaitOne();

            I2CAPI.I2CResultCodes I2CResultCode;
                 byte PL_UC_LED_SEL;
                 byte I2CData;

                //which LED reg to use
                PL_UC_LED_SEL = (byte)((nLed < 2) ? LED_REG_LS1 : LED_REG_LS0);

                I2CResultCode = m_I2C.ReadByte(LED_SMBUS_ADDRESS, PL_UC_LED_SEL, out I2CData);
                  
                if ( I2CResultCode == I2CResultCodes.OK )
                {
                //shift and mask result to 4 LSB
                if (nLed < 2)
                {
                    // The chosen nibble is moved to bits 3-0 using the same mapping as SetDbgLED.
                    I2CData = (byte)(nLed == 0 ? (I2CData & 0xF0) >> 4 : I2CData & 0x0F );
                }
                else
                {
                    I2CData = (byte)(nLed == 3 ? (I2CData & 0xF0) >> 4 : I2CData & 0x0F );
                }
                //convert bit fields from reg to red and green states
                    RedState = (enumLedState)(I2CData & LED_STATE_MASK);                // red state bits
                    // 0x0C picks out bits 3-2, the green field. Example: 0x0D gives green 3
                    // (BlinkFast) and red 1 (Off).
                    GreenState = (enumLedState)((I2CData & 0x0C) >> 2);       // green state bits

                   nRetVal = ReturnCodes.enumRetCodes.Success;
                }
            //thread-safe access to DLL done
            m_LedMutex.ReleaseMutex();

            return nRetVal;
        }
          
    }

    /// <summary>
    /// Debug LED constants.  
    /// </summary>
    public enum enumDebugLeds
    {
        /// <summary>
        /// The values are the nLed indices 0-3 taken by SetDbgLED and GetDbgLED.
        /// </summary>
        BIOS = 0,
        TOLAPAI = 1,
        FPGA = 2,
        SOFTWARE = 3
    }
    
    /// <summary>
    /// Enumeration of possible states of the debug LEDs.
    /// </summary>
    public enum enumLedState
    {
        /// <summary>
        /// The values are the 2-bit field codes written to the register, so they must stay within
        /// 0-3.
        /// </summary>
        On = 0x00,          // led is on
        Off = 0x01,         // led is off
        BlinkSlow = 0x02,   // led is blinking at 1Hz
        BlinkFast = 0x03    // led is blinking at 2Hz
    }
}
