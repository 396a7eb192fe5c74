/*
 * Base for sent and received CAN frames, holding the address and its width flag, the remote flag,
 * up to eight data bytes and which bus the frame uses.
 */
using System;

namespace CAN_diagnostic
{
    internal abstract class CANData
    {
        public enum CANType
        {
            SWCAN,
            LSCAN
        }

        public int Adress = 0;
        public bool Adress29bit { get; set; } = false;

        /// <summary>
        /// value is 0 to 8
        /// </summary>
        public int DLC
        {
            get { return _DLC; }

            set
            {
                // Out-of-range lengths throw before _DLC changes.
                if (value > 8 || value < 0)
                    throw new ArgumentException("Value must be 0 to 8.");
                _DLC = value;
            }
        }
        protected int _DLC = 0;
        public bool RemoteFrame { get; set; } = false;
        public byte[] Data = new byte[8];

        protected CANType CAN;
    }
}
