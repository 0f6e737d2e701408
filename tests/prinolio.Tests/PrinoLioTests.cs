/*
 * Drives the PrinoLio form through its private controls and checks what reaches the board library
 * and what the form shows. WithForm runs each test body on an STA thread and rethrows its failure
 * on the test thread. Get reads private fields by reflection, and Click, Open and Send build on
 * it. BoardTrace points file descriptor 1 at a temp file for one action, and MessageBoxText closes
 * a modal message box from a UI timer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PrinoLio.Tests
{
    // Drives the PrinoLio form as Main creates it, with the ActiveHost32 stand-in (stubs/) as the board.
    public class PrinoLioTests
    {
        /// <summary>
        /// These libc calls let BoardTrace redirect file descriptor 1 itself, not just Console.Out,
        /// so any write to standard output in the process lands in the file.
        /// </summary>
        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        private static extern int close(int fd);

        // Runs job on a thread of its own, the form's UI thread, with the form shown (and so loaded).
        private static void WithForm(Action<PrinoLio> job)
        {
            // Set on the worker thread and rethrown after Join; ExceptionDispatchInfo keeps the
            // original stack trace, so a failed assertion inside job fails the calling test.
            ExceptionDispatchInfo failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new PrinoLio())
                    {
                        form.Show();
                        job(form);
                    }
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            // WinForms controls and modal message boxes need a single-threaded apartment, and it
            // must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            failure?.Throw();
        }

        private static T Get<T>(PrinoLio form, string name)
        {
            // A wrong name makes GetField return null and this call throw, and a field of another
            // type fails the cast.
            return (T)typeof(PrinoLio).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Click(PrinoLio form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        private static void Open(PrinoLio form)
        {
            // Index 0 is the first listed board, which is why the traces below name device 0.
            Get<ComboBox>(form, "cmbDevList").SelectedIndex = 0;
            Click(form, "btnOpenDevice");
        }

        // Types one value in each SPI Transmit box, leaves the others empty, and presses Send.
        private static void Send(PrinoLio form, params string[] boxes)
        {
            // Boxes past the given values are emptied, so nothing from an earlier Send carries
            // over, and any value past the fifth is ignored.
            for (int box = 1; box <= 5; box++)
                Get<TextBox>(form, "tbSPITransmit" + box).Text = box <= boxes.Length ? boxes[box - 1] : "";
            Click(form, "btnWriteByte");
        }

        private static string Received(PrinoLio form)
        {
            return Get<TextBox>(form, "tbDataBytes").Text;
        }

        // What reached the board while act ran: the lines the stand-in traces on standard output.
        private static string[] BoardTrace(Action act)
        {
            string path = Path.GetTempFileName();
            // dup saves the real standard output and dup2 aims descriptor 1 at the file; finally
            // restores it and closes the copy even when act throws, and the file is read only
            // after the stream is disposed.
            int stdout = dup(1);
            using (var file = new FileStream(path, FileMode.Create))
            {
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                try
                {
                    act();
                }
                finally
                {
                    dup2(stdout, 1);
                    close(stdout);
                }
            }
            return File.ReadAllLines(path);
        }

        // Closes the message box that act shows, so that no test waits on it, and gives back its text.
        private static string MessageBoxText(Action act)
        {
            string text = null;
            // A WinForms timer still ticks on this UI thread while the modal box runs its own
            // message loop, so every 50 ms it looks for the box, reads its text and closes it,
            // letting act return; with no box the result stays null.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Mono's message box is a form of its own, its text in msgbox_text
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null)
                        return;
                    timer.Stop();
                    text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                };
                timer.Start();
                act();
            }
            return text;
        }

        [Fact]
        public void StartListsTheBoardsNamedInTheSetting()
        {
            // Cleared in finally so the setting cannot reach other tests, even when the assertion
            // fails.
            Environment.SetEnvironmentVariable("ACTIVEHOST_BOARDS", "Alpha,Beta");
            try
            {
                WithForm(form => Assert.Equal(new[] { "Alpha", "Beta" }, Get<ComboBox>(form, "cmbDevList").Items.Cast<string>()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ACTIVEHOST_BOARDS", null);
            }
        }

        [Fact]
        public void OpenConnectsTheSelectedBoard()
        {
            WithForm(form =>
            {
                // Opening sends one open by index, then sets flags 0 and 1 of channel 0 to 1, in
                // this order.
                Assert.Equal(new[]
                {
                    "EPT_AH_OpenDeviceByIndex 0",
                    "EPT_AH_SetChannelConnectionFlag device 0 channel 0 flag 0 value 1",
                    "EPT_AH_SetChannelConnectionFlag device 0 channel 0 flag 1 value 1",
                }, BoardTrace(() => Open(form)));
                Assert.False(Get<Button>(form, "btnOpenDevice").Enabled);
                Assert.True(Get<Button>(form, "btnCloseDevice").Enabled);
                Assert.True(Get<Button>(form, "btnWriteByte").Enabled);
                Assert.Equal("Device Connected", Get<Label>(form, "lblDeviceConnected").Text);
            });
        }

        [Fact]
        public void OpenWithNoBoardSelectedSaysItCouldNot()
        {
            WithForm(form =>
            {
                // With nothing selected, the open fails with a message box, and the buttons stay
                // as they were before connecting.
                Assert.StartsWith("Could not open device", MessageBoxText(() => Click(form, "btnOpenDevice")));
                Assert.True(Get<Button>(form, "btnOpenDevice").Enabled);
                Assert.False(Get<Button>(form, "btnWriteByte").Enabled);
            });
        }

        [Fact]
        public void CloseDisconnectsTheBoard()
        {
            WithForm(form =>
            {
                Open(form);
                Assert.Equal(new[] { "EPT_AH_CloseDeviceByIndex 0" }, BoardTrace(() => Click(form, "btnCloseDevice")));
                Assert.True(Get<Button>(form, "btnOpenDevice").Enabled);
                Assert.False(Get<Button>(form, "btnCloseDevice").Enabled);
                Assert.False(Get<Button>(form, "btnWriteByte").Enabled);
                Assert.Equal(" ", Get<Label>(form, "lblDeviceConnected").Text);
            });
        }

        [Fact]
        public void SendPutsEachTypedByteOnTheBus()
        {
            WithForm(form =>
            {
                Open(form);
                // "0x5A" gives 0x5a, empty box 2 is skipped, and " c3, " gives 0xc3 despite the
                // spaces and comma; each byte is followed by trigger 0x01.
                Assert.Equal(new[]
                {
                    "EPT_AH_SendByte channel 2 byte 0x5a",
                    "EPT_AH_SendTrigger 0x01",
                    "EPT_AH_SendByte channel 2 byte 0xc3",
                    "EPT_AH_SendTrigger 0x01",
                }, BoardTrace(() => Send(form, "0x5A", "", " c3, ")));
            });
        }

        [Fact]
        public void SendWithAnOddNumberOfDigitsSaysSoAndSendsNothing()
        {
            WithForm(form =>
            {
                Open(form);
                string text = null;
                // The empty trace shows that even the valid "5A" is never sent: the odd box stops
                // the whole Send first.
                Assert.Empty(BoardTrace(() => text = MessageBoxText(() => Send(form, "5A", "c"))));
                Assert.StartsWith("The Binary key cannot have an odd number of digits", text);
            });
        }

        [Fact]
        public void ReceiveShowsEachByteOfACommandAndDecodesItWhole()
        {
            WithForm(form =>
            {
                Open(form);
                string[] trace = BoardTrace(() =>
                {
                    // Command 05 with length 04 arrives as AA BB and CRC bytes C1 C2, split over
                    // two presses, so the command is gathered across calls.
                    Send(form, "05", "04", "AA", "BB", "C1");
                    Send(form, "C2");
                });
                Assert.Equal("05 04 aa bb c1 c2 ", Received(form));
                // The payload array is Length long, four, yet only AA and BB land in it, and the
                // last two slots stay zero.
                Assert.Equal(new byte[] { 0xAA, 0xBB, 0, 0 }, Get<Tel_D>(form, "TelDReceiveData").Payload);
                // only the trigger after the last CRC byte finds the command whole, and starts its answer
                Assert.Equal(new[]
                {
                    "EPT_AH_SendByte channel 2 byte 0xc2",
                    "EPT_AH_SendTrigger 0x01",
                    "EPT_AH_SendByte channel 2 byte 0x55",
                    "EPT_AH_SendTrigger 0x02",
                }, trace.Skip(trace.Length - 4));
            });
        }

        // ack, ack, length, ack reason, status, then over a length of 5 as many message bytes, then CRC1, CRC2;
        // the last state sends CRC2 again as it ends
        [Theory]
        [InlineData("01", "55 55 04 00 00 32 1a 1a")]
        [InlineData("02", "55 55 10 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 32 1a 1a")]
        public void ACommandIsAnsweredFromTheTableByteByByte(string command, string answer)
        {
            // For 01: ack 55 55, length 04, reason 00, status 00, no message bytes since 04 is not
            // over 5, then 32, 1a, 1a. For 02, length 0x10 puts sixteen message bytes after the
            // status, 24 bytes in all.
            WithForm(form =>
            {
                Open(form);
                string[] trace = BoardTrace(() =>
                {
                    // The last trigger of this command sends the first answer byte, so the loop
                    // presses Send with up to five filler bytes until every other byte has had a
                    // trigger: 7 left gives 5 and 2, and 23 gives 5, 5, 5, 5 and 3.
                    Send(form, command, "02", "00", "00");
                    // one trigger for each byte of the answer after the first
                    for (int left = answer.Split(' ').Length - 1; left > 0; left -= 5)
                        Send(form, Enumerable.Repeat("00", Math.Min(left, 5)).ToArray());
                });
                // Each answer byte is the byte sent just before a trigger 0x02.
                Assert.Equal(answer, string.Join(" ", Enumerable.Range(1, trace.Length - 1)
                    .Where(line => trace[line] == "EPT_AH_SendTrigger 0x02")
                    .Select(line => trace[line - 1].Replace("EPT_AH_SendByte channel 2 byte 0x", ""))));
                // no longer pending: what comes back is shown and decoded again
                Assert.Equal(command + " 02 00 00 1a ", Received(form));
            });
        }

        [Fact]
        public void NoAnswerWithoutAWholeCommand()
        {
            WithForm(form =>
            {
                Open(form);
                // 0x16 is above TELD_COMMAND_MAX: not a command, so 02 00 00 is an unfinished command 2,
                // and the trigger after each byte finds nothing pending
                Assert.DoesNotContain("EPT_AH_SendTrigger 0x02", BoardTrace(() => Send(form, "16", "02", "00", "00")));
                Assert.Equal("16 02 00 00 ", Received(form));
            });
        }

        [Fact]
        public void ScreenResetClearsReceiveAndTransmitBoxesTwoToFive()
        {
            WithForm(form =>
            {
                // No board is opened here; the reset clears the receive box and transmit boxes 2
                // to 5, while box 1 keeps its text.
                Get<TextBox>(form, "tbDataBytes").Text = "01 02 ";
                for (int box = 1; box <= 5; box++)
                    Get<TextBox>(form, "tbSPITransmit" + box).Text = "0" + box;
                Click(form, "btnRstRcv");
                Assert.Equal("", Received(form));
                Assert.Equal(new[] { "01", "", "", "", "" },
                    Enumerable.Range(1, 5).Select(box => Get<TextBox>(form, "tbSPITransmit" + box).Text));
            });
        }

        [Fact]
        public void SpiBusResetAssertsThenReleasesTheResetLine()
        {
            WithForm(form =>
            {
                Open(form);
                // The reset is a control byte to address 0x02 with payload 0x02, then to the same
                // address with payload 0x00.
                Assert.Equal(new[]
                {
                    "EPT_AH_SendTransferControlByte address 0x02 payload 0x02",
                    "EPT_AH_SendTransferControlByte address 0x02 payload 0x00",
                }, BoardTrace(() => Click(form, "btnSPIReset")));
            });
        }

        [Theory]
        [InlineData("btnOk")]
        [InlineData("btnCancel")]
        public void LeavingClosesTheBoardAndTheProgram(string button)
        {
            WithForm(form =>
            {
                Open(form);
                // Ok and Cancel both close board 0 and then the form, which is already disposed
                // when the click returns.
                Assert.Equal(new[] { "EPT_AH_CloseDeviceByIndex 0" }, BoardTrace(() => Click(form, button)));
                Assert.True(form.IsDisposed);
            });
        }
    }
}
