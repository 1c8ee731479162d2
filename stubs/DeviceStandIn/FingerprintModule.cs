// A stand-in for the fingerprint module (13-byte packets, ../shared/WIRE.md section 4): no such
// module exists on these machines. Its users, templates and parameters live in memory; templates
// and images are bytes it makes from the finger put on it, so a finger matches itself only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceStandIn
{
    public class ModuleUser
    {
        public byte SecurityLevel = 5, Duress, AuthenticationMode, AdministrationLevel, SubID;
        public readonly List<byte[]> Templates = new List<byte[]>();
    }

    public class FingerprintModule
    {
        public const int Width = 96, Height = 64, TemplateLength = 384, Capacity = 1000;

        public readonly object Sync = new object();
        public TextWriter Out = Console.Out;

        /// <summary>The host's current connection.</summary>
        public Action<byte[]> Link;

        public readonly SortedDictionary<int, ModuleUser> Users = new SortedDictionary<int, ModuleUser>();

        /// <summary>Parameters by id: timeout, enroll mode, sensor type, image format, version, baud, rotation, free scan.</summary>
        public readonly Dictionary<int, int> Parameters = new Dictionary<int, int>
        {
            { 0x62, 0x3A }, { 0x65, 0x30 }, { 0x68, 0x3A }, { 0x6C, 0x31 }, { 0x6E, 0x41313844 },
            { 0x71, 0x31 }, { 0x77, 0x30 }, { 0x78, 0x31 }, { 0x84, 0x30 },
        };

        public byte[] LastImage;
        public int Restarts;
        private int? _finger;
        private byte[] _scan;
        private Timer _scanTimer;
        private byte[] _request;
        private readonly Queue<byte[]> _transfer = new Queue<byte[]>();

        /// <summary>Raw data (an image or a template) is due after the last packet.</summary>
        public bool WaitsForData
        {
            get { return _request != null; }
        }

        /// <summary>The module's serial baud rate: parameter 71 as it stood at the last restart.</summary>
        public int BaudRate = 9600;

        public int Enrolled
        {
            get { return Users.Values.Sum(u => u.Templates.Count); }
        }

        /// <summary>A finger put on the sensor: the next scan reads it.</summary>
        public void PutFinger(int finger)
        {
            lock (Sync)
            {
                _finger = finger;
                if (_scan != null) Send(Scan(_scan));
            }
        }

        private void Send(byte[] data)
        {
            if (data != null && Link != null) Link(data);
        }

        public static byte[] Packet(byte cmd, int param, int size, byte flag)
        {
            var p = new byte[13];
            p[0] = 0x40;
            p[1] = cmd;
            BitConverter.GetBytes(param).CopyTo(p, 2);
            BitConverter.GetBytes(size).CopyTo(p, 6);
            p[10] = flag;
            p[11] = (byte)p.Take(11).Sum(b => b);
            p[12] = 0x0A;
            return p;
        }

        private static int Bcd(int id)
        {
            return Convert.ToInt32(id.ToString(), 16);
        }

        private static int Id(int param)
        {
            return int.Parse(new string(param.ToString("X").Select(c => c > '9' ? '0' : c).ToArray()));
        }

        /// <summary>The pixels a finger shows (by the module's image format), with the 28-byte header.</summary>
        public byte[] Image(int finger)
        {
            int format = Parameters[0x6C] - 0x30;
            int pixels = Width * Height, length = PixelBytes(format, pixels);
            var image = new byte[28 + length];
            foreach (var field in new[] { Width, Height, 0, 0, format, pixels, 0 }.Select((v, i) => new { v, i }))
                BitConverter.GetBytes(field.v).CopyTo(image, field.i * 4);
            var random = new Random(finger);
            for (int i = 28; i < image.Length; i++) image[i] = (byte)random.Next(256);
            return image;
        }

        /// <summary>The bytes of an image's pixels by its format: 0 gray, 1 binary, 2 gray 4-bit.</summary>
        private static int PixelBytes(int format, int pixels)
        {
            return format == 0 ? pixels : format == 1 ? pixels / 8 : pixels / 2;
        }

        /// <summary>A template made from an image's pixels.</summary>
        public static byte[] Template(byte[] image)
        {
            var template = new byte[TemplateLength];
            for (int i = 28; i < image.Length; i++)
                template[(i - 28) % TemplateLength] += (byte)(image[i] * ((i - 28) / TemplateLength + 1));
            return template;
        }

        /// <summary>
        /// A template matches only a stored template with exactly the same bytes. A real
        /// fingerprint matcher scores how similar two templates are and accepts them above a
        /// threshold.
        /// </summary>
        private int Match(byte[] template)
        {
            foreach (var user in Users)
                if (user.Value.Templates.Any(t => t.SequenceEqual(template))) return user.Key;
            return -1;
        }

        /// <summary>Takes one packet (and the data that follows it) off the input; false when incomplete.</summary>
        public bool Feed(List<byte> input)
        {
            lock (Sync)
            {
                if (_request != null)
                {
                    int length = BitConverter.ToInt32(_request, 6) + 1;
                    if (input.Count < length) return false;
                    byte[] data = input.GetRange(0, length - 1).ToArray();
                    input.RemoveRange(0, length);
                    byte[] request = _request;
                    _request = null;
                    Send(WithData(request, data));
                    return true;
                }
                while (input.Count > 0 && input[0] != 0x40) input.RemoveAt(0);
                if (input.Count < 13) return false;
                byte[] packet = input.GetRange(0, 13).ToArray();
                if (packet[11] != (byte)packet.Take(11).Sum(b => b) || packet[12] != 0x0A)
                {
                    input.RemoveAt(0);
                    return true;
                }
                input.RemoveRange(0, 13);
                Send(Command(packet));
                return true;
            }
        }

        private byte[] Command(byte[] p)
        {
            byte cmd = p[1], flag = p[10];
            int param = BitConverter.ToInt32(p, 2), size = BitConverter.ToInt32(p, 6);
            switch (cmd)
            {
                case 0x01:
                    Parameters[flag] = size;
                    Out.WriteLine("module parameter " + flag.ToString("X2") + " = " + size.ToString("X2"));
                    return Packet(cmd, param, size, 0x61);
                case 0x02:
                    return Packet(cmd, 0, 0, 0x61);
                case 0x03:
                    int value;
                    if (flag == 0x73) value = Enrolled;
                    else if (flag == 0x74) value = Capacity - Enrolled;
                    else if (!Parameters.TryGetValue(flag, out value)) return Packet(cmd, 0, 0, 0x75);
                    return Packet(cmd, 0, value, 0x61);
                case 0x04:
                    return Packet(cmd, _scan != null ? 0x34 : 0x30, 0, 0x61);
                case 0xD0:
                    Restarts++;
                    BaudRate = new[] { 9600, 19200, 38400, 57600, 115200 }[Parameters[0x71] - 0x31];
                    _scan = null;
                    _transfer.Clear();
                    Out.WriteLine("module restarted");
                    return Packet(cmd, 0, 0, 0x62);
                case 0x05:
                case 0x08:
                case 0x11:
                case 0x1E:
                    if (cmd == 0x05 && flag == 0x71 && Users.ContainsKey(Id(param))) return Packet(cmd, param, 0, 0x6E);
                    if (cmd == 0x08 && !Users.ContainsKey(Id(param))) return Packet(cmd, param, 0, 0x69);
                    if (_finger == null && cmd != 0x1E)
                    {
                        _scan = p;
                        int seconds = Parameters[0x62] - 0x30;
                        _scanTimer = new Timer(_ => TimeOut(p), null, seconds * 1000, Timeout.Infinite);
                        return null;
                    }
                    return Scan(p);
                case 0x60:
                    if (_scan == null) return Packet(cmd, 0, 0, 0x61);
                    byte[] canceled = Packet(_scan[1], BitConverter.ToInt32(_scan, 2), 0, 0x81);
                    _scan = null;
                    Out.WriteLine("scan canceled");
                    return canceled.Concat(Packet(cmd, 0, 0, 0x61)).ToArray();
                case 0x06:
                case 0x07:
                case 0x10:
                    _request = p;
                    return null;
                case 0x16:
                    ModuleUser user;
                    if (!Users.TryGetValue(Id(param), out user)) return Packet(cmd, param, 0, 0x69);
                    if (flag == 0x70)
                    {
                        int index = size & 0xFFFF;
                        if (index >= user.Templates.Count) return Packet(cmd, param, size, 0x69);
                        user.Templates.RemoveAt(index);
                        if (user.Templates.Count == 0) Users.Remove(Id(param));
                    }
                    else Users.Remove(Id(param));
                    Out.WriteLine("module deleted user " + Id(param) + (flag == 0x70 ? " template " + (size & 0xFFFF) : ""));
                    return Packet(cmd, param, size, 0x61);
                case 0x17:
                    Users.Clear();
                    Out.WriteLine("module deleted all templates");
                    return Packet(cmd, 0, 0, 0x61);
                case 0x19:
                    return Users.TryGetValue(Id(param), out user) ? Packet(cmd, param, user.Templates.Count, 0x6E) : Packet(cmd, param, 0, 0x69);
                case 0x84:
                case 0x86:
                case 0x89:
                    if (flag == 0x83 || flag == 0x82) return Acknowledged(flag == 0x83);
                    return Extended(cmd, param, size, flag);
            }
            return Packet(cmd, param, size, 0x75);
        }

        private void TimeOut(byte[] scan)
        {
            lock (Sync)
            {
                if (_scan != scan) return;
                _scan = null;
                Send(Packet(scan[1], BitConverter.ToInt32(scan, 2), 0, 0x6C));
            }
        }

        /// <summary>A scan with the finger on the sensor: enroll, verify, identify or delete.</summary>
        private byte[] Scan(byte[] p)
        {
            _scan = null;
            if (_scanTimer != null) _scanTimer.Dispose();
            byte cmd = p[1], flag = p[10];
            int param = BitConverter.ToInt32(p, 2);
            if (_finger == null) return Packet(cmd, param, 0, 0x6C);
            LastImage = Image(_finger.Value);
            _finger = null;
            byte[] template = Template(LastImage);
            int matched = Match(template);
            switch (cmd)
            {
                case 0x05:
                    return Enroll(cmd, Id(param), flag, template);
                case 0x08:
                    return Packet(cmd, param, 0, (byte)(matched == Id(param) ? 0x61 : 0x6A));
                case 0x11:
                    return matched < 0 ? Packet(cmd, 0, 0, 0x69) : Packet(cmd, Bcd(matched), 0, 0x61);
                default:
                    if (matched < 0) return Packet(cmd, 0, 0, 0x69);
                    Users.Remove(matched);
                    Out.WriteLine("module deleted user " + matched);
                    return Packet(cmd, Bcd(matched), 0, 0x61);
            }
        }

        private byte[] Enroll(byte cmd, int id, byte flag, byte[] template)
        {
            if (flag == 0x79)
            {
                id = 1;
                while (Users.ContainsKey(id)) id++;
            }
            else if (flag == 0x71 && Users.ContainsKey(id)) return Packet(cmd, Bcd(id), 0, 0x6E);
            else if (flag == 0x74 && !Users.ContainsKey(id)) return Packet(cmd, Bcd(id), 0, 0x69);
            if (Enrolled >= Capacity) return Packet(cmd, Bcd(id), 0, 0x6D);
            ModuleUser user;
            if (!Users.TryGetValue(id, out user)) Users[id] = user = new ModuleUser();
            user.Templates.Add(template);
            Out.WriteLine("module enrolled user " + id);
            return Packet(cmd, Bcd(id), 80, 0x61);
        }

        /// <summary>The data of an enroll by image or template, or a verify by template.</summary>
        private byte[] WithData(byte[] p, byte[] data)
        {
            byte cmd = p[1], flag = p[10];
            int param = BitConverter.ToInt32(p, 2);
            if (cmd == 0x06)
                return data.Length != 28 + PixelBytes(BitConverter.ToInt32(data, 16), BitConverter.ToInt32(data, 20))
                    ? Packet(cmd, param, 0, 0x82) : Enroll(cmd, Id(param), flag, Template(data));
            if (cmd == 0x07) return Enroll(cmd, Id(param), flag, data);
            ModuleUser user;
            if (!Users.TryGetValue(Id(param), out user)) return Packet(cmd, param, 0, 0x69);
            int index = user.Templates.FindIndex(t => t.SequenceEqual(data));
            return index < 0 ? Packet(cmd, param, 0, 0x6A) : Packet(cmd, param, index, 0x61);
        }

        /// <summary>An extended transfer: the header reply, then data packets each after the host's acknowledgement.</summary>
        private byte[] Extended(byte cmd, int param, int size, byte flag)
        {
            byte[] data;
            int replySize;
            if (cmd == 0x84)
            {
                data = LastImage ?? new byte[0];
                replySize = data.Length;
            }
            else if (cmd == 0x86)
            {
                data = Users.SelectMany(u => BitConverter.GetBytes(Bcd(u.Key)).Concat(new[]
                {
                    (byte)(u.Value.SecurityLevel << 4 | u.Value.Duress),
                    (byte)(u.Value.AuthenticationMode << 6 | u.Value.AdministrationLevel << 4 | u.Value.SubID), (byte)0, (byte)0,
                })).ToArray();
                replySize = data.Length;
            }
            else
            {
                ModuleUser user;
                if (!Users.TryGetValue(Id(param), out user)) return Packet(cmd, param, 0, 0x69);
                List<byte[]> templates = user.Templates;
                if (flag == 1)
                {
                    int index = size >> 16;
                    if (index >= templates.Count) return Packet(cmd, param, 0, 0x69);
                    templates = new List<byte[]> { templates[index] };
                }
                data = templates.SelectMany(t => t).ToArray();
                replySize = templates.Count << 16 | TemplateLength;
            }
            int maxPacket = size & 0xFFFF;
            int count = (data.Length + maxPacket - 1) / maxPacket;
            _transfer.Clear();
            for (int k = 0; k < count; k++)
            {
                byte[] body = data.Skip(k * maxPacket).Take(maxPacket).ToArray();
                byte[] header = Packet(cmd, count | k << 16, body.Length, 0);
                _transfer.Enqueue(header.Concat(body).Concat(BitConverter.GetBytes((uint)body.Sum(b => b))).ToArray());
            }
            byte[] reply = Packet(cmd, param, replySize, 0x61);
            return _transfer.Count == 0 ? reply : reply.Concat(_transfer.Dequeue()).ToArray();
        }

        private byte[] Acknowledged(bool ok)
        {
            if (!ok) _transfer.Clear();
            return _transfer.Count > 0 ? _transfer.Dequeue() : null;
        }
    }
}
