using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Helix_Helper_Bridge
{
    internal class Program
    {
        // P/Invoke declarations
        // https://stackoverflow.com/questions/34116931/how-to-send-a-string-between-two-programs-in-c-sharp

        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// WM_COPYDATA lParam is passed by ref so the marshaller builds the native struct and the
        /// string buffer for the length of the call.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);


        // The Main Function
        static void Main(string[] args)
        {
            Console.WriteLine("--------------------------------[BRIDGE INIT CALL]--------------------------------");
            // If the args is 0 (user does not select args) print some helps and exit from the bridge
            if (args.Length == 0)
            {
                
                Help_Print();
                Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");
                // Waits for input so a console opened by double-click stays visible. The explicit
                // "help" path below returns without waiting.
                Console.Read();
                return;
            }

            // An empty first argument, as passed by some scripts, is treated like "help".
            if (args[0] == "help" || args[0] == "")
            {
                Help_Print();
                Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");
                return;
            }

            // Commands are matched case-sensitively. Any other first argument is treated as a
            // process name for sending.
            if (args[0] == "Helix_Process_List")
            {
                // List All Helix related process (Helix_Dev_Suite, Helix_Sim and others)
                foreach (var item in System.Diagnostics.Process.GetProcesses())
                {
                    // Contains is case-sensitive, so only names with "Helix" in this exact casing
                    // are listed.
                    if (item.ProcessName.Contains("Helix"))
                    {
                        Console.WriteLine("ProcessName: {0} ID: {1}", item.ProcessName, item.Id);
                    }

                }
                Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");
                Console.Read();

                return;
            }

            
                if (args[0] == "Process_List")
            {
                // List all running process without filtering
                foreach (var item in System.Diagnostics.Process.GetProcesses())
                {
                    Console.WriteLine("ProcessName: {0} ID: {1}", item.ProcessName, item.Id);

                }
                Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");
                Console.Read();

                return;
            }

            if (args[0] == "Source_Code")
            {
                // Print the embedded sender and receiver source code
                Source_Printer();
                Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");
                Console.Read();

                return;
            }



            //
            // ***************************
            //      Message Sender Part
            // ***************************
            // Via Command Line: Helix_Helper_Bridge.exe <process_name> <message>
            //


            // dot net try/catch as this's need
            try
            {
                // The whole args array is joined, including args[0], so the receiver gets the
                // process name too: "Helix_Dev_Suite Hello_Word!" is sent as that full string.
                string stringToSend = String.Join(" ", args);

                Console.WriteLine("PARAM SEND: " + stringToSend);

                // MEssage sender procedure
                MSG_SENDER(args[0], stringToSend);

            }
            catch (Exception e)
            {
                // Also reached when MSG_SENDER throws, for example on a process that ends between
                // enumeration and lookup.
                Console.WriteLine("*************************[BRIDGE ERROR]*************************");
                // Print the except error exception
                Console.WriteLine(e);

                string stringToSend = String.Join(" ", args);

                Console.WriteLine("PARAM TO SEND: " + stringToSend);

                Console.WriteLine("Error, probably missed parameters");
                Console.WriteLine("*************************[BRIDGE ERROR]*************************");
                // Print the help on bad parameters
                Help_Print();
            }
        }


        public static void Help_Print()
        {
            // Print some help
            Console.WriteLine("Bridge application from Extra_Scripts.py to Helix_Dev_Helper.exe");
            Console.WriteLine("Usage:");
            // FriendlyName is the running executable's file name, so the help shows the real
            // command name.
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName + " help    ### TO DISPLAY THIS HELP ###");
            Console.WriteLine();
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName + " Helix_Process_List    ### TO DISPLAY All Helix Running Process ###");
            Console.WriteLine();
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName + " Process_List    ### TO DISPLAY All Running Process without filtering ###");
            Console.WriteLine();
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName + " <process_name> <message>    ### To Send Message to specific process ###");
            Console.WriteLine("This last one may be: " + AppDomain.CurrentDomain.FriendlyName + " Helix_Dev_Suite Hello_Word! for example");
            Console.WriteLine("N.B. The <message> are intended without spaces, if you need to send a phrase consider a parsing system on the other app");
            Console.WriteLine("Per il me del futuro: questo software è universale, puoi usarlo anche in altri modi");
            Console.WriteLine("usa " + "Source_Code" + " per vedere il sorgente!");
        }


        /// <summary>
        /// Field order and types must match the Win32 COPYDATASTRUCT layout, since it is passed by
        /// reference to SendMessage.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            /// <summary>
            /// LPTStr follows CharSet.Auto, which is UTF-16 on current Windows; that matches the
            /// Encoding.Unicode count in MSG_SENDER.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpData;
        }

        // Message Sender
        public static void MSG_SENDER(string processName = "Helix_Dev_Suite", string message = "Hello")
        {
            // Search the process ID from the process name
            foreach (var item in System.Diagnostics.Process.GetProcesses())
            {
                // Exact, case-sensitive match on the process name without the ".exe" extension.
                // Only the first match is used because of the return below.
                if (item.ProcessName == processName)
                {
                    Console.WriteLine("ProcessName: {0} ID: {1}", item.ProcessName, item.Id);

                    // Create data
                    COPYDATASTRUCT cds;
                    cds.dwData = IntPtr.Zero;
                    // Byte count of the UTF-16 message plus its two-byte terminator, so "Hi" gives 4 + 2 = 6. The
                    // receiver reads cbData bytes from lpData, so changing the encoding here
                    // without changing the marshalling of lpData makes the count disagree with the
                    // data sent.
                    cds.cbData = Encoding.Unicode.GetBytes(message).Length + 2;
                    cds.lpData = message;

                    // Send message to the main window of the found process
                    IntPtr Main_Window_Handle = item.MainWindowHandle;

                    // SendMessage blocks until the target window has handled WM_COPYDATA, so the
                    // bridge returns only after the receiver is done. The wParam value 10 reaches
                    // the receiver as wParam and the return value is ignored.
                    SendMessage(Main_Window_Handle, WM_COPYDATA, new IntPtr(10), ref cds);

                    Console.WriteLine("--------------------------------[BRIDGE END CALL]--------------------------------");

                    return;
                }

            }

            Console.WriteLine("*************************[BRIDGE ERROR]*************************");
            Console.WriteLine("Process: " + processName + " not found");
            Console.WriteLine("Wrong process name, or companion app not running?");
            Console.WriteLine("*************************[BRIDGE ERROR]*************************");
            Help_Print();
            return;

        }

        public static string GetEmbeddedResource(string namespacename, string filename)
        {

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // I know, this is ugly, but works fine
            string filefullname = namespacename + "." + filename;

            // The resource name is "namespace.filename". If it is not found, the stream is null
            // and the StreamReader constructor throws ArgumentNullException.
            using (var stream = assembly.GetManifestResourceStream(filefullname))
            using (var reader = new System.IO.StreamReader(stream))
            {
                string data = reader.ReadToEnd();
                // Returning the reading buffer of the selected file
                return data;
            }

        }

        public static void Source_Printer()
        {
            Console.WriteLine("############### Start SENDER Source Code");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            // Text comes from the strongly typed resources class, not from GetEmbeddedResource.
            string Message_Sender = Helix_Helper_Bridge.Properties.Resources.Message_Sender_Source;
            Console.WriteLine(Message_Sender);

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("############### END Sender Source Code");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("############### Start RECIVER Source Code");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();

            string Message_Reciver = Helix_Helper_Bridge.Properties.Resources.Message_Reciver_Source;
            Console.WriteLine(Message_Reciver);

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("############### END RECIVER Source Code");
        }
    }
}
