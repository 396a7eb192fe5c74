using System;
using System.Collections.Generic;
using System.Linq;

namespace CAN_diagnostic
{
    /// <summary>
    /// This class have to have Public parameter becouse is use with WPF DataGrid
    /// </summary>
   internal class ReceiveCANData : CANData
    {
        public string MessageAdress { get; }
        public bool Adress29bit { get; } = false;
        public int DLC { get; }
        public string ReceiveTime { get; }

        public string D0 { get; } = "0x0";
        public string D1 { get; } = "0x0";
        public string D2 { get; } = "0x0";
        public string D3 { get; } = "0x0";
        public string D4 { get; } = "0x0";
        public string D5 { get; } = "0x0";
        public string D6 { get; } = "0x0";
        public string D7 { get; } = "0x0";

        public ReceiveCANData(int Adress, int DLC)
        {
            this.DLC = DLC;
            this.Adress = Adress;
        }
        /// <summary>
        /// used to decrypt transmited Data
        /// </summary>
        /// <param name="Length">Length of transmited data.</param>
        /// <param name="InputData">Bytes received from the serial port.</param>
        public ReceiveCANData(byte[] InputData, int Length)
        {
            ReceiveTime = DateTime.Now.ToString("HH:mm:ss");

            if (!IsReceiveData(InputData, Length))
            {
                throw new ArgumentException("It isn't Receive CAN Data. ");
            }


            // Header byte layout: the low 4 bits are DLC, bit 4 marks a 29-bit address, bit 5 a
            // remote frame, and bit 7 set means LSCAN, as in the frames and commands sent.
            DLC = InputData[0] & 0b1111;
            Adress29bit = Convert.ToBoolean(InputData[0] & 0b00010000);
            RemoteFrame = Convert.ToBoolean(InputData[0] & 0b00100000);
            if (Convert.ToBoolean(InputData[0] & 0b10000000))
                CAN = CANType.LSCAN;
            else
                CAN = CANType.SWCAN;

            int j;

            // The address follows the header in big-endian order. For example, 11-bit 0x1A2
            // arrives as 0x01, 0xA2, and the payload then starts at index 3 (index 5 for 29-bit).
            if (Adress29bit)
            {
                Adress = InputData[1] << 24;
                Adress += InputData[2] << 16;
                Adress += InputData[3] << 8;
                Adress += InputData[4];
                j = 5;
            }

            else
            {
                Adress = InputData[1] << 8;
                Adress += InputData[2];
                j = 3;
            }
            MessageAdress = "0x" + Convert.ToString(Adress, 16);

            int i = 0;
            // Copies DLC payload bytes. Bytes past DLC stay zero, so their D columns show 0x0.
            for (int k = j; k < j + DLC; k++)
            {
                Data[i] = InputData[k];
                i++;
            }

            D0 = "0x" + Convert.ToString(Data[0], 16);
            D1 = "0x" + Convert.ToString(Data[1], 16);
            D2 = "0x" + Convert.ToString(Data[2], 16);
            D3 = "0x" + Convert.ToString(Data[3], 16);
            D4 = "0x" + Convert.ToString(Data[4], 16);
            D5 = "0x" + Convert.ToString(Data[5], 16);
            D6 = "0x" + Convert.ToString(Data[6], 16);
            D7 = "0x" + Convert.ToString(Data[7], 16);
        }
        public CANType GetCan() { return CAN; }

        public static bool IsReceiveData(byte[] InputData, int Length)
        {
            if (InputData == null)
                throw new ArgumentNullException("InputData is not define.");
            if (Length < 0 || InputData.Length < Length)
                throw new ArgumentException("Lenght can't be < 0 or InputData.Length < Length");


            // A clear bit 6 marks a received frame. The command bytes the window sends to the
            // adapter all have bit 6 set. A frame also needs a DLC of at most 8 and every byte
            // that its header counts.
            if (!Convert.ToBoolean(InputData[0] & 0b01000000) && (InputData[0] & 0b1111) <= 8
                && Length >= GetFrameLenght(InputData[0]))
                return true;
            else return false;
        }

        /// <summary>
        /// Bytes of the frame that starts with this header: the header, the address (2 or 4 bytes)
        /// and DLC payload bytes.
        /// </summary>
        public static int GetFrameLenght(byte Header)
        {
            return (Convert.ToBoolean(Header & 0b00010000) ? 5 : 3) + (Header & 0b1111);
        }

        /// <summary>
        /// Takes the first whole frame off the bytes read so far, or returns null while some of its
        /// bytes are still to come. Bytes that don't start a frame are taken all together.
        /// </summary>
        public static byte[] TakeFrame(List<byte> Received)
        {
            if (Received.Count == 0)
                return null;
            int Lenght = Received.Count;
            if (!Convert.ToBoolean(Received[0] & 0b01000000))
                Lenght = GetFrameLenght(Received[0]);
            if (Received.Count < Lenght)
                return null;

            byte[] Frame = Received.GetRange(0, Lenght).ToArray();
            Received.RemoveRange(0, Lenght);
            return Frame;
        }
    }
}
