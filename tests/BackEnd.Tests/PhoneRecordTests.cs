using AdHttpCommLibrary.Communicate.Calendar;
using AdHttpCommLibrary.Communicate.Calllog;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.ResultData;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Contacts, call log, calendar and messages on the paired phone.
    /// </summary>
    [Collection("Phone")]
    public class PhoneRecordTests
    {
        private readonly PhoneFixture _phone;

        public PhoneRecordTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Builds a contact with a display name and one phone number labelled mobile; after a round
        /// trip the number is read back from phoneData.
        /// </summary>
        private static HttpContactModel Contact(string name, string phone)
        {
            return new HttpContactModel()
            {
                displayname = new HttpStringValues() { value = name },
                phoneData = new List<HttpLableValues>() { new HttpLableValues() { lable = "mobile", value = phone } },
            };
        }

        [Fact]
        public void ContactsImportListEditDeleteWithPhoto()
        {
            HttpContact contacts = new HttpContact(_phone.Device.IPAddressPort);
            string imageName;
            // The photo is uploaded first. "0000" means success, and imageName is the phone's name
            // for the photo, which Ann then carries in headImage, so the listed contact returns
            // the same three bytes.
            Assert.Equal("0000", contacts.UploadContatHeadImg(new byte[] { 1, 2, 3 }, out imageName));
            HttpContactModel ann = Contact("Ann", "111");
            ann.headImage = new HttpStringValues() { value = imageName };

            contacts.Import(new List<HttpContactModel>() { ann, Contact("Bob", "222") });
            List<HttpContactModel> listed = contacts.Query<List<HttpContactModel>>();
            Assert.Equal(new[] { "Ann", "Bob" }, listed.Select(c => c.displayname.value));
            Assert.Equal(new byte[] { 1, 2, 3 }, listed[0].contactPhoto);
            // Bob was imported without a head image, so his contactPhoto is null, not an empty
            // array.
            Assert.Null(listed[1].contactPhoto);

            listed[1].displayname.value = "Robert";
            contacts.Edit(new List<HttpContactModel>() { listed[1] });
            contacts.Delete(new List<HttpContactModel>() { listed[0] });

            List<HttpContactModel> after = contacts.Query<List<HttpContactModel>>();
            Assert.Equal("Robert", Assert.Single(after).displayname.value);
            // The edit changes only the name; Bob's number 222 is expected to survive it.
            Assert.Equal("222", after[0].phoneData[0].value);
            Assert.True(contacts.EraseDevice());
            Assert.Empty(contacts.Query<List<HttpContactModel>>());
        }

        [Fact]
        public void CallLogPagesUntilTheLastAndDeletes()
        {
            HttpCallLog callLog = new HttpCallLog(_phone.Device.IPAddressPort);
            // Makes 250 calls numbered 5550 to 555249, with the date, type and duration all given
            // as text.
            List<HttpCallLogModel> calls = Enumerable.Range(0, 250).Select(i => new HttpCallLogModel() { number = "555" + i, Date = "1700000000" + i, type = "1", duration = "3" }).ToList();
            int deleted = -1;
            callLog.SingleTransferSuccessEvent += (ok, count, total) => deleted = count;

            callLog.Import(calls);
            List<HttpCallLogModel> listed = callLog.Query<List<HttpCallLogModel>>();
            Assert.Equal(250, listed.Count);
            // The last entry read back is number 555249, so all 250 calls arrive, in import order.
            Assert.Equal("555249", listed[249].number);

            // The success event's count is expected to equal the number of deleted calls, 2, which
            // leaves 248.
            callLog.Delete(listed.Take(2).ToList());
            Assert.Equal(2, deleted);
            Assert.Equal(248, callLog.Query<List<HttpCallLogModel>>().Count);
            Assert.True(callLog.EraseDevice());
            Assert.Empty(callLog.Query<List<HttpCallLogModel>>());
        }

        [Fact]
        public void CalendarEventsImportEditDelete()
        {
            HttpCalendar calendar = new HttpCalendar(_phone.Device.IPAddressPort);
            // Events go into the phone's first existing calendar. EraseDevice empties its event
            // list but keeps the calendar, so index 0 is still valid afterwards.
            string calendarId = calendar.Query<List<HttpCalendarDataModel>>()[0].id;

            Assert.Equal("0000", calendar.Import(new List<HttpCalendarEventModel>()
            {
                new HttpCalendarEventModel() { calendarId = calendarId, title = "Dentist", dtstart = 1000, dtend = 2000 },
                new HttpCalendarEventModel() { calendarId = calendarId, title = "Gym", dtstart = 3000, dtend = 4000 },
            }));
            List<HttpCalendarEventModel> events = calendar.Query<List<HttpCalendarDataModel>>()[0].calendarEventList;
            Assert.Equal(new[] { "Dentist", "Gym" }, events.Select(e => e.title));

            // Only location is set here; Edit returns "0000", and the change is read back on the
            // one event left once Gym is deleted.
            events[0].location = "Main St";
            Assert.Equal("0000", calendar.Edit(events[0]));
            calendar.Delete(new List<HttpCalendarEventModel>() { events[1] });

            HttpCalendarEventModel left = Assert.Single(calendar.Query<List<HttpCalendarDataModel>>()[0].calendarEventList);
            Assert.Equal("Main St", left.location);
            Assert.True(calendar.EraseDevice());
            Assert.Empty(calendar.Query<List<HttpCalendarDataModel>>()[0].calendarEventList);

            // Events past the first thousand of a calendar are paged in.
            calendar.Import(Enumerable.Range(0, 1001).Select(i => new HttpCalendarEventModel() { calendarId = calendarId, title = "Day " + i }).ToList());
            // 1001 is one more than the first thousand, so the last title read back, Day 1000, is
            // that extra event.
            Assert.Equal("Day 1000", calendar.Query<List<HttpCalendarDataModel>>()[0].calendarEventList.Last().title);
            Assert.True(calendar.EraseDevice());
        }

        /// <summary>
        /// Builds a thread whose name is both the thread name and its only recipient, with one
        /// message of type 1 from that address for each body.
        /// </summary>
        private static HttpThreadsEntity Thread(string name, params string[] bodies)
        {
            return new HttpThreadsEntity()
            {
                threadsname = name,
                recipients = new List<string>() { name },
                smsList = bodies.Select(b => new HttpSMSModel() { address = name, body = b, type = 1 }).ToList(),
            };
        }

        [Fact]
        public void MessagesImportAttachmentDefaultAppAndDelete()
        {
            HttpSMS sms = new HttpSMS(_phone.Device.IPAddressPort);
            Assert.Equal("0000", sms.Import(new List<HttpThreadsEntity>() { Thread("Ann", "hi", "there"), Thread("Bob", "yo") }));
            List<HttpThreadsEntity> threads = sms.Query<List<HttpThreadsEntity>>();
            Assert.Equal(new[] { "Ann", "Bob" }, threads.Select(t => t.threadsname));
            Assert.Equal(new[] { "hi", "there" }, threads[0].smsList.Select(m => m.body));

            HttpPartModel part = new HttpPartModel() { cl = "photo.jpg", _data = new byte[] { 9, 8, 7 } };
            string partId;
            Assert.Equal("0000", sms.UploadSMSAtta(part, out partId));
            // The upload gives back a part id, and GetMsgAttachment for that id returns the
            // uploaded bytes unchanged.
            Assert.Equal(new byte[] { 9, 8, 7 }, sms.GetMsgAttachment(partId));

            // The phone starts out as not the default SMS app; set and reset each report success
            // and flip what IsDefaultSMSApp answers.
            Assert.False(sms.IsDefaultSMSApp().isDefaultSMSApp);
            Assert.True(sms.SetDefaultSMSApp().setDefaultSMSApp);
            Assert.True(sms.IsDefaultSMSApp().isDefaultSMSApp);
            Assert.True(sms.ResetDefaultSMSApp().resetDefaultSMSApp);
            Assert.False(sms.IsDefaultSMSApp().isDefaultSMSApp);

            int deleted = -1;
            sms.SingleTransferSuccessEvent += (ok, count, total) => deleted = count;
            // Each key pairs an id with :THREAD or :SMS. The reported count is 3, one per key
            // including the made-up 999999 id, and no thread is left afterwards.
            sms.Delete(new Dictionary<string, int>() { { threads[0].id + ":THREAD", 2 }, { threads[1].smsList[0]._id + ":SMS", 1 }, { "999999:SMS", 1 } });
            Assert.Equal(3, deleted);
            Assert.Empty(sms.Query<List<HttpThreadsEntity>>());

            // A phone that rejects the first thread and takes the second, which has no messages.
            int replies = 0;
            // replies++ == 0 holds only on the first request, so the first thread is answered
            // false and every later request true.
            using (TestHttpServer rejecting = new TestHttpServer(c => { byte[] b = Encoding.UTF8.GetBytes(replies++ == 0 ? "{\"result\":false}" : "{\"result\":true}"); c.Response.OutputStream.Write(b, 0, b.Length); }))
            {
                ARDeviceInfo device = new ARDeviceInfo() { SerialNumber = "rejecting", ServiceId = "rejecting", IPAddressPort = rejecting.Address };
                DeviceManager.getInstence().AddDeviceByServiceId(device);
                new HttpSMS(rejecting.Address).Import(new List<HttpThreadsEntity>() { Thread("Rejected thread", "no"), new HttpThreadsEntity() { threadsname = "Empty thread" } });
                DeviceManager.getInstence().RemoveDeviceByServiceId(device);
            }
            // FailedCollection is keyed by thread name: the rejected thread is listed, and the
            // empty thread is not.
            Assert.Contains(ResultDataManager.getInstence().FailedCollection, f => f.Key == "Rejected thread");
            Assert.DoesNotContain(ResultDataManager.getInstence().FailedCollection, f => f.Key == "Empty thread");
            Assert.True(sms.EraseDevice());
        }

        [Fact]
        public void SkipDuringImportRecordsTheRestAsSkipped()
        {
            HttpSMS sms = new HttpSMS(_phone.Device.IPAddressPort);
            // SkipCommand runs from the first item event, so only First is imported, and Second
            // and Third are recorded by name in SkipCollection.
            sms.SingleTransferItemEvent += name => sms.SkipCommand();

            sms.Import(new List<HttpThreadsEntity>() { Thread("First", "a"), Thread("Second", "b"), Thread("Third", "c") });

            Assert.Equal(new[] { "First" }, sms.Query<List<HttpThreadsEntity>>().Select(t => t.threadsname));
            Assert.Contains("Second", ResultDataManager.getInstence().SkipCollection);
            Assert.Contains("Third", ResultDataManager.getInstence().SkipCollection);
            sms.EraseDevice();
        }
    }
}
