using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLE;
using Xunit;

namespace SmartApp.Tests.BLE
{
    public class AdvertisementTests
    {
        /// <summary>
        /// An advertising data field: a length byte that counts the type byte plus the data, then
        /// the type, then the data. For example, 3 data bytes give a length of 4.
        /// </summary>
        private static byte[] Field(byte type, params byte[] data) => new[] { (byte)(data.Length + 1), type }.Concat(data).ToArray();

        // Vendor 0x89, platform C4.5, serial, brand/side byte (left, brand 2), config, options, label, product, own, other, last fitted.
        private static readonly byte[] Manufacturer = new byte[] { 0x89, 0x00, 0x45, 0x12, 0x34, 0x56, 0x78, 0x9A, 0x05 }
            .Concat(BitConverter.GetBytes((ushort)7)).Concat(BitConverter.GetBytes((ushort)3)).Concat(BitConverter.GetBytes((ushort)9))
            .Concat(BitConverter.GetBytes(1234u)).Concat(BitConverter.GetBytes(0xAABBCCDDu)).Concat(BitConverter.GetBytes(0x11223344u))
            .Concat(BitConverter.GetBytes(20240101u)).ToArray();

        // GN header service 0xFEFE: a short device id frame and a "should read fitting data" frame.
        private static readonly byte[] GnServiceData = { 0xFE, 0xFE, 0x04, 0x11, 0x01, 0x02, 0x03, 0x01, 0x10 };

        /// <summary>
        /// Fields follow one another with no separator.
        /// </summary>
        private static byte[] Advertisement(params byte[][] fields) => fields.SelectMany(f => f).ToArray();

        [Fact]
        public void AnAdvertisementIsParsedAndRoundTrips()
        {
            var bytes = Advertisement(
                Field(0x01, 0x06),
                Field(0x09, Encoding.UTF8.GetBytes("Left HI\0")),
                Field(0x03, 0xFE, 0xFE, 0x0A, 0x18),
                Field(0xFF, Manufacturer),
                Field(0x16, GnServiceData));

            var package = new BLEAdvertisementPackage(bytes);

            Assert.Equal("Left HI", package.CompleteLocalName);
            Assert.Equal(new[] { Guid.Parse("0000fefe-0000-1000-8000-00805f9b34fb"), Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb") }, package.Services);
            Assert.True(package.IsGnProvider);
            Assert.Equal("C4.5", package.HardwarePlatform);
            // The serial bytes 12 34 56 78 9A are read with their nibbles swapped, which gives
            // "21436587A9".
            Assert.Equal("21436587A9", package.SerialnumberAsText);
            Assert.True(package.IsLeftSide);
            Assert.Equal(2, package.Brand);
            Assert.Equal(7, package.ConfigVersion);
            Assert.Equal(1234u, package.ProductId);
            Assert.Equal(0xAABBCCDDu, package.OwnNetworkId);
            Assert.Equal(0x11223344u, package.OtherNetworkId);
            Assert.Equal(20240101u, package.LastFittedId);
            Assert.Equal(0x010203, package.ShortDeviceId);
            Assert.True(package.ShouldReadFittingData);

            var copy = BLEAdvertisementPackage.FromBytes(package.ToBytes());

            Assert.Equal(package.CompleteLocalName, copy.CompleteLocalName);
            Assert.Equal(package.Services, copy.Services);
            Assert.Equal(package.SerialnumberAsText, copy.SerialnumberAsText);
            Assert.Equal(package.OwnNetworkId, copy.OwnNetworkId);
            Assert.Equal(package.ShortDeviceId, copy.ShortDeviceId);
            // Equal raw bytes show that ToBytes rebuilds the advertisement byte for byte.
            Assert.Equal(package.RawBytes, copy.RawBytes);
        }

        [Fact]
        public void ManufacturerDataSplitOverTwoFieldsIsJoined()
        {
            // The first field holds 12 bytes. The second field repeats the vendor bytes 0x89 0x00
            // before the rest, and the parser has to join the two into one block.
            var first = Manufacturer.Take(12).ToArray();
            var rest = new byte[] { 0x89, 0x00 }.Concat(Manufacturer.Skip(12)).ToArray();

            var package = new BLEAdvertisementPackage(Advertisement(Field(0xFF, first), Field(0xFF, rest)));

            Assert.Equal(20240101u, package.LastFittedId);
            Assert.Equal(0x11223344u, package.OtherNetworkId);
        }

        [Fact]
        public void ATruncatedFieldLeavesWhatWasParsedBefore()
        {
            // The second field claims 16 bytes (0x10) but only 2 follow.
            var bytes = Advertisement(Field(0x09, Encoding.UTF8.GetBytes("HI")), new byte[] { 0x10, 0xFF, 0x89 });

            var package = new BLEAdvertisementPackage(bytes);

            Assert.Equal("HI", package.CompleteLocalName);
            // The cut-off manufacturer field is not parsed, while the name before it is kept.
            Assert.False(package.IsGnProvider);
        }
    }
}
