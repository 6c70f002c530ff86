using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace CiscoTelepresencePlugin.Tests
{
    /// <summary>
    /// Each driver against the codec stand-in: what the codec received and what the driver returned.
    /// </summary>
    public class DriverTests
    {
        [Fact]
        public void TelnetV7RunsEveryCommand()
        {
            // Firmware 7 over telnet: hang-up is Call DisconnectAll, each tilt step is 25, pan
            // stops at 65535 and one volume press moves the level by 5.
            using (var codec = new CodecFixture(7))
                RunsEveryCommand(codec, new CiscoTelnet7("localhost", "admin", "secret", codec.TelnetPort), "Call DisconnectAll", "Preset Activate PresetId: 2", 25, 65535, 5);
        }

        [Fact]
        public void TelnetV9RunsEveryCommand()
        {
            // Same firmware family as the HTTP v9 facts, yet the numbers differ: tilt steps by 300
            // here, with a pan limit of 65535 and volume steps of 5.
            using (var codec = new CodecFixture(9))
                RunsEveryCommand(codec, new CiscoTelnet9("localhost", "admin", "secret", codec.TelnetPort), "Call Disconnect", "Camera Preset Activate PresetId: 2", 300, 65535, 5);
        }

        [Fact]
        public void HttpV7RunsEveryCommand()
        {
            // Its first preset slot holds no preset: the presets after it are still listed.
            using (var codec = new CodecFixture(7, "secret", "", "Door", "Table", "Whiteboard", "Window", "Ceiling"))
                RunsEveryCommand(codec, new CiscoHttp7_3("localhost", "admin", "secret", codec.HttpPort), "Call DisconnectAll", "Preset Activate PresetId: 2", 25, 65535, 5);
        }

        [Fact]
        public void HttpV9RunsEveryCommand()
        {
            // The HTTP v9 driver hangs up by call id, stops pan at 10000 and moves volume by 2, so
            // these numbers go with the driver rather than with the firmware.
            using (var codec = new CodecFixture(9))
                RunsEveryCommand(codec, new CiscoHttp9_1("localhost", "admin", "secret", codec.HttpPort), "Call Disconnect CallId: 1", "Camera Preset Activate PresetId: 2", 300, 10000, 2);
        }

        [Fact]
        public void HttpsV9RunsEveryCommand()
        {
            // The trailing true sends the same driver to the HTTPS port, which the fixture serves
            // with localhost.pfx.
            using (var codec = new CodecFixture(9))
                RunsEveryCommand(codec, new CiscoHttp9_1("localhost", "admin", "secret", codec.HttpsPort, true), "Call Disconnect CallId: 1", "Camera Preset Activate PresetId: 2", 300, 10000, 2);
        }

        [Fact]
        public void WrongCredentialsReachNoCommandAndMakeNoCall()
        {
            using (var codec = new CodecFixture(9, "another"))
            {
                // Both protocols are tried, including the v7 HTTP driver against a firmware 9
                // codec.
                var devices = new ICiscoTelepresenceDevice[] { new CiscoTelnet9("localhost", "admin", "secret", codec.TelnetPort),
                    new CiscoHttp9_1("localhost", "admin", "secret", codec.HttpPort), new CiscoHttp7_3("localhost", "admin", "secret", codec.HttpPort) };
                foreach (var device in devices)
                {
                    // A refused login gives an empty meeting list rather than an exception.
                    Assert.Equal(0, device.GetMeetings().Count);
                    device.VolumeUp();
                    bool dialed = false;
                    // The handler is attached before the dial, so the completion is caught even if
                    // it is raised during DialNumber.
                    device.CommandComplete += (sender, e) => dialed |= ((CommandEventArgs)e).Data == "DialNumber";
                    device.DialNumber("5551234");
                    CodecFixture.WaitFor(() => dialed, "the dial to end");
                    Assert.False(device.InCall);
                }
                // Half a second lets any late asynchronous post arrive before Received is checked
                // to be empty.
                Thread.Sleep(500);
                Assert.Empty(codec.Codec.Received);
                Assert.Contains("telnet: login refused for admin", codec.Output.ToString());
                Assert.Contains("(wrong credentials)", codec.Output.ToString());
            }
        }

        [Fact]
        public void UnreachableCodecYieldsNoMeetingsOrPresetsAndMovesNoCamera()
        {
            // FreePort stops its listener before returning, so nothing listens on this port.
            int port = CodecFixture.FreePort();
            Assert.Equal(0, new CiscoTelnet7("localhost", "admin", "secret", port).GetMeetings().Count);
            foreach (var device in new ICiscoTelepresenceDevice[] { new CiscoHttp7_3("localhost", "admin", "secret", port), new CiscoHttp9_1("localhost", "admin", "secret", port) })
            {
                Assert.Equal(0, device.GetMeetings().Count);
                bool completed = false;
                device.CommandComplete += (sender, e) => completed = true;
                // completed is checked with no wait, so CommandComplete has to be raised before
                // GetPresets returns, even on failure.
                Assert.Empty(device.GetPresets());
                Assert.True(completed);
                // With no codec to read a position from, each move only has to return without
                // throwing.
                device.MoveCameraUp();
                device.MoveCameraDown();
                device.MoveCameraLeft();
                device.MoveCameraRight();
            }
        }

        [Fact]
        public void SecondDialDuringACallIsRefused()
        {
            using (var codec = new CodecFixture(7))
            {
                // Three separate drivers; only the first dial may reach the codec, and Count
                // matches any command that begins with Dial.
                new CiscoTelnet7("localhost", "admin", "secret", codec.TelnetPort).DialNumber("5551234");
                new CiscoTelnet7("localhost", "admin", "secret", codec.TelnetPort).DialNumber("5559999");
                new CiscoHttp7_3("localhost", "admin", "secret", codec.HttpPort).DialNumber("5559999");
                Thread.Sleep(500);
                Assert.Equal(1, codec.Count("Dial"));
                Assert.Equal("5551234", codec.Codec.CallNumber);
            }
        }

        [Fact]
        public void TelnetReconnectsAfterTheCodecRestarts()
        {
            using (var codec = new CodecFixture(7))
            {
                var telnet = new CiscoTelnet7("localhost", "admin", "secret", codec.TelnetPort);
                // Restart closes the session the driver made before it and opens new listeners on
                // the same ports.
                codec.Restart();
                // The commands sent before the driver sees the session closed are lost; then it reconnects.
                for (int i = 0; i < 5 && codec.Count("Audio Volume Increase") == 0; i++)
                {
                    telnet.VolumeUp();
                    Thread.Sleep(200);
                }
                // The loop stops at the first increase, so a count above 1 would mean a lost
                // command arrived late.
                Assert.Equal(1, codec.Count("Audio Volume Increase"));
            }
        }

        /// <summary>
        /// Shared script: hangup and presetActivate are the command texts the driver must send,
        /// step is one tilt move, panLimit is where pan is clamped, and volumeSteps is the change
        /// made by one volume press.
        /// </summary>
        static void RunsEveryCommand(CodecFixture codec, ICiscoTelepresenceDevice device, string hangup, string presetActivate, int step, int panLimit, int volumeSteps)
        {
            var meetings = device.GetMeetings().Meetings;
            // Titles from the sample bookings, in start order; the second meeting has no dial
            // information.
            Assert.Equal(new[] { "Design review", "Facilities walk-through", "Customer call", "Planning" }, meetings.Select(m => m.Title));
            Assert.Equal("5551001", meetings[0].DialInfo);
            Assert.True(string.IsNullOrEmpty(meetings[1].DialInfo));
            Assert.Equal(new[] { "Door", "Table", "Whiteboard", "Window", "Ceiling" }, device.GetPresets());

            device.SetPreset(2);
            CodecFixture.WaitFor(() => codec.Codec.LastPreset == 2, "the preset");
            Assert.Equal(1, codec.Count(presetActivate));

            // The camera's position is read once, then each step builds on it; a step past the limit stops at it.
            codec.Codec.Pan = panLimit - 10;
            // Pan starts 10 short of the limit, so the right step must land exactly on panLimit
            // rather than go past it.
            device.MoveCameraRight();
            CodecFixture.WaitFor(() => codec.Codec.Pan == panLimit, "the clamped pan");
            device.MoveCameraUp();
            // Tilt is expected to start at 500, so one step up gives 525 for telnet v7 and 800 for
            // v9.
            CodecFixture.WaitFor(() => codec.Codec.Tilt == 500 + step, "the tilt step");

            // A poll's clone that disconnects leaves this device's requests alone.
            var clone = device.Clone();
            device.VolumeUp();
            clone.Disconnect();
            // For example 50 + 5 = 55 over telnet, or 50 + 2 = 52 for HTTP v9.
            CodecFixture.WaitFor(() => codec.Codec.Volume == 50 + volumeSteps, "the volume up");
            device.VolumeDown();
            CodecFixture.WaitFor(() => codec.Codec.Volume == 50, "the volume down");

            device.SetMute(true);
            CodecFixture.WaitFor(() => codec.Codec.MicrophoneMuted, "the mute");
            device.SetMute(false);
            CodecFixture.WaitFor(() => !codec.Codec.MicrophoneMuted, "the unmute");

            device.SetPresent(true);
            CodecFixture.WaitFor(() => codec.Codec.Presenting, "the presentation");
            device.SetPresent(false);
            CodecFixture.WaitFor(() => !codec.Codec.Presenting, "the end of the presentation");

            device.DialNumber("5551234");
            CodecFixture.WaitFor(() => codec.Codec.CallNumber == "5551234", "the call");
            // InCall has to come from what the driver reads back from the codec, not only from
            // having dialed.
            CodecFixture.WaitFor(() => device.InCall, "the driver to see the call");
            device.Hangup();
            CodecFixture.WaitFor(() => codec.Codec.CallNumber == null, "the hang-up");
            Assert.Equal(1, codec.Count(hangup));
            device.Disconnect();
            // After Disconnect the driver still answers a meetings request with all four bookings.
            Assert.Equal(4, device.GetMeetings().Count);
        }
    }
}
