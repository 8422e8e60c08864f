// Stand-in for the host: Android.Telephony (sending SMS, SMS PDUs, signal strength); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Stub;

namespace Android.Telephony
{
    public sealed class SmsManager : Java.Lang.Object
    {
        public static SmsManager Default { get; } = new SmsManager();

        /// <summary>Splits as the radio does: 160 GSM 7-bit characters (153 per part), or 70 UCS-2 characters (67 per part).</summary>
        public IList<string> DivideMessage(string text)
        {
            if (text == null) throw new Java.Lang.IllegalArgumentException("text is null");
            bool gsm = text.All(c => Gsm7.Septets(c) > 0);
            int single = gsm ? 160 : 70, part = gsm ? 153 : 67;
            var parts = new List<string>();
            var current = new StringBuilder();
            int used = 0, total = gsm ? text.Sum(Gsm7.Septets) : text.Length;
            int limit = total <= single ? single : part;
            foreach (char c in text)
            {
                int size = gsm ? Gsm7.Septets(c) : 1;
                if (used + size > limit || (!gsm && used + size == limit && char.IsHighSurrogate(c)))
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    used = 0;
                }
                current.Append(c);
                used += size;
            }
            parts.Add(current.ToString());
            return parts;
        }

        public void SendTextMessage(string destinationAddress, string scAddress, string text, PendingIntent sentIntent, PendingIntent deliveryIntent)
        {
            if (string.IsNullOrEmpty(text)) throw new Java.Lang.IllegalArgumentException("Invalid message body");
            // sentIntent and deliveryIntent are never sent here; Android fires them with the
            // outcome of sending and of delivery.
            Send(destinationAddress, text);
        }

        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            if (parts == null || parts.Count < 1) throw new Java.Lang.IllegalArgumentException("Invalid message body");
            Send(destinationAddress, string.Concat(parts));
        }

        static void Send(string destinationAddress, string text)
        {
            if (string.IsNullOrEmpty(destinationAddress)) throw new Java.Lang.IllegalArgumentException("Invalid destinationAddress");
            if (!Device.Granted.Contains("android.permission.SEND_SMS"))
                throw new Java.Lang.SecurityException("Sending SMS message: uid 10123 does not have android.permission.SEND_SMS.");
            if (Device.CanSendSms) Device.Print("sms", destinationAddress + " | " + text);
        }
    }

    /// <summary>An incoming SMS, read from a 3GPP SMS-DELIVER PDU.</summary>
    public sealed class SmsMessage : Java.Lang.Object
    {
        public const string Format3gpp = "3gpp";

        SmsMessage(string from, string body) { OriginatingAddress = from; MessageBody = body; }

        public string OriginatingAddress { get; }
        public string MessageBody { get; }

        /// <summary>
        /// Any format other than 3gpp gives null here; Android also reads 3gpp2 PDUs.
        /// </summary>
        public static SmsMessage CreateFromPdu(byte[] pdu, string format) => format == Format3gpp ? Pdu.Decode(pdu) : null;

        /// <summary>The PDUs the radio hands over for one incoming SMS (several for a long text), as the "pdus" extra holds them.</summary>
        internal static Java.Lang.Object[] ToPdus(string from, string text, DateTimeOffset time) =>
            Pdu.Encode(from, text, time).Select(b => (Java.Lang.Object)new Pdu(b)).ToArray();

        /// <summary>One PDU as the "pdus" extra holds it (a Java byte array).</summary>
        internal sealed class Pdu : Java.Lang.Object
        {
            public readonly byte[] Bytes;
            public Pdu(byte[] bytes) { Bytes = bytes; }

            // SMS-DELIVER without service centre address, UCS-2 text, concatenation header for long texts.
            internal static List<byte[]> Encode(string from, string text, DateTimeOffset time)
            {
                var chunks = new List<string>();
                for (int i = 0; i < text.Length;)
                {
                    int n = Math.Min(text.Length <= 70 ? 70 : 67, text.Length - i);
                    if (n < text.Length - i && char.IsHighSurrogate(text[i + n - 1])) n--;
                    chunks.Add(text.Substring(i, n));
                    i += n;
                }
                if (chunks.Count == 0) chunks.Add("");
                byte reference = (byte)Random.Shared.Next(256);
                var pdus = new List<byte[]>();
                for (int k = 0; k < chunks.Count; k++)
                {
                    bool multi = chunks.Count > 1;
                    var p = new List<byte> { 0x00, (byte)(multi ? 0x44 : 0x04) };
                    p.AddRange(Address(from));
                    p.Add(0x00);
                    p.Add(0x08);
                    p.AddRange(Timestamp(time));
                    var ud = new List<byte>();
                    if (multi) ud.AddRange(new byte[] { 0x05, 0x00, 0x03, reference, (byte)chunks.Count, (byte)(k + 1) });
                    ud.AddRange(Encoding.BigEndianUnicode.GetBytes(chunks[k]));
                    p.Add((byte)ud.Count);
                    p.AddRange(ud);
                    pdus.Add(p.ToArray());
                }
                return pdus;
            }

            static IEnumerable<byte> Address(string from)
            {
                string digits = from.StartsWith("+") ? from.Substring(1) : from;
                if (digits.Length > 0 && digits.All(char.IsDigit))
                {
                    var b = new List<byte> { (byte)digits.Length, (byte)(from.StartsWith("+") ? 0x91 : 0x81) };
                    for (int i = 0; i < digits.Length; i += 2)
                        b.Add((byte)((digits[i] - '0') | ((i + 1 < digits.Length ? digits[i + 1] - '0' : 0xF) << 4)));
                    return b;
                }
                var packed = Pack7(from.Select(c => c < 128 ? (byte)c : (byte)'?').ToArray());
                int semiOctets = (from.Length * 7 + 3) / 4;
                return new byte[] { (byte)semiOctets, 0xD0 }.Concat(packed);
            }

            static byte[] Pack7(byte[] septets)
            {
                var outp = new byte[(septets.Length * 7 + 7) / 8];
                for (int i = 0; i < septets.Length; i++)
                {
                    int bit = i * 7;
                    outp[bit / 8] |= (byte)(septets[i] << (bit % 8));
                    if (bit % 8 > 1 && bit / 8 + 1 < outp.Length) outp[bit / 8 + 1] |= (byte)(septets[i] >> (8 - bit % 8));
                }
                return outp;
            }

            static string Unpack7(byte[] data, int count)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    int bit = i * 7;
                    int v = data[bit / 8] >> (bit % 8);
                    if (bit % 8 > 1 && bit / 8 + 1 < data.Length) v |= data[bit / 8 + 1] << (8 - bit % 8);
                    sb.Append((char)(v & 0x7F));
                }
                return sb.ToString();
            }

            static byte Bcd(int v) => (byte)((v % 10) << 4 | (v / 10));

            static IEnumerable<byte> Timestamp(DateTimeOffset t)
            {
                int quarters = (int)(t.Offset.TotalMinutes / 15);
                byte tz = Bcd(Math.Abs(quarters));
                if (quarters < 0) tz |= 0x08;
                return new[] { Bcd(t.Year % 100), Bcd(t.Month), Bcd(t.Day), Bcd(t.Hour), Bcd(t.Minute), Bcd(t.Second), tz };
            }

            internal static SmsMessage Decode(byte[] pdu)
            {
                int i = 1 + pdu[0];
                bool udhi = (pdu[i++] & 0x40) != 0;
                int addrLen = pdu[i++];
                byte toa = pdu[i++];
                int addrBytes = (addrLen + 1) / 2;
                string from;
                if ((toa & 0x70) == 0x50)
                    from = Unpack7(pdu.Skip(i).Take(addrBytes).ToArray(), addrLen * 4 / 7);
                else
                {
                    var sb = new StringBuilder((toa & 0x70) == 0x10 ? "+" : "");
                    for (int k = 0; k < addrLen; k++)
                        sb.Append((char)('0' + ((k % 2 == 0 ? pdu[i + k / 2] : pdu[i + k / 2] >> 4) & 0x0F)));
                    from = sb.ToString();
                }
                i += addrBytes;
                i++;
                byte dcs = pdu[i++];
                i += 7;
                int udl = pdu[i++];
                var ud = pdu.Skip(i).ToArray();
                // Android also reads GSM 7-bit and 8-bit bodies; here they throw.
                if ((dcs & 0x0C) != 0x08) throw new Java.Lang.IllegalArgumentException("only UCS-2 PDUs are read");
                int start = udhi ? ud[0] + 1 : 0;
                return new SmsMessage(from, Encoding.BigEndianUnicode.GetString(ud, start, udl - start));
            }
        }
    }

    /// <summary>The GSM 7-bit default alphabet: 1 septet, 2 for the extension table, 0 when not in it.</summary>
    static class Gsm7
    {
        const string Basic = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        const string Extension = "\f^{}\\[~]|€";
        public static int Septets(char c) => Basic.IndexOf(c) >= 0 ? 1 : Extension.IndexOf(c) >= 0 ? 2 : 0;
    }

    public enum SimState { Unknown = 0, Absent = 1, PinRequired = 2, PukRequired = 3, NetworkLocked = 4, Ready = 5 }

    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Instance = new TelephonyManager();

        public SignalStrength SignalStrength => new SignalStrength(Device.SignalLevel);
        /// <summary>Whether the device sends SMS (Device.CanSendSms).</summary>
        public bool IsSmsCapable => Device.CanSendSms;
        /// <summary>Ready while the device receives SMS (Device.CanReceiveSms), else Absent.</summary>
        public SimState SimState => Device.CanReceiveSms ? SimState.Ready : SimState.Absent;
    }

    public class SignalStrength : Java.Lang.Object
    {
        /// <summary>
        /// A fixed ASU per level, so only these five values come back; Android reports the radio's
        /// own reading, 99 when unknown.
        /// </summary>
        static readonly int[] Asu = { 0, 3, 6, 10, 16 };
        internal SignalStrength(int level) { Level = Math.Clamp(level, 0, 4); }

        /// <summary>0 (none) to 4 (great).</summary>
        public int Level { get; }
        /// <summary>GSM signal in ASU (0-31), as Android derives the level from it.</summary>
        public int GsmSignalStrength => Asu[Level];
    }
}
