/*
 * Parses a single port argument, refuses to start when the listener reports the port unusable,
 * then subscribes a console printer to HttpCommandArrval before calling Start. Main blocks on
 * Console.ReadLine and calls Stop after Enter; the exit code is 2 for bad arguments, 1 for an
 * unusable port and 0 for a normal stop.
 */
using System;
using System.Linq;
using Lorvolin.Bus.Asx.FW.HttpCommandLib;

namespace RemoteControl
{
    /// <summary>
    /// Starts the remote-control listener on the port given on the command line, prints each command
    /// it receives and stops on Enter.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            // Anything other than exactly one integer argument prints the usage line and exits
            // with 2, for example no argument, two arguments or "80x".
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: RemoteControl.exe PORT");
                return 2;
            }

            var listener = new HttpCommandListener();
            if (!listener.CheckUsableListenePort(port))
            {
                Console.Error.WriteLine("port " + port + " is in use");
                return 1;
            }
            listener.ListeningPort = port;
            // Each received command becomes one console line. A position whose camera number is 0
            // prints as off, and an alarm frame with effect set prints its colour as six hex
            // digits, for example 255 as #0000FF.
            listener.HttpCommandArrval += (sender, e) =>
            {
                Console.WriteLine("{0} {1}: positions [{2}] screens {3} (layout {4}) group {5} sequence {6} (interval {7}) alarm frames [{8}]",
                    e.CgiType, e.CommandType,
                    string.Join(", ", e.PosInfo.Select(p => "pos" + p.position + "=" + (p.camereNo == 0 ? "off" : "cam" + p.camereNo))),
                    e.ScreenCount, e.JudgeScreenType, e.GroupNo, e.SequenceNo, e.SequenceInterval,
                    string.Join(", ", e.AlarmFrame.Select(a => "alarm" + a.position + "=" + (a.effect ? "#" + a.color.ToString("X6") : "off"))));
            };
            listener.Start();
            Console.WriteLine("Listening on port " + port + "; press Enter to stop.");
            Console.ReadLine();
            listener.Stop();
            return 0;
        }
    }
}
