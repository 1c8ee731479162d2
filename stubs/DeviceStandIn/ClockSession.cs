// A stand-in for the clock hardware: one host connection to the clock, taking apart the RS232 and
// RS485 framings the library encodes.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public class ClockSession
    {
        private readonly ClockStandIn _clock;
        private readonly FingerprintModule _module;
        private readonly TibboStandIn _tibbo;
        private readonly Socket _socket;
        private readonly List<byte> _in = new List<byte>();

        public bool WaitsForTime;
        private bool _loggedIn;
        // After ALST or AMSG the host sends raw text blocks, each ending in ';', then 0x1A.
        private Func<string, byte[]> _blocks;
        private byte[] _blocksEnd;

        /// <summary>Takes raw blocks for the handler until 0x1A, which gets the given answer (null: none).</summary>
        public void ReadBlocks(Func<string, byte[]> handler, byte[] end)
        {
            _blocks = handler;
            _blocksEnd = end;
        }

        /// <summary>A connection to the clock (and the fingerprint module behind it), or to a module alone (clock null).</summary>
        public ClockSession(ClockStandIn clock, FingerprintModule module, TibboStandIn tibbo, Socket socket)
        {
            _clock = clock;
            _module = module;
            _tibbo = tibbo;
            _socket = socket;
        }

        public void Send(byte[] data)
        {
            try
            {
                _socket.Send(data);
            }
            catch (Exception)
            {
            }
        }

        public void Run()
        {
            Action<byte[]> push = Send;
            Interlocked.Increment(ref _tibbo.DataConnections);
            _module.Link = push;
            if (_clock != null) _clock.Attach(push);
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = _socket.Receive(buffer)) > 0) Take(buffer, n);
            }
            catch (Exception)
            {
            }
            finally
            {
                Interlocked.Decrement(ref _tibbo.DataConnections);
                if (_clock != null) _clock.Detach(push);
                if (_module.Link == push) _module.Link = null;
                _socket.Close();
            }
        }

        /// <summary>Bytes from the host: each whole command is answered.</summary>
        public void Take(byte[] data, int count)
        {
            for (int i = 0; i < count; i++) _in.Add(data[i]);
            while (Next()) { }
        }

        private void Take(int count)
        {
            _in.RemoveRange(0, count);
        }

        /// <summary>Takes one command off the input and answers it; false when it is not complete.</summary>
        private bool Next()
        {
            if (_clock != null && !_module.WaitsForData)
                while (_in.Count > 0 && _in[0] == 0) _in.RemoveAt(0);
            if (_in.Count == 0) return false;
            if (_tibbo.Protected && _in[0] == 0x02)
            {
                // The network module's in-band login (02 'L' password CR) and logout (02 'O' CR).
                int cr = _in.IndexOf(0x0D);
                if (cr < 0) return false;
                string command = Terminal.Cp1252.GetString(_in.GetRange(1, cr - 1).ToArray());
                Take(cr + 1);
                if (command.StartsWith("L"))
                {
                    _loggedIn = command.Substring(1) == _tibbo.Password;
                    Send(new byte[] { 2, (byte)(_loggedIn ? 'A' : 'D'), 0x0D });
                }
                return true;
            }
            if (_tibbo.Protected && !_loggedIn)
            {
                _in.Clear();
                return false;
            }
            if (_clock == null || (_clock.FpmToPc && (_module.WaitsForData || _in[0] == 0x40)))
            {
                // The module's packets pass only at its own baud rate.
                if (_tibbo.BaudRate == _module.BaudRate) return _module.Feed(_in);
                _in.Clear();
                return false;
            }

            if (_blocks != null)
            {
                if (_in[0] == 0x1A)
                {
                    Take(1);
                    _blocks = null;
                    if (_blocksEnd != null) Send(_blocksEnd);
                    return true;
                }
                int end = _in.IndexOf((byte)';');
                if (end < 0) return false;
                string block = Terminal.Cp1252.GetString(_in.GetRange(0, end).ToArray());
                Take(end + 1);
                Send(_blocks(block));
                return true;
            }

            byte b0 = _in[0];
            if (_in.Count > 1 && b0 < 0x80 && _in[1] == (0x40 | b0))
            {
                // RS485: address, 0x40|address, 6-bit characters, checksum (11xxxxxx).
                int end = _in.FindIndex(2, b => (b & 0xC0) == 0xC0);
                if (end < 0) return false;
                string cmd = Terminal.SixBit(_in.GetRange(2, end - 2)).TrimEnd('^');
                Take(end + 1);
                int address = int.Parse(b0.ToString("X"));
                if (address != _clock.Address) return true;
                Reply(cmd, true);
                return true;
            }
            if (b0 < 0x20)
            {
                // RS232: one letter as one byte.
                Take(1);
                Reply(((char)(b0 + 0x40)).ToString(), false);
                return true;
            }
            // RS232: text ending in CR (0x14 after a T command).
            int stop = _in.FindIndex(b => b == 0x0D || b == 0x14);
            if (stop < 0) return false;
            string text = Terminal.Cp1252.GetString(_in.GetRange(0, stop).ToArray());
            Take(stop + 1);
            Reply(text, false);
            return true;
        }

        private void Reply(string cmd, bool rs485)
        {
            if (!_clock.LinkUp) return;
            byte[] reply = _clock.Handle(cmd, rs485, this);
            if (reply != null) Send(reply);
        }
    }
}
