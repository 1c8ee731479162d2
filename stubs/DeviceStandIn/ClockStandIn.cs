// A stand-in for the clock (attendance and restaurant terminal): no such device exists on these
// machines. It keeps its state in memory and answers what the library sends in the clock's framings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public class ClockStandIn : DeviceTime
    {
        public const int RingSize = 19500;

        public readonly object Sync = new object();
        private TextWriter _out = Console.Out;

        public TextWriter Out
        {
            get { return _out; }
            set { _out = Fpm.Out = value; }
        }

        public string Model = "TA100";
        public string Firmware = "V: 2.80";
        public string Serial = "10203040";

        /// <summary>The network module in front of the clock: data pass only at the clock's own baud rate.</summary>
        public TibboStandIn Module;

        /// <summary>The clock's fingerprint module; FpmToPc hands the clock's line to it.</summary>
        public readonly FingerprintModule Fpm = new FingerprintModule();
        public bool FpmToPc;

        public int Address
        {
            get { return int.Parse(Settings["RADR"]); }
            set { Settings["RADR"] = value.ToString("00"); }
        }

        public bool Solar
        {
            get { return Settings["RCAL"] == "SOLAR"; }
            set { Settings["RCAL"] = value ? "SOLAR" : "CHRIST"; }
        }

        public bool LinkUp
        {
            get { return Module == null || Module.BaudRate.ToString() == Settings["RBDR"]; }
        }

        /// <summary>Every record the clock has written; ReadPointer is the oldest one not released.</summary>
        public readonly List<string> Memory = new List<string>();
        public int ReadPointer;
        private int _userPointer;

        /// <summary>Settings by their read command (RLNG ...), as the clock answers them.</summary>
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            { "RLNG", "PERSIAN" }, { "RCAL", "CHRIST" }, { "RDLS", "DISABLE" }, { "RRCK", "DISABLE" },
            { "RVCK", "NO" }, { "RPCF", "ONLINE" }, { "RPXR", "ID35" }, { "RPSW", "0" }, { "RIDN", "ENABLE" },
            { "RVER", "ENABLE" }, { "RSTB", "05" }, { "RPFS", "NO" }, { "RRSV", "NORMAL" }, { "RP1F", "YES" },
            { "RFSN", "DISABLE" }, { "RBDR", "9600" }, { "RPTL", "RS485" }, { "RADR", "01" },
        };

        // A write command, the read command that gives it back and the answer, then pairs of the
        // value written and the value read back (other values are kept as written).
        private static readonly string[][] Writes =
        {
            new[] { "WLNG", "RLNG", "LNG OK", "PE", "PERSIAN", "EN", "ENGLISH", "AR", "ARABIC" },
            new[] { "WCAL", "RCAL", "CALENDAR OK", "SO", "SOLAR", "CH", "CHRIST" },
            new[] { "WDLS", "RDLS", "DLS OK", "Y", "ENABLE", "N", "DISABLE" },
            new[] { "WRCK", "RRCK", "RPT OK", "Y", "ENABLE", "N", "DISABLE", "00", "DISABLE" },
            new[] { "WVCK", "RVCK", "VAL OK", "Y", "YES", "N", "NO" },
            new[] { "WPCF", "RPCF", "PCFAIL OK", "R", "ANYWAY", "I", "INHIBIT", "O", "ONLINE" },
            new[] { "WPXR", "RPXR", "PXRID OK", "35", "ID35", "6H", "ID6H", "8D", "ID8" },
            new[] { "WPSW", "RPSW", "PASS OK", "000000", "0" },
            new[] { "WIDN", "RIDN", "IDN OK", "Y", "ENABLE", "N", "DISABLE" },
            new[] { "WVER", "RVER", "VER OK", "Y", "ENABLE", "N", "DISABLE" },
            new[] { "WFSN", "RFSN", "FREES OK", "Y", "ENABLE", "N", "DISABLE" },
            new[] { "WSTB", "RSTB", "STB OK" },
            new[] { "WPFS", "RPFS", "PFS OK", "Y", "YES", "N", "NO" },
            new[] { "WRSV", "RRSV", "RESERVE OK", "Y", "RESERVE", "N", "NORMAL" },
            new[] { "WP1F", "RP1F", "PR1FISH OK", "Y", "YES", "N", "NO" },
            new[] { "WBDR", "RBDR", "BAUD OK", "240", "2400", "480", "4800", "960", "9600", "192", "19200", "576", "57600" },
            new[] { "WPTL", "RPTL", "INF OK", "485", "RS485", "232", "RS232" },
            new[] { "WADR", "RADR", "ADR OK" },
        };

        /// <summary>Alarms, reader and in/out ranges it was sent, by name.</summary>
        public readonly Dictionary<string, string> Schedules = new Dictionary<string, string>();

        /// <summary>Each card's special message.</summary>
        public readonly Dictionary<long, string> Messages = new Dictionary<long, string>();

        /// <summary>The photo of a record, by its place in Memory.</summary>
        public readonly Dictionary<int, byte[]> Images = new Dictionary<int, byte[]>();

        /// <summary>How many of the next photo replies a bad line spoils (their first block's byte sum).</summary>
        public int SpoiledImages;

        private readonly List<string> _alarm = new List<string>();

        public bool PcCheck;

        /// <summary>What the clock received, as a person reads it (also printed).</summary>
        public readonly List<string> Received = new List<string>();

        private readonly Queue<byte[]> _pushes = new Queue<byte[]>();
        private Action<byte[]> _push;
        private bool _checkAccepted;
        private readonly Dictionary<int, int> _mealSteps = new Dictionary<int, int>();
        private readonly StringBuilder _list = new StringBuilder();


        /// <summary>Records file: one a line, "card month day hour minute rt1 rt2 seq [photo file]".</summary>
        public void LoadRecords(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 8) continue;
                if (f.Length > 8)
                    Images[Memory.Count] = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), f[8]));
                Memory.Add(f[0].PadLeft(8, '0') + string.Concat(f.Skip(1).Take(7)));
            }
        }

        public void Print(string text)
        {
            lock (Sync) Received.Add(text);
            Out.WriteLine(text);
        }

        /// <summary>The host's newest connection; pushes that waited for one go out on it.</summary>
        public void Attach(Action<byte[]> push)
        {
            lock (Sync)
            {
                _push = push;
                while (push != null && _pushes.Count > 0) push(_pushes.Dequeue());
            }
        }

        public void Detach(Action<byte[]> push)
        {
            lock (Sync) if (_push == push) _push = null;
        }

        /// <summary>A card shown to the clock: its PC-check record goes to the host.</summary>
        public void PresentCard(long card)
        {
            // The date stamp is yyyyMMdd, day of the week, HHmm: the record takes MMdd and HHmm.
            string date = Date(Solar);
            byte[] record = Terminal.C(Address.ToString("00") + card.ToString("00000000") + date.Substring(4, 4) + date.Substring(9) + "0003");
            lock (Sync)
            {
                if (_push != null) _push(record);
                else _pushes.Enqueue(record);
            }
            Out.WriteLine("card " + card + " presented");
        }

        private static byte[] Text(string x, bool rs485)
        {
            return rs485 ? Terminal.F(x) : Terminal.B(x);
        }

        private static byte[] Short(string x, bool rs485)
        {
            return rs485 ? Terminal.F(x) : Terminal.Cp1252.GetBytes(x);
        }

        /// <summary>Answers one command; null sends nothing.</summary>
        public byte[] Handle(string cmd, bool rs485, ClockSession session)
        {
            lock (Sync)
            {
                if (FpmToPc)
                {
                    // The line is the module's: the clock takes it back with WREL alone.
                    if (cmd != "WREL") return null;
                    FpmToPc = false;
                    Print("fingerprint module back to the clock");
                    return rs485 ? Terminal.F("G") : null;
                }
                switch (cmd)
                {
                    case "V":
                        FpmToPc = true;
                        Print("fingerprint module to PC");
                        return Short("G", rs485);
                    case "W":
                        return Short("G", rs485);
                    case "WREL":
                        return rs485 ? Terminal.F("G") : null;
                    case "A":
                        return Short(ReadPointer < Memory.Count ? "0" : "1", rs485);
                    case "C":
                        return ReadPointer < Memory.Count ? Terminal.R(Memory[ReadPointer]) : null;
                    case "I":
                        if (_checkAccepted) _checkAccepted = false;
                        else if (ReadPointer < Memory.Count) ReadPointer++;
                        return Short("G", rs485);
                    case "U":
                        return _userPointer < Memory.Count ? Terminal.R(Memory[_userPointer++]) : null;
                    case "E":
                        return Terminal.F(Date(Solar));
                    case "G":
                        session.WaitsForTime = true;
                        return Text("!", rs485);
                    case "X":
                        return Terminal.F(Model);
                    case "AFV?":
                        return Text(Firmware, rs485);
                    case "ACFG?":
                        return Text(Serial, rs485);
                    case "ARI?":
                        return Text((ReadPointer % RingSize).ToString("00000"), rs485);
                    case "AWI?":
                        return Text((Memory.Count % RingSize).ToString("00000"), rs485);
                    case "ALST":
                        session.ReadBlocks(ListBlock, null);
                        _list.Length = 0;
                        return Text("OK", rs485);
                    case "RSTW":
                        _mealSteps.Clear();
                        return Text("OK", rs485);
                    case "ALAR":
                    case "ARCS":
                    case "AIOS":
                        _alarm.Clear();
                        return Text("OK", rs485);
                    case "AWAL":
                        Schedule("alarms " + _alarm[0], string.Join(" ", _alarm.Skip(1)));
                        return Text("OK", rs485);
                    case "AMSG":
                        session.ReadBlocks(MessageBlock, new[] { (byte)'F' });
                        return Text("OK", rs485);
                    case "AEML":
                        Messages.Clear();
                        Print("special messages cleared");
                        return Text("OK", rs485);
                    case "S":
                        return Short(PcCheck ? "Y" : "N", rs485);
                    case "P":
                    case "Q":
                        PcCheck = cmd == "P";
                        Print("PC check " + (PcCheck ? "on" : "off"));
                        return Short("G", rs485);
                    case "ACM?":
                        return Text("YES", rs485);
                    case "APRG":
                        Print("program mode");
                        return null;
                    case "WRST":
                        Print("reset");
                        return null;
                    case "O":
                    case "D":
                        return Answer(cmd == "O", "", null, rs485);
                }
                string setting;
                if (Settings.TryGetValue(cmd, out setting))
                    return Text(setting, rs485);
                if (cmd.StartsWith("T") && session.WaitsForTime && cmd.Length == 14)
                {
                    session.WaitsForTime = false;
                    Now = DateTime.ParseExact(cmd.Substring(1, 8) + cmd.Substring(10, 4), "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                    Print("date and time set to " + Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                    return Text("G", rs485);
                }
                foreach (string[] write in Writes)
                {
                    if (!cmd.StartsWith(write[0])) continue;
                    string value = cmd.Substring(4);
                    for (int i = 3; i + 1 < write.Length; i += 2)
                        if (write[i] == value) value = write[i + 1];
                    Settings[write[1]] = value;
                    Print("setting " + write[1] + " = " + value);
                    return Text(write[2], rs485);
                }
                if (cmd.StartsWith("AT") && cmd.Length == 9)
                {
                    if (_alarm.Count == 0) _alarm.Add(cmd.Substring(2, 1));
                    _alarm.Add(cmd.Substring(5) == "FFFF" ? "--:--" : cmd.Substring(5, 2) + ":" + cmd.Substring(7));
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("AD") && cmd.Length == 5)
                {
                    if (_alarm.Count == 0) _alarm.Add(cmd.Substring(2, 1));
                    _alarm.Add(cmd[4] == '*' ? "on" : "off");
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("AL="))
                {
                    _alarm.Add(cmd.Substring(3) + " s");
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("AR=") || cmd.StartsWith("AS="))
                {
                    Schedule(cmd[1] == 'R' ? "reader ranges" : "in/out ranges", string.Join(" ", cmd.Substring(3).Split('-').Select(Range)));
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("RDML="))
                    return Image((int.Parse(cmd.Substring(5)) - 20000) / 20);
                if (cmd.StartsWith("AUR="))
                {
                    _userPointer = int.Parse(cmd.Substring(4));
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("OM") || cmd.StartsWith("DM"))
                    return Answer(cmd[0] == 'O', cmd.Substring(2), null, rs485);
                if (cmd.StartsWith("OR"))
                    return Answer(true, cmd.Substring(3), cmd[2] < 0x40 ? cmd[2] + 0x40 : cmd[2], rs485);
                if (cmd.StartsWith("RF:"))
                {
                    Print("company: " + Terminal.NibbleText(cmd.Substring(3)));
                    return Text("OK", rs485);
                }
                if (cmd.StartsWith("RD:"))
                {
                    Print("day " + cmd.Substring(3) + " (" + (DayOfWeek)(int.Parse(cmd.Substring(3)) - 1) + ")");
                    return Text("OK", rs485);
                }
                if (cmd.Length > 3 && cmd[0] == 'R' && cmd[2] == ';')
                    return Meal(cmd[1] - '0', cmd.Substring(3));
                return null;
            }
        }

        private void Schedule(string name, string value)
        {
            Schedules[name] = value;
            Print(name + ": " + value);
        }

        private static string Range(string r)
        {
            return r == "FFFFFFFF" ? "--" : r.Substring(0, 2) + ":" + r.Substring(2, 2) + "-" + r.Substring(4, 2) + ":" + r.Substring(6, 2);
        }

        /// <summary>A record's photo in 512-byte blocks: sequence, length, data, byte sum, padding.</summary>
        private byte[] Image(int readPointer)
        {
            byte[] image;
            if (!Images.TryGetValue(readPointer, out image)) image = new byte[0];
            var blocks = new List<byte>();
            for (int seq = 0, at = 0; seq == 0 || at <= image.Length; seq++, at += 506)
            {
                int len = Math.Min(506, image.Length - at);
                var block = new byte[512];
                block[0] = (byte)seq;
                block[1] = (byte)(seq >> 8);
                block[2] = (byte)len;
                block[3] = (byte)(len >> 8);
                Array.Copy(image, at, block, 4, len);
                block[len + 4] = (byte)block.Take(len + 4).Sum(b => b);
                if (seq == 0 && SpoiledImages > 0)
                {
                    SpoiledImages--;
                    block[len + 4] ^= 0xFF;
                }
                blocks.AddRange(block);
                if (len < 506) break;
            }
            return blocks.ToArray();
        }

        /// <summary>A special message block (AMSG): card, message as hex, XOR, without its ';'.</summary>
        public byte[] MessageBlock(string block)
        {
            lock (Sync)
            {
                long card = long.Parse(block.Substring(0, 8));
                string m = "";
                for (int i = 8; i + 1 < 8 + 192 && i + 1 < block.Length; i += 2)
                    m += (char)Convert.ToByte(block.Substring(i, 2), 16);
                Messages[card] = Terminal.ToText(m.Substring(48) + m.Substring(0, 48)).Trim();
                Print("message for card " + card + ": " + Messages[card]);
                return new[] { (byte)'N' };
            }
        }

        private static readonly string[] MealFields = { "name", "food 1", "food 2", "food 3", "dessert 1", "dessert 2", "time" };

        private byte[] Meal(int meal, string data)
        {
            int step;
            _mealSteps.TryGetValue(meal, out step);
            _mealSteps[meal] = ++step;
            string value = step == 7 ? data.Substring(0, 2) + ":" + data.Substring(2, 2) + "-" + data.Substring(5, 2) + ":" + data.Substring(7, 2)
                                     : Terminal.NibbleText(data);
            Print("  meal " + meal + " " + MealFields[Math.Min(step, 7) - 1] + ": " + value);
            return Terminal.F("S" + step + " OK");
        }

        private byte[] Answer(bool ok, string messages, int? reserve, bool rs485)
        {
            var sb = new StringBuilder(ok ? "accepted" : "denied");
            if (messages.Length == 64)
            {
                string t = Terminal.FromNibbles(messages);
                string text = Terminal.ToText(t.Substring(16) + t.Substring(0, 16));
                sb.Append(": \"" + text.Substring(0, 16).Trim() + "\" \"" + text.Substring(16).Trim() + "\"");
            }
            if (reserve.HasValue)
            {
                int r = reserve.Value;
                sb.Append((r & 7) == 7 ? ", any food" : (r & 1) != 0 ? ", food 1" : (r & 2) != 0 ? ", food 2" : (r & 4) != 0 ? ", food 3" : ", no food");
                if ((r & 0x10) != 0) sb.Append(", dessert 1");
                if ((r & 0x20) != 0) sb.Append(", dessert 2");
            }
            _checkAccepted = ok;
            Print(sb.ToString());
            return Text("G", rs485);
        }

        /// <summary>One block of a card list (ALST), without its ';'. Returns the clock's one-byte answer.</summary>
        public byte[] ListBlock(string block)
        {
            lock (Sync)
            {
                string body = block.Substring(0, block.Length - 2);
                byte xor = 0;
                for (int i = 1; i < body.Length; i += 2)
                    if (body[i] != '\n' && body[i] != '\r')
                        xor ^= Convert.ToByte(body.Substring(i - 1, 2), 16);
                if (xor.ToString("X2") != block.Substring(block.Length - 2))
                    return new[] { (byte)'R' };
                _list.Append(body);
                if (body.Contains("EEEEEEEE")) PrintList();
                return new[] { (byte)'N' };
            }
        }

        /// <summary>The card list up to its end marker: each entry as a person reads it.</summary>
        private void PrintList()
        {
            foreach (string entry in _list.ToString().Split(new[] { "\n\r" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (entry == "EEEEEEEE") break;
                if (entry.Length == 40)
                {
                    var days = Enumerable.Range(0, 7).Select(d => ((DayOfWeek)d).ToString().Substring(0, 3) + " " +
                                                                  Reserve(entry.Substring(12 + d * 4, 2)) + " / " + Reserve(entry.Substring(14 + d * 4, 2)));
                    Print("reserve card " + long.Parse(entry.Substring(0, 8)) + " meals " + Meals(entry.Substring(8, 2)) +
                          " repeat " + Convert.ToInt32(entry.Substring(10, 2), 16) + ": " + string.Join("; ", days));
                }
                else
                    Print("valid card " + long.Parse(entry.Substring(0, 8)) + (entry.Length == 10 ? " meals " + Meals(entry.Substring(8, 2)) : ""));
            }
        }

        private static string Meals(string hex)
        {
            int mask = Convert.ToInt32(hex, 16);
            var meals = Enumerable.Range(1, 5).Where(m => (mask & (1 << (m - 1))) != 0).Select(m => m.ToString()).ToArray();
            return meals.Length == 0 ? "none" : string.Join(",", meals);
        }

        private static string Reserve(string hex)
        {
            int m = Convert.ToInt32(hex, 16);
            if ((m & 0x40) == 0) return "no reserve";
            var sb = new StringBuilder((m & 1) != 0 ? "food 1" : (m & 2) != 0 ? "food 2" : (m & 4) != 0 ? "food 3" : "no food");
            if ((m & 0x10) != 0) sb.Append("+dessert 1");
            if ((m & 0x20) != 0) sb.Append("+dessert 2");
            if ((m & 0x80) != 0) sb.Append(" (limited)");
            return sb.ToString();
        }
    }
}
