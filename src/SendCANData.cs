/*
 * Builds the bytes of a CAN frame to send to the adapter and turns the transmit form's text into
 * its address, length and data bytes. The window parses each field with the static parsers, which
 * report bad input as ArgumentException named "Data", "SAdress" or "DLC". It then builds an
 * instance and writes what GetBufferToSend returns. The frame is a header byte, a 2- or 4-byte
 * address with its high byte first, and DLC data bytes, the layout the receive side reads back.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace CAN_diagnostic
{
    internal class SendCANData : CANData
    {

        public SendCANData() {}
        public SendCANData(int Adress, int DLC, CANType CAN)
        {
            this.Adress = Adress;
            this.DLC = DLC;
            this.CAN = CAN;
        }
        public SendCANData(int Adress, int DLC, CANType CAN, bool Adress29bit, bool RemoteFrame)
        {
            this.Adress = Adress;
            this.DLC = DLC;
            this.CAN = CAN;
            this.Adress29bit = Adress29bit;
            this.RemoteFrame = RemoteFrame;
        }
        public SendCANData(int Adress, int DLC, CANType CAN, bool Adress29bit, bool RemoteFrame, byte[] Data)
        {
            this.Adress = Adress;
            this.DLC = DLC;
            this.CAN = CAN;
            this.Adress29bit = Adress29bit;
            this.RemoteFrame = RemoteFrame;
            this.Data = Data;
        }

        public byte[] GetBufferToSend()
        {
            int Lenght = 1;
            int DataIndex = 0;
            if (Adress29bit)
            {
                Lenght += 4;
                DataIndex += 5;
            }
            else
            {
                Lenght += 2;
                DataIndex += 3;
            }
            // A remote frame carries no data, so DLC is set to 0 on the object itself, which
            // changes both the length and the header's low bits.
            if (RemoteFrame)
                DLC = 0;
            Lenght += DLC;

            byte[] StringToSend = new byte[Lenght];

            // Bit 6 stays clear, marking a frame rather than a command. Example: LSCAN, 11-bit
            // address 0x123, DLC 2 gives header 0x82, then 0x01, 0x23 and two data bytes, five in
            // all.
            if (Adress29bit)
                StringToSend[0] |= 0b00010000;
            if (RemoteFrame)
                StringToSend[0] |= 0b00100000;
            if (this.CAN == CANType.LSCAN)
                StringToSend[0] |= 0b10000000;
            StringToSend[0] |= (byte)DLC;

            if (Adress29bit)
            {
                StringToSend[1] = (byte)(Adress >> 24);
                StringToSend[2] = (byte)(Adress >> 16);
                StringToSend[3] = (byte)(Adress >> 8);
                StringToSend[4] = (byte)Adress;
            }
            else
            {
                StringToSend[1] = (byte)(Adress >> 8);
                StringToSend[2] = (byte)Adress;
            }

            // Data must hold at least DLC bytes; the window passes eight.
            for (int i = 0; i < DLC; i++)
            {
                StringToSend[DataIndex] = this.Data[i];
                DataIndex++;
            }

            return StringToSend;
        }
        //Parsyje Data z palce z TextBoxe, jak z Hex na DEC
        public static byte ParseDataTextBox(TextBox Data)
        {
            string HexString = Data.Text;
            // Example: " 0x1F" becomes "1F" and parses to 31; empty text, non-hex digits or a
            // value over FF all end as the "Data" error.
            HexString = HexString.Replace(" ", "");
            HexString = HexString.Replace("0x", "");

            byte Hex;

            try
            {
                Hex = byte.Parse(HexString, NumberStyles.HexNumber);
            }
            catch
            {
                throw new ArgumentException("Not Hex number", "Data");
            }
            return Hex;
        }
        //Také jako parsyje adresu
        public static int ParseAdress(string SAdress, bool Adress29bit)
        {
            uint Adress;
            string HexString = SAdress;
            HexString = HexString.Replace(" ", "");
            HexString = HexString.Replace("0x", "");

            try
            {
                // The range check's own exception is caught below as well, so an oversized address
                // and a malformed one both reach the caller as "Wrong number format" with
                // ParamName "SAdress".
                Adress = uint.Parse(HexString, NumberStyles.HexNumber);
                if (Adress29bit)
                {
                    if (Adress > 0b11111111111111111111111111111)
                        throw new ArgumentException("Adress must be 29bit.", "SAdress");
                }
                else
                {
                    if (Adress > 0b11111111111)
                        throw new ArgumentException("Adress must be 11bit.", "SAdress");
                }
            }
            catch
            {
                throw new ArgumentException("Wrong number format", "SAdress");
            }

            return (int)Adress;
        }
        //Také parsyje DLC
        public static int ParseDLC(string DLC)
        {
            int DLCint;

            try
            {
                // Non-numeric text, a negative number or a value above 8 ends as ArgumentException
                // with ParamName "DLC".
                DLCint = (int)uint.Parse(DLC);
                if (DLCint > 8)
                {
                    throw new ArgumentException("DLC must be <= 8 ", "DLC");
                }
            }
            catch
            {
                throw new ArgumentException("Wrong number format", "DLC");
            }

            return DLCint;
        }
    }
}
