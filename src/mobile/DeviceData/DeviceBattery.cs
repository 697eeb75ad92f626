/*
 * Holds battery readings: charge status, remaining level, voltage and temperature. Each is a plain
 * field behind a get/set pair. One derived value rescales the remaining level for display.
 */
using System;

namespace IXSALIA.mobile.DeviceData
{
    public class DeviceBattery
    {
        private string chargeStatus;

        public string ChargeStatus
        {
            get { return chargeStatus; }
            set { chargeStatus = value; }
        }
        /// <summary>
        /// 电池剩余电量
        /// </summary>
        private int powerRemain;

        public int PowerRemain
        {
            get { return powerRemain; }
            set { powerRemain = value; }
        }

        /// <summary>
        /// 当前电池电压
        /// </summary>
        private int powerVoltage;

        public int PowerVoltage
        {
            get { return powerVoltage; }
            set { powerVoltage = value; }
        }

        /// <summary>
        /// 电池温度
        /// </summary>
        private int temperature;

        public int Temperature
        {
            get { return temperature; }
            set { temperature = value; }
        }

         /// <summary>
         /// Maps PowerRemain from a 0–100 scale onto 0–60. For example, 50 gives 30.0, and 100
         /// gives 60.0.
         /// </summary>
         public double PowerRemainShow
        {
            get { return Convert.ToDouble(PowerRemain) / 100.00 * 60.00; }
        }
    }
}
