// A stand-in for a dial-up modem in front of the clock (Hayes AT commands): no modem or telephone
// line exists on these machines. It answers AT, dials (printing the number), and once connected
// passes the bytes to the clock until "+++" and ath0 hang up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public class ModemStandIn
    {
        public TextWriter Out = Console.Out;

        /// <summary>Numbers whose line is busy.</summary>
        public readonly HashSet<string> Busy = new HashSet<string>();
        public readonly List<string> Dialled = new List<string>();
        public bool OnLine;
        public int HangUps;

        public void Serve(Socket socket, ClockSession clock)
        {
            var line = new StringBuilder();
            var buffer = new byte[4096];
            Action<string> say = text => socket.Send(Terminal.Cp1252.GetBytes(text));
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                {
                    string text = Terminal.Cp1252.GetString(buffer, 0, n);
                    // Any received chunk that starts with "+++" leaves data mode at once. A Hayes
                    // modem escapes only after guard times of silence before and after the "+++".
                    if (OnLine && text.StartsWith("+++"))
                    {
                        OnLine = false;
                        say("OK\r\n");
                        continue;
                    }
                    if (OnLine)
                    {
                        clock.Take(buffer, n);
                        continue;
                    }
                    foreach (char c in text)
                    {
                        if (c != '\r')
                        {
                            line.Append(c);
                            continue;
                        }
                        string command = line.ToString().Trim().ToUpperInvariant();
                        line.Length = 0;
                        if (command.StartsWith("ATD"))
                        {
                            string number = command.Substring(4).Trim();
                            Dialled.Add(number);
                            Out.WriteLine("modem dialled " + number);
                            Thread.Sleep(1500);
                            OnLine = !Busy.Contains(number);
                            say(OnLine ? "CONNECT 9600\r\n" : "BUSY\r\n");
                        }
                        else if (command.StartsWith("ATH"))
                        {
                            HangUps++;
                            Out.WriteLine("modem hung up");
                        }
                        else if (command.StartsWith("AT"))
                            say("OK\r\n");
                    }
                }
            }
            catch (Exception)
            {
            }
            socket.Close();
        }
    }
}
