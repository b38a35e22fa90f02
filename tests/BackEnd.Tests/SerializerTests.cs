using AdHttpCommLibrary.Model;
using CommonModelLibrary.Model;
using ToolHelper.Serializa;
using Xunit;

namespace BackEnd.Tests
{
    public class SerializerTests
    {
        [Fact]
        public void WritesDataMemberNamesAndSkipsPlainMembers()
        {
            HttpReqContactModel1 contact = new HttpReqContactModel1();
            contact.id = "7";
            contact.note = new HttpStringValues() { value = "hello" };

            string json = SerializerHelper.SerializerObject(contact);

            Assert.Contains("\"note\":\"hello\"", json);
            Assert.DoesNotContain("httpnote", json);
            Assert.Equal("hello", SerializerHelper.DeserializeObject<HttpReqContactModel1>(json).httpnote);
        }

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
