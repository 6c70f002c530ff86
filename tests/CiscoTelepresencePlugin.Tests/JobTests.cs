using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using HubStandIn;
using Xunit;

namespace CiscoTelepresencePlugin.Tests
{
    /// <summary>
    /// One test a job of the plugin, as the hub runs it against the codec over telnet v9, then
    /// the rules and error paths those jobs rest on. Screens are 4 by 4, cells counted by rows.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartWritesTheDefaultSettingsAndTakesTheIconBesideThePlugin()
        {
            string folder = PluginRun.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "ctppluginicon.png"), new byte[] { 1, 2, 3 });
            // null in place of a codec and no settings, so the plugin must write its default
            // settings file itself.
            using (var run = new PluginRun(null, folder, new string[0]))
            {
                string file = File.ReadAllText(run.SettingsFile);
                Assert.Contains("<!--  Select which protocol to use", file);
                Assert.Contains("<Protocol />", file);
                Assert.Contains("<Username />", file);
                Assert.Contains("<NewMeetingCheckInterval>30</NewMeetingCheckInterval>", file);
                // An empty Protocol is refused with the same wording as unknown text, as the FAX
                // case below shows.
                Assert.True(run.Logged("\"\" is not valid"));
                run.Hub.Connect("ann");
                // The icon comes from ctppluginicon.png in the plugin's folder.
                Assert.Equal(new byte[] { 1, 2, 3 }, run.Hub.Screen("ann").ImageBytes);
            }
        }

        [Fact]
        public void StartPicksTheDriverLoadsMeetingsAndPresetsAndPolls()
        {
            string icon = Path.GetTempFileName();
            File.WriteAllBytes(icon, new byte[] { 4, 5 });
            // The Icon setting names a file elsewhere, and its bytes are used in place of the one
            // beside the plugin.
            using (var run = new PluginRun("Protocol=telnetV9fw", "Icon=" + icon))
            {
                Assert.True(run.Logged("Telnet Loaded v9 FW"));
                Assert.True(run.Logged("Meetings Loaded(4)"));
                Assert.True(run.Logged("Presets Loaded(5)"));
                run.Hub.Connect("ann");
                Assert.Equal(new byte[] { 4, 5 }, run.Hub.Screen("ann").ImageBytes);
                // One Bookings List comes from the load at start, so three means at least two
                // polls have run.
                CodecFixture.WaitFor(() => run.Codec.Count("Bookings List") >= 3, "two polls");
            }
            File.Delete(icon);
        }

        [Theory]
        [InlineData("Hostname=", "(TELNET): Missing Hostname")]
        [InlineData("Username=", "(TELNET): Missing Username")]
        [InlineData("Protocol=SERIAL", "\"SERIAL\" is not supported yet...")]
        [InlineData("Protocol=FAX", "\"FAX\" is not valid")]
        public void StartStaysIdleOnAMissingOrUnknownSetting(string setting, string logged)
        {
            using (var run = new PluginRun(setting))
            {
                // Missing host and user are logged with a (TELNET) prefix; SERIAL is a known value
                // that is refused, FAX an unknown one.
                Assert.True(run.Logged(logged));
                // Without this line no polling was scheduled, and the codec must have received
                // nothing at all.
                Assert.False(run.Logged("Timers Set Up"));
                Assert.Empty(run.Codec.Codec.Received);
            }
        }

        [Fact]
        public void StartStaysIdleWhenTheSettingsCannotBeMade()
        {
            // Loaded from its bytes, as some hosts load plugins, it has no folder for its settings file.
            var plugin = (Intel.CFC.Plugin.CFCPlugin)Activator.CreateInstance(Assembly.Load(File.ReadAllBytes(typeof(Buttons).Assembly.Location))
                .GetType("CiscoTelepresencePlugin.CiscoTelepresencePlugin"));
            // The log is collected by hand because this plugin is not wrapped in a PluginRun.
            var log = new List<string>();
            plugin.MessageLogged += (message, e) => log.Add(message);
            var hub = new Hub(plugin);
            // Load has to cope with having no folder; it logs the failure rather than throwing.
            plugin.Load();
            Assert.Contains(log, l => l.Contains("Unable to get settings"));
            // Connecting, disconnecting and unloading an idle plugin must not throw.
            hub.Connect("ann");
            hub.Disconnect("ann");
            plugin.UnLoad();
        }

        [Theory]
        [InlineData("Port=twenty", "(TELNET): twenty is invalid, expecting a number.  Defaulting to port 23")]
        [InlineData("NewMeetingCheckInterval=soon", "Using default value, 30 seconds")]
        public void StartFallsBackOnANonNumericValue(string setting, string logged)
        {
            using (var run = new PluginRun(setting))
            {
                // A non-numeric value falls back to its default (port 23, 30 seconds), and start
                // still goes on to set up the timers.
                Assert.True(run.Logged(logged));
                Assert.True(run.Logged("Timers Set Up"));
            }
        }

        [Fact]
        public void MeetingsFillTheTopRowAndFollowTheCodecsCalendar()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                var screen = run.Hub.Screen("ann");
                // Four bookings, but the top row shows only the first three.
                Assert.Equal(new[] { "Design review", "Facilities walk-through", "Customer call" }, run.TopRow("ann"));
                Assert.Equal(2, screen.IndicatorCount);
                Assert.Equal("Customer call", run.Hub.Plugin.GetHubText());
                Assert.Equal(Buttons._meetingButton.ImageBytes, screen.UIElements[0].ImageBytes);
                // Facilities walk-through has no dial information, so its cell gets the NOACTION
                // id and pressing it dials nothing.
                Assert.Equal(new Guid(Buttons.NOACTION), screen.UIElements[1].Id);
                Guid designReview = screen.UIElements[0].Id;

                run.Hub.Press("ann", 1);
                Assert.Equal(0, run.Codec.Count("Dial"));
                run.Hub.Press("ann", 0);
                Assert.Contains(CTPStrings.JoiningToast, run.Toasts);
                // Pressing the first meeting dials its DialInfo, 5551001.
                Assert.Equal("5551001", run.Codec.Codec.CallNumber);

                // Removed and added on the codec: the next poll shows it, in order of start time.
                File.WriteAllLines(run.Codec.BookingsFile, File.ReadAllLines(run.Codec.BookingsFile).Where(l => !l.StartsWith("103;")).Concat(new[] { "105;Quick sync;-7;15;5551005" }));
                // The edited bookings file is read again on the next timed poll, not right away.
                CodecFixture.WaitFor(() => run.TopRow("ann")[1] == "Quick sync", "the next poll");
                screen = run.Hub.Screen("ann");
                Assert.Equal(new[] { "Design review", "Quick sync", "Facilities walk-through" }, run.TopRow("ann"));
                // Design review keeps its Guid through the poll, so an id follows the meeting and
                // not its cell.
                Assert.Equal(designReview, screen.UIElements[0].Id);
                Assert.Equal(2, screen.IndicatorCount);
            }
        }

        [Fact]
        public void MeetingTitleStaysOffTheHubWhenShowMeetingOnHubIsFalse()
        {
            using (var run = new PluginRun("ShowMeetingOnHub=false"))
                Assert.Equal("", run.Hub.Plugin.GetHubText());
        }

        [Fact]
        public void DialPadBuildsEachPersonsNumberAndDials()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                run.Hub.Connect("bob");
                // Cell 13 opens Ann's dial pad.
                run.Hub.Press("ann", 13);
                foreach (int cell in new[] { 1, 2, 13, 15, 4, 14 })
                    run.Hub.Press("ann", cell);
                // The six presses leave 12*0, so not every press adds a character.
                Assert.Equal("Dial Number: 12*0", run.Hub.Screen("ann").Description);

                run.Hub.Press("bob", 13);
                run.Hub.Press("bob", 4);
                run.Hub.Press("bob", 0);
                // Bob's pad starts empty and stays empty, so each person keeps their own number
                // and an empty number dials nothing.
                Assert.Equal("Dial Number: ", run.Hub.Screen("bob").Description);
                run.Hub.Press("bob", 12);
                // Cell 12 on the pad leads to the screen whose description is
                // CTPStrings.CameraControls.
                Assert.Equal(CTPStrings.CameraControls, run.Hub.Screen("bob").Description);

                run.Hub.Press("ann", 0);
                Assert.Contains("Dialing 12*0", run.Toasts);
                Assert.Equal("12*0", run.Codec.Codec.CallNumber);
                // Only Ann's dial reached the codec; Bob's press of 0 sent nothing.
                Assert.Equal(1, run.Codec.Count("Dial"));
                Assert.Equal(CTPStrings.CameraControls, run.Hub.Screen("ann").Description);
                run.Hub.Press("ann", 13);
                // After dialing, Ann's pad opens empty again.
                Assert.Equal("Dial Number: ", run.Hub.Screen("ann").Description);
            }
        }

        [Fact]
        public void HangUpEndsTheCall()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                // Cell 0 joins the first meeting, and cell 12 then hangs up with a single Call
                // Disconnect.
                run.Hub.Press("ann", 0);
                run.Hub.Press("ann", 12);
                Assert.Contains(CTPStrings.EndingToast, run.Toasts);
                Assert.Null(run.Codec.Codec.CallNumber);
                Assert.Equal(1, run.Codec.Count("Call Disconnect"));
            }
        }

        [Fact]
        public void CameraScreenMovesTheCameraAndActivatesPresets()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                run.Hub.Press("ann", 14);
                var screen = run.Hub.Screen("ann");
                // Preset cells run down the last column, 3, 7, 11 and 15, so the fifth preset,
                // Ceiling, has no cell.
                Assert.Equal(new[] { "Preset 1:\nDoor", "Preset 2:\nTable", "Preset 3:\nWhiteboard", "Preset 4:\nWindow" }, new[] { 3, 7, 11, 15 }.Select(i => screen.UIElements[i].Text));
                // The position is read from the codec, below zero too.
                run.Codec.Codec.Pan = -700;
                run.Codec.Codec.Tilt = -500;
                run.Hub.Press("ann", 1);
                // Up from -500 lands on -200 and left from -700 on -1000: steps of 300 from the
                // position read, whatever its sign.
                CodecFixture.WaitFor(() => run.Codec.Codec.Tilt == -200, "the camera up");
                run.Hub.Press("ann", 4);
                CodecFixture.WaitFor(() => run.Codec.Codec.Pan == -1000, "the camera left");
                run.Hub.Press("ann", 7);
                CodecFixture.WaitFor(() => run.Codec.Codec.LastPreset == 2, "preset 2");
                run.Hub.Press("ann", 12);
                Assert.Equal(CTPStrings.CameraControls, run.Hub.Screen("ann").Description);
            }
        }

        [Fact]
        public void PresetButtonsKeepTheirIdsAcrossLoadsAndLoseTheOnesGone()
        {
            Guid door;
            string folder = PluginRun.NewFolder();
            // Both runs use the same folder; the second codec offers only Door and Sofa.
            using (var run = new PluginRun(new CodecFixture(9), folder))
            {
                run.Hub.Connect("ann");
                run.Hub.Press("ann", 14);
                door = run.Hub.Screen("ann").UIElements[3].Id;
            }
            using (var run = new PluginRun(new CodecFixture(9, "secret", "Door", "Sofa"), folder))
            {
                run.Hub.Connect("ann");
                run.Hub.Press("ann", 14);
                var screen = run.Hub.Screen("ann");
                // Door keeps the Guid it had in the first run, Sofa takes slot 2, and slot 3
                // becomes the EMPTY button.
                Assert.Equal(door, screen.UIElements[3].Id);
                Assert.Equal("Preset 2:\nSofa", screen.UIElements[7].Text);
                Assert.Equal(new Guid(Buttons.EMPTY), screen.UIElements[11].Id);
            }
        }

        [Fact]
        public void VolumeGoesUpAndDown()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                run.Hub.Press("ann", 11);
                // Cell 11 raises the volume by 5, from 50 to 55; cell 15 brings it back.
                CodecFixture.WaitFor(() => run.Codec.Codec.Volume == 55, "the volume up");
                run.Hub.Press("ann", 15);
                CodecFixture.WaitFor(() => run.Codec.Codec.Volume == 50, "the volume down");
            }
        }

        [Fact]
        public void MicrophoneMutesAndUnmutes()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                run.Hub.Press("ann", 3);
                CodecFixture.WaitFor(() => run.Codec.Codec.MicrophoneMuted, "the mute");
                run.Hub.Press("ann", 7);
                CodecFixture.WaitFor(() => !run.Codec.Codec.MicrophoneMuted, "the unmute");
                // Toasts holds exactly these two, in order, so the presses make no other toast.
                Assert.Equal(new[] { "Muting Cisco Mic", "Unmuting Cisco Mic" }, run.Toasts);
            }
        }

        [Fact]
        public void PresentationFollowsTheButtonsAndThePresenters()
        {
            using (var run = new PluginRun())
            {
                run.Hub.Connect("ann");
                run.Hub.Connect("bob");
                run.Hub.Press("ann", 8);
                CodecFixture.WaitFor(() => run.Codec.Codec.Presenting, "the presentation");
                run.Hub.Press("ann", 9);
                CodecFixture.WaitFor(() => !run.Codec.Codec.Presenting, "the end of the presentation");
                // Cells 8 and 9 start and stop the presentation from the buttons.
                Assert.Equal(new[] { "Presenting hub to Cisco", "Stop presenting hub to Cisco" }, run.Toasts);

                run.Hub.Present("ann", true);
                CodecFixture.WaitFor(() => run.Codec.Codec.Presenting, "the share");
                run.Hub.Present("bob", true);
                run.Hub.Present("ann", false);
                run.Hub.Present("bob", false);
                CodecFixture.WaitFor(() => !run.Codec.Codec.Presenting, "the unshare");
                // Only the last presenter's end stops the share.
                Assert.Equal(2, run.Codec.Count("Presentation Stop"));
            }
        }

        [Fact]
        public void LastPersonLeavingHangsUpWhenAutoDisconnectIsSet()
        {
            using (var run = new PluginRun("AutoDisconnect=true"))
            {
                run.Hub.Connect("ann");
                run.Hub.Connect("bob");
                run.Hub.Press("ann", 0);
                // Bob is still connected, so Ann leaving keeps the call.
                run.Hub.Disconnect("ann");
                Assert.Equal("5551001", run.Codec.Codec.CallNumber);
                run.Hub.Disconnect("bob");
                // No wait is needed: the hang-up is done by the time Disconnect returns.
                Assert.Null(run.Codec.Codec.CallNumber);
            }
        }

        [Fact]
        public void EncryptReplacesTheCredentialsInTheFileAndTheLoginStillWorks()
        {
            using (var run = new PluginRun("Encrypt=true"))
            {
                CodecFixture.WaitFor(() =>
                {
                    string file = File.ReadAllText(run.SettingsFile);
                    // The plugin sets Encrypt back to false and removes the plain user name and
                    // password from the file.
                    return file.Contains("<Encrypt>false</Encrypt>") && !file.Contains("<Username>admin<") && !file.Contains("<Password>secret<");
                }, "the encrypted settings");
                run.Hub.Plugin.UnLoad();
                int bookingsLists = run.Codec.Count("Bookings List");

                // A new plugin loaded from the same folder must still log in with the encrypted
                // credentials: it polls, and the codec refuses no login.
                var next = PluginRun.NewPlugin(run.Folder);
                next.Load();
                next.UnLoad();
                Assert.True(run.Codec.Count("Bookings List") > bookingsLists);
                Assert.DoesNotContain("login refused", run.Codec.Output.ToString());
            }
        }

        [Fact]
        public void NameRenamesThePlugin()
        {
            using (var run = new PluginRun("Name=Room 12"))
            {
                run.Hub.Connect("ann");
                Assert.Equal("Room 12", run.Hub.Plugin.GetPluginInfo().Name);
                // The Name setting renames both the plugin info and each person's screen group.
                Assert.Equal("Room 12", run.Hub.Screen("ann").GroupName);
            }
        }

        [Fact]
        public void DebugShowsAndHidesTheConsoleLogWhileTheHubRuns()
        {
            using (var codec = new CodecFixture(9))
            {
                string folder = PluginRun.NewFolder();
                // With Encrypt the plugin writes the file at start, Debug false in it.
                PluginRun.WriteSettings(folder, codec, "Encrypt=true");
                // edited.tmp is in the same folder as the settings file, so File.Replace can swap
                // one for the other.
                string settings = Path.Combine(folder, "CiscoTelepresencePluginSettings.xml"), edited = Path.Combine(folder, "edited.tmp");
                Action<string, string> setDebug = (from, to) =>
                {
                    // Saved the way many editors save: a new file renamed over the old one.
                    File.WriteAllText(edited, File.ReadAllText(settings).Replace("<Debug>" + from + "</Debug>", "<Debug>" + to + "</Debug>"));
                    File.Replace(edited, settings, null);
                };
                var output = new List<string>();
                // Output lines come in on another thread, hence the lock around both adding and
                // counting.
                Func<string, int> lines = text => { lock (output) return output.Count(l => l.Contains(text)); };
                var hub = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HubStandIn.exe") + "\" \"" + Path.Combine(folder, "CiscoTelepresencePlugin.dll") + "\"")
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
                // e.Data is null once the stream ends; it is stored as an empty line.
                hub.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data ?? ""); };
                hub.BeginOutputReadLine();
                try
                {
                    hub.StandardInput.WriteLine("connect ann");
                    // Logged once its writes at start are done.
                    CodecFixture.WaitFor(() => lines("CTPPLUGIN:  Settings:") == 1, "the plugin to write the file");

                    // This first change writes the file in place, while setDebug below saves it by
                    // renaming over it.
                    File.WriteAllText(settings, File.ReadAllText(settings).Replace("<Debug>false</Debug>", "<Debug>true</Debug>"));
                    CodecFixture.WaitFor(() => lines("Settings Change:  Debug") == 1, "the plugin to read Debug=true");
                    hub.StandardInput.WriteLine("press ann 11");
                    // With Debug true, Console output reaches the hub's standard output, so the
                    // command's log line appears.
                    CodecFixture.WaitFor(() => lines("VolumeUp command called") == 1, "the console log");

                    // Back to the text the plugin wrote at start.
                    setDebug("true", "false");
                    CodecFixture.WaitFor(() => lines("Settings Change:  Debug") == 2, "the plugin to read Debug=false");
                    hub.StandardInput.WriteLine("press ann 15");
                    CodecFixture.WaitFor(() => codec.Codec.Volume == 50, "the volume down");
                    // The codec back at 50 shows the press was handled, yet with Debug false its
                    // log line never reached the output.
                    Assert.Equal(0, lines("VolumeDown command called"));

                    setDebug("false", "true");
                    CodecFixture.WaitFor(() => lines("Settings Change:  Debug") == 3, "the plugin to read Debug=true again");
                    hub.StandardInput.WriteLine("press ann 15");
                    // The rename save is noticed again, so watching goes on after the file is
                    // replaced.
                    CodecFixture.WaitFor(() => lines("VolumeDown command called") == 1, "the console log again");
                }
                finally
                {
                    hub.StandardInput.WriteLine("quit");
                    // The hub is given ten seconds to quit before it is killed.
                    if (!hub.WaitForExit(10000))
                        hub.Kill();
                }
            }
        }

        [Fact]
        public void UnloadDisconnectsAndStopsPolling()
        {
            using (var run = new PluginRun())
            {
                CodecFixture.WaitFor(() => run.Codec.Count("Bookings List") >= 2, "a poll");
                run.Hub.Plugin.UnLoad();
                // The wait lets any poll already under way finish before the count is taken.
                Thread.Sleep(1500);
                int polls = run.Codec.Count("Bookings List");
                Thread.Sleep(2000);
                // Two more seconds with no new Bookings List shows the timer has stopped.
                Assert.Equal(polls, run.Codec.Count("Bookings List"));
                string output = run.Codec.Output.ToString();
                Assert.Equal(Regex.Matches(output, "logged in").Count, Regex.Matches(output, "logged out").Count);
            }
        }
    }
}
