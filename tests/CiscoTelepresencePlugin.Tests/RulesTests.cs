/*
 * Checks the meetings, HTTPS and settings rules without a codec: booking XML strings go straight
 * into CTPMeetings and the tests read back its Meetings list. Meeting objects are also built
 * directly to test joinability. CertificateValidation is called with hand-picked policy errors,
 * and XMLFile is pointed at a folder that does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SettingsManagerLib;
using Xunit;

namespace CiscoTelepresencePlugin.Tests
{
    /// <summary>
    /// The rules under the meetings, HTTPS and settings jobs that need no codec.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// The id also serves as title and dial number, so any of those fields identifies the
        /// booking. Every booking gets a 300-second start buffer.
        /// </summary>
        static string Booking(string id, string status, DateTime start, DateTime end)
        {
            return "<Booking><Id>" + id + "</Id><Title>" + id + "</Title><BookingStatus>" + status + "</BookingStatus><Time><StartTime>"
                + start.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</StartTime><StartTimeBuffer>300</StartTimeBuffer><EndTime>" + end.ToString("yyyy-MM-ddTHH:mm:ssZ")
                + "</EndTime></Time><DialInfo><Calls><Call><Number>" + id + "</Number></Call></Calls></DialInfo></Booking>";
        }

        [Fact]
        public void MeetingsDropEndedAndNotOkBookingsAndFollowStartTime()
        {
            DateTime now = DateTime.UtcNow;
            // The bookings are listed out of start order and include one that ended a minute ago
            // and one whose status is Declined.
            var meetings = new CTPMeetings("<XmlDoc><Bookings>" + Booking("later", "OK", now.AddHours(2), now.AddHours(3)) + Booking("ended", "OK", now.AddHours(-2), now.AddMinutes(-1))
                + Booking("now", "OK", now.AddMinutes(-5), now.AddMinutes(30)) + Booking("declined", "Declined", now.AddMinutes(1), now.AddMinutes(30)) + "</Bookings></XmlDoc>").Meetings;
            // Both the ended and the declined bookings are expected to be dropped. "now" is
            // expected before "later" although it is listed after it, because it started five
            // minutes ago.
            Assert.Equal(new[] { "now", "later" }, meetings.Select(m => m.Id));
            Assert.True(meetings[0].Order < meetings[1].Order);
            Assert.Equal("now", meetings[0].DialInfo);
        }

        [Fact]
        public void MeetingsKeepAnyTitleListBookingsWithoutCallsAndAreNoneForAFeedWithoutBookings()
        {
            DateTime now = DateTime.UtcNow;
            Func<string, string> booking = id => Booking(id, "OK", now.AddMinutes(-5), now.AddMinutes(30));
            // One booking keeps an empty Calls element and another loses DialInfo entirely. The
            // "Café" title checks that a non-ASCII title survives.
            var meetings = new CTPMeetings("<XmlDoc><Bookings>" + booking("Café").Replace("<Calls><Call><Number>Café</Number></Call></Calls>", "<Calls/>")
                + booking("no dial info").Replace("<DialInfo><Calls><Call><Number>no dial info</Number></Call></Calls></DialInfo>", "") + booking("with a call") + "</Bookings></XmlDoc>").Meetings;
            Assert.Equal(new[] { "Café", "no dial info", "with a call" }, meetings.Select(m => m.Title));
            // An empty Calls element and a missing DialInfo are both expected to give a null
            // DialInfo.
            Assert.Equal(new[] { null, null, "with a call" }, meetings.Select(m => m.DialInfo));
            Assert.Empty(new CTPMeetings("<XmlDoc></XmlDoc>").Meetings);
            // Text that is not XML is expected to give an empty list rather than throw.
            Assert.Empty(new CTPMeetings("not XML").Meetings);
        }

        [Fact]
        public void MeetingIsJoinableFromItsStartBufferUntilItEndsWhenThereIsANumber()
        {
            DateTime now = DateTime.Now;
            Func<double, double, string, bool> joinable = (start, end, number) =>
                new CTPMeetings.Meeting { StartTime = now.AddMinutes(start), EndTime = now.AddMinutes(end), StartTimeBuffer = 300, DialInfo = number }.isJoinable;
            // With the 300-second buffer, a start 4 minutes ahead is inside the window and 6
            // minutes ahead is outside. A meeting that started 20 minutes ago is joinable until
            // its end, and a null number is never joinable.
            Assert.True(joinable(4, 30, "1"));
            Assert.False(joinable(6, 30, "1"));
            Assert.True(joinable(-20, 10, "1"));
            Assert.False(joinable(-20, -10, "1"));
            Assert.False(joinable(-1, 30, null));
        }

        [Fact]
        public void SelfSignedCertificateIsAcceptedOnlyForTheConfiguredHost()
        {
            var certificate = new X509Certificate2(Path.Combine(CodecFixture.StandInFolder, "localhost.pem"));
            var chain = new X509Chain();
            chain.Build(certificate);
            var validation = new CertificateValidation("codec.example");
            // A chain error is accepted only when the request host matches the host given to
            // CertificateValidation.
            Assert.True(validation.CertValidationHandler(WebRequest.Create("https://codec.example/"), certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            Assert.False(validation.CertValidationHandler(WebRequest.Create("https://other.example/"), certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
            // A name mismatch is rejected even for the configured host.
            Assert.False(validation.CertValidationHandler(WebRequest.Create("https://codec.example/"), certificate, chain, SslPolicyErrors.RemoteCertificateNameMismatch));
        }

        [Fact]
        public void SettingsThatCannotBeSavedAreReported()
        {
            ISettingsStorage store = new XMLFile();
            // A fresh GUID folder that is never created, so the save is expected to fail with
            // IOException.
            string missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.Throws<IOException>(() => store.WriteSettings(Path.Combine(missingFolder, "CiscoTelepresencePluginSettings.xml"), new MySettings(), typeof(MySettings)));
        }
    }
}
