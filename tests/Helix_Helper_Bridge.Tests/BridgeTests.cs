/*
 * Tests run the built bridge end to end and check its printed text. Each test calls Run with
 * command-line arguments, which starts the bridge, closes its standard input and collects
 * everything it writes. Tests that need a target process start sleep, or a renamed copy of it, and
 * kill it in finally so it never outlives the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Helix_Helper_Bridge.Tests
{
    // Each test starts the built bridge as a user does, with standard input closed so the
    // Console.Read() at the end of a command returns.
    public class BridgeTests
    {
        /// <summary>
        /// Resolved once, five directory levels above the test binaries, and passed to every bridge
        /// run as LD_LIBRARY_PATH so the dynamic loader searches there first.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));

        /// <summary>
        /// The bridge's process id is recorded before it exits, so tests can look for that exact id
        /// in the bridge's own process listing.
        /// </summary>
        static string Run(out int id, params string[] args)
        {
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Helix_Helper_Bridge"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["LD_LIBRARY_PATH"] = Stubs;
            using var bridge = Process.Start(info);
            id = bridge.Id;
            bridge.StandardInput.Close();
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // bridge while the test waits on it.
            string output = bridge.StandardOutput.ReadToEnd();
            bridge.WaitForExit();
            return output;
        }

        static string Run(params string[] args) => Run(out _, args);

        [Fact]
        public void Help_PrintsUsage_WithHelpOrNoArgument()
        {
            string help = Run("help");
            Assert.Contains("Usage:", help);
            Assert.Contains("Helix_Helper_Bridge Helix_Process_List", help);
            Assert.Contains("[BRIDGE END CALL]", help);
            // Running with no arguments must give exactly the same text as "help", not just
            // similar text.
            Assert.Equal(help, Run());
        }

        [Fact]
        public void Helix_Process_List_ListsHelixProcessesOnly()
        {
            // A plain sleep process is a running process whose name lacks Helix, so it must not be
            // listed.
            using var sleep = Process.Start("sleep", "60");
            try
            {
                string output = Run(out int id, "Helix_Process_List");
                // The bridge appears in its own listing, which gives a Helix-named process with a
                // known id.
                Assert.Contains($"ProcessName: Helix_Helper_Bridge ID: {id}", output);
                Assert.DoesNotContain("ProcessName: sleep", output);
            }
            finally { sleep.Kill(); }
        }

        [Fact]
        public void Process_List_ListsAllProcesses()
        {
            using var sleep = Process.Start("sleep", "60");
            try
            {
                Assert.Contains($"ProcessName: sleep ID: {sleep.Id}", Run("Process_List"));
            }
            finally { sleep.Kill(); }
        }

        [Fact]
        public void Source_Code_PrintsSenderAndReceiverSource()
        {
            string output = Run("Source_Code");
            // The sender's source holds these markers too, so only whole printed lines count
            int At(string marker) => output.IndexOf("############### " + marker + "\n");
            int sender = At("Start SENDER Source Code");
            int senderEnd = At("END Sender Source Code");
            int receiver = At("Start RECIVER Source Code");
            int receiverEnd = At("END RECIVER Source Code");
            // Passing the output as the message shows the whole printout when the marker order is
            // wrong.
            Assert.True(sender >= 0 && sender < senderEnd && senderEnd < receiver && receiver < receiverEnd, output);
            Assert.Contains("public static void MSG_SENDER", output[sender..senderEnd]);
            Assert.Contains("protected override void WndProc(ref Message m)", output[receiver..receiverEnd]);
        }

        [Fact]
        public void Send_HandsWholeArgumentLineToProcessWindow()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string companion = Path.Combine(dir, "Helix_Dev_Suite");
            // A copy of sleep named Helix_Dev_Suite gives a running process with that name to send
            // to.
            File.Copy("/bin/sleep", companion);
            // Gives the copy the same mode bits as sleep so it can be started.
            File.SetUnixFileMode(companion, File.GetUnixFileMode("/bin/sleep"));
            using var suite = Process.Start(companion, "60");
            try
            {
                string output = Run("Helix_Dev_Suite", "Hello_Word!");
                Assert.Contains("PARAM SEND: Helix_Dev_Suite Hello_Word!", output);
                Assert.Contains($"ProcessName: Helix_Dev_Suite ID: {suite.Id}", output);
                // The trailing newline means the data must end right after the whole argument
                // line, with both arguments joined by one space.
                Assert.Contains("Msg=0x4A wParam=10 cbData=56 lpData=Helix_Dev_Suite Hello_Word!\n", output);
            }
            finally
            {
                suite.Kill();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Send_ToUnknownProcess_PrintsErrorAndHelp()
        {
            string output = Run("No_Such_Process_Name", "Hello_Word!");
            Assert.Contains("Process: No_Such_Process_Name not found", output);
            Assert.Contains("Usage:", output);
            // An unknown target must stop the bridge before any send is attempted.
            Assert.DoesNotContain("SendMessage", output);
        }
    }
}
