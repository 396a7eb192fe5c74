/*
 * SendCANData parses an address and a DLC, then packs a header byte, the address high byte first
 * and the payload bytes. ReceiveCANData cuts frames out of a received byte list, checks them and
 * decodes them into lowercase hex strings. The round-trip test feeds a sent buffer back to the
 * decoder, so both classes must agree on the header bits.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace CAN_diagnostic.Tests
{
    public class CANDataTests
    {
        [Fact]
        public void SendFrameGivesHeaderAddressAndDlcPayloadBytes()
        {
            int Adress = SendCANData.ParseAdress("0x123", false);
            int DLC = SendCANData.ParseDLC("2");
            byte[] Data = { 0xAA, 0xBB, 0xCC, 0, 0, 0, 0, 0 };

            byte[] Buffer = new SendCANData(Adress, DLC, CANData.CANType.SWCAN, false, false, Data).GetBufferToSend();

            // SWCAN adds no header bits, so the header is just DLC 2; the address takes two bytes
            // and the payload stops after 2 of its 8 bytes.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x23, 0xAA, 0xBB }, Buffer);
        }

        [Fact]
        public void ReceivedFrameIsDecodedAsTheGridShowsIt()
        {
            // Half a frame waits for the rest; the next read ends it and starts another frame.
            List<byte> ComReceived = new List<byte> { 0x02, 0x01, 0xA2 };
            Assert.Null(ReceiveCANData.TakeFrame(ComReceived));
            ComReceived.AddRange(new byte[] { 0x11, 0x2F, 0x80, 0x07 });
            // With DLC 2 the frame is 1 + 2 + 2 = 5 bytes, so five bytes are taken and the last
            // two stay in the list.
            byte[] Frame = ReceiveCANData.TakeFrame(ComReceived);

            Assert.True(ReceiveCANData.IsReceiveData(Frame, Frame.Length));
            ReceiveCANData Data = new ReceiveCANData(Frame, Frame.Length);

            Assert.Equal(CANData.CANType.SWCAN, Data.GetCan());
            Assert.Equal("0x1a2", Data.MessageAdress);
            Assert.Equal(2, Data.DLC);
            // Bytes past the DLC still read as "0x0", with no leading zero.
            Assert.Equal(new[] { "0x11", "0x2f", "0x0" }, new[] { Data.D0, Data.D1, Data.D2 });
            Assert.Equal(new byte[] { 0x80, 0x07 }, ComReceived);
        }

        [Fact]
        public void Adress29bitIsEncodedAndDecodedInFourBytes()
        {
            byte[] Buffer = new SendCANData(0x1ABCDEF0, 1, CANData.CANType.LSCAN, true, false, new byte[] { 0x55, 0, 0, 0, 0, 0, 0, 0 }).GetBufferToSend();
            // LSCAN and the 29-bit flag together add 0x90 to DLC 1, and the address fills four
            // bytes.
            Assert.Equal(new byte[] { 0x91, 0x1A, 0xBC, 0xDE, 0xF0, 0x55 }, Buffer);

            ReceiveCANData Data = new ReceiveCANData(Buffer, Buffer.Length);
            Assert.True(Data.Adress29bit);
            Assert.Equal(CANData.CANType.LSCAN, Data.GetCan());
            Assert.Equal("0x1abcdef0", Data.MessageAdress);
            Assert.Equal("0x55", Data.D0);
        }

        [Fact]
        public void RemoteFrameSendsNoPayload()
        {
            byte[] Buffer = new SendCANData(0x7FF, 8, CANData.CANType.SWCAN, false, true, new byte[8]).GetBufferToSend();

            // A remote frame keeps only the header and address, and the header's low nibble is 0
            // although DLC 8 was passed.
            Assert.Equal(new byte[] { 0x20, 0x07, 0xFF }, Buffer);
        }

        [Theory]
        [InlineData("0x7FF", false, 0x7FF)]
        [InlineData("1FFFFFFF", true, 0x1FFFFFFF)]
        public void AdressAtItsLimitIsTaken(string SAdress, bool Adress29bit, int Expected)
        {
            // The "0x" prefix is optional, and each value is the largest address its width
            // accepts.
            Assert.Equal(Expected, SendCANData.ParseAdress(SAdress, Adress29bit));
        }

        [Theory]
        [InlineData("0x800", false)]
        [InlineData("20000000", true)]
        [InlineData("0xG1", false)]
        public void BadAdressIsReportedAsSAdress(string SAdress, bool Adress29bit)
        {
            // Both an out-of-range value and a non-hex digit are reported under "SAdress".
            ArgumentException Error = Assert.Throws<ArgumentException>(() => SendCANData.ParseAdress(SAdress, Adress29bit));
            Assert.Equal("SAdress", Error.ParamName);
        }

        [Theory]
        [InlineData("9")]
        [InlineData("-1")]
        public void BadDlcIsReportedAsDLC(string DLC)
        {
            ArgumentException Error = Assert.Throws<ArgumentException>(() => SendCANData.ParseDLC(DLC));
            Assert.Equal("DLC", Error.ParamName);
        }

        [Fact]
        public void CommandByteIsNotTakenForAFrame()
        {
            // The check returns false for header byte 0xC1, and the constructor throws for 0x41.
            Assert.False(ReceiveCANData.IsReceiveData(new byte[] { 0b11000001 }, 1));
            Assert.Throws<ArgumentException>(() => new ReceiveCANData(new byte[] { 0b01000001 }, 1));
        }

        [Fact]
        public void FrameShorterThanItsHeaderOrOverDlc8IsNotTaken()
        {
            // The length argument counts, not the array size: 4 bytes fall short of the 5 that DLC
            // 2 needs.
            Assert.False(ReceiveCANData.IsReceiveData(new byte[] { 0x02, 0x01, 0xA2, 0x11, 0x2F }, 4));
            byte[] Oversized = new byte[64];
            Oversized[0] = 0x09;
            // Twelve bytes would fit a DLC 9 frame, so it is the DLC over 8 that is refused.
            Assert.Throws<ArgumentException>(() => new ReceiveCANData(Oversized, 12));
        }
    }
}
