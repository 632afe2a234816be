/*
 * Holds an IPv4 address as one uint with the first octet in the top byte, and converts it to and
 * from dotted text. Because Value is XmlIgnore, XML serialization carries the address only through
 * Text, which parses on set and formats on get.
 */
using System;

namespace SharpLib
{
    public class IpAddr
    {
        private uint _value;

        [System.Xml.Serialization.XmlIgnore]
        public uint Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public String Text
        {
            get { return ToString(); }
            set { _value = ToIp(value); }
        }

        public IpAddr()
        {

        }
        public IpAddr(String text)
        {
            Text = text;            
        }

        public override String ToString()
        {
            return ToText(Value);
        }

        static public uint ToIp(String text)
        {
            text = text.ToLower();
            text = text.Replace(',', '.');
            if (text == "localhost")
                text = "127.0.0.1";

            String[] strs = text.Split('.');

            if (strs.Length == 4)
            {
                int a = strs[0].ToIntEx();
                int b = strs[1].ToIntEx();
                int c = strs[2].ToIntEx();
                int d = strs[3].ToIntEx();

                return Pack(a, b, c, d);
            }
            return 0;

        }
        static public String ToText(uint value)
        {
            // Each shift brings one octet to the low byte and the byte cast drops the rest, e.g.
            // 0xC0A8010A gives 192, 168, 1, 10.
            byte a = (byte)(value >> 24);
            byte b = (byte)(value >> 16);
            byte c = (byte)(value >> 8);
            byte d = (byte)(value >> 0);

            return String.Format("{0}.{1}.{2}.{3}", a, b, c, d);
        }

        static public uint Pack(int a, int b, int c, int d)
        {
            return (uint)((a << 24) + (b << 16) + (c << 8) + d);
        }

    }

}
