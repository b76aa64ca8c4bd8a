/*
 * Checks how ByteHexConvertUtility.StringToByteArray turns address text into bytes and which
 * exception each kind of bad text raises. It also checks how Win32Bluetooth reads the local
 * radio's address from the bench air file, both with the radio line present and with it removed.
 */
using System;
using Xunit;

namespace BluetoothManager.Tests
{
    public class AddressTests
    {
        [Fact]
        public void AddressTextTurnsIntoBytesLeastSignificantFirst()
        {
            // With reverse set, "00803a1B2C01" splits into the pairs 00 80 3A 1B 2C 01, and these
            // come out in reverse order, mixed case accepted. Without reverse, the three digits
            // "ABC" give 0A BC, so the odd leading digit forms a byte of its own.
            Assert.Equal(new byte[] { 0x01, 0x2C, 0x1B, 0x3A, 0x80, 0x00 }, ByteHexConvertUtility.StringToByteArray("00803a1B2C01", 0, 12, true));
            Assert.Equal(new byte[] { 0x0A, 0xBC }, ByteHexConvertUtility.StringToByteArray("ABC", 0, 3, false));
        }

        [Fact]
        public void AddressTextThatIsNoHexOrOutOfRangeIsRefused()
        {
            // Each bad input is pinned to the exact exception type the helper throws: a colon in
            // the text, a range that does not fit the text, and empty text.
            Assert.Throws<InvalidOperationException>(() => ByteHexConvertUtility.StringToByteArray("00:80", 0, 5, true));
            Assert.Throws<IndexOutOfRangeException>(() => ByteHexConvertUtility.StringToByteArray("0080", 2, 4, true));
            Assert.Throws<NullReferenceException>(() => ByteHexConvertUtility.StringToByteArray("", 0, 0, true));
        }

        [Fact]
        public void LocalRadioAddressReadsMostSignificantFirstAndZerosMeanNoRadio()
        {
            Bench.Init();
            Assert.Equal("00:19:88:0A:5B:01", Win32Bluetooth.GetDeviceAddress());
            // NoRadio drops the air file's first line, the local radio. The finally block restores
            // it so that later tests still see a radio.
            Bench.NoRadio(true);
            try
            {
                Assert.Equal("00:00:00:00:00:00", Win32Bluetooth.GetDeviceAddress());
                Assert.False(Win32Bluetooth.ExistBluetooth());
            }
            finally
            {
                Bench.NoRadio(false);
            }
        }
    }
}
