/*
 * Checks that SerializerHelper writes a byte array as a JSON array of numbers and reads it back
 * unchanged, and that text which is not a valid object, or is empty, deserializes to null instead
 * of throwing.
 */
using CommonModelLibrary.Model;
using ToolHelper.Serializa;
using Xunit;

namespace BackEnd.Tests
{
    public class SerializerTests
    {
        [Fact]
        public void ByteArraysRoundTripAndBadTextGivesNull()
        {
            AdWifiQuickMarkTrack track = new AdWifiQuickMarkTrack() { QR_Coder = new byte[] { 1, 255 }, Token = "t" };

            string json = SerializerHelper.SerializerObject(track);

            Assert.Contains("\"QR_Coder\":[1,255]", json);
            Assert.Equal(new byte[] { 1, 255 }, SerializerHelper.DeserializeObject<AdWifiQuickMarkTrack>(json).QR_Coder);
            Assert.Null(SerializerHelper.DeserializeObject<AdWifiQuickMarkTrack>("001"));
            Assert.Null(SerializerHelper.DeserializeObject<AdWifiQuickMarkTrack>("{\"Token\":"));
            Assert.Null(SerializerHelper.DeserializeObject<AdWifiQuickMarkTrack>(""));
        }
    }
}
