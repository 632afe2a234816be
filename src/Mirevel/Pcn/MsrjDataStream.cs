/*
 * Sequential binary writer and reader over a ByteList. Push methods append little-endian integers,
 * an eight-byte date, length-prefixed strings and raw buffers, and Pop methods read them back in
 * the same order from the list's current Offset. Each Pop reports success through its out flag and
 * returns a default (0, NaN, a fixed date or null) when fewer bytes remain than it needs. Callers
 * such as AlmeviaDataEvent.LoadFromStream therefore check the flag after every read.
 */
using System;
using System.Linq;
using SharpLib;

namespace Mirevel.Pcn
{
  public class MsrjDataStream
  {
    private ByteList _list;

    public MsrjDataStream()
    {
      _list = new ByteList();
    }

    public MsrjDataStream(byte[] data)
    {
      _list = new ByteList(data);
    }

    #region Push

    public void PushInt8(byte value)
    {
      _list.AddByte8(value);
    }

    public void PushInt16(ushort value)
    {
      _list.AddByte16(value, Endianess.Little);
    }

    public void PushInt32(uint value)
    {
      _list.AddByte32(value, Endianess.Little);
    }

    public void PushByte64(ulong value)
    {
      _list.AddByte64(value, Endianess.Little);
    }

    public void PushInt(int value)
    {
      _list.AddByte32((uint)value, Endianess.Little);
    }

    public void PushDateTime(DateTime value)
    {
      // Writes second, minute, hour, day and month, then the year split into low and high byte,
      // padded to eight bytes. PopDateTime and the UtilsHelper hex date helpers read this layout.
      var buff = new byte[8];
      buff[0] = (byte)value.Second;
      buff[1] = (byte)value.Minute;
      buff[2] = (byte)value.Hour;
      buff[3] = (byte)value.Day;
      buff[4] = (byte)value.Month;
      buff[5] = (byte)(value.Year & 255);
      buff[6] = (byte)(value.Year >> 8);
      buff[7] = 0;
      _list.AddBuffer(buff);
    }

    public void PushString(string value)
    {
      // The prefix is the string's character count. An empty string writes only the prefix.
      PushInt32((uint)value.Length);
      if (value.Length > 0)
      {
        var buffer = value.ToBufferEx();
        _list.AddBuffer(buffer);
      }
    }

    public void PushFloat(float value)
    {
      _list.AddFloat(value);
    }

    public void PushDouble(double value)
    {
      _list.AddDouble(value);
    }

    public void PushBuffer(byte[] value)
    {
      _list.AddBuffer(value);
    }

    #endregion

    #region Pop

    private byte[] PopCustom(int size)
    {
      byte[] result = null;
      // Checks bounds against the current read position. With Count 10 and Offset 8, a 4-byte read
      // fails and returns null without calling GetBuffer.
      if ((_list.Offset + size) <= _list.Count)
        result = _list.GetBuffer(size);
      return result;
    }

    public byte PopInt8(out bool result)
    {
      byte value = 0;
      var buff = PopCustom(1);
      result = (buff != null);
      if (result)
        value = buff[0];
      return value;
    }

    public UInt16 PopInt16(out bool result)
    {
      UInt16 value = 0;
      var buff = PopCustom(2);
      result = (buff != null);
      if (result)
        value = buff.GetByte16Ex(0, Endianess.Little);
      return value;
    }

    public UInt32 PopInt32(out bool result)
    {
      UInt32 value = 0;
      var buff = PopCustom(4);
      result = (buff != null);
      if (result)
        value = buff.GetByte32Ex(0, Endianess.Little);
      return value;
    }

    public UInt64 PopInt64(out bool result)
    {
      UInt64 value = 0;
      var buff = PopCustom(8);
      result = (buff != null);
      if (result)
        value = buff.GetByte64Ex(0, Endianess.Little);
      return value;
    }

    public int PopInt(out bool result)
    {
      return (int)PopInt32(out result);
    }

    public float PopFloat(out bool result)
    {
      float value = float.NaN;
      var buff = PopCustom(4);
      result = (buff != null);
      if (result)
        value = buff.GetFloatEx(0);
      return value;
    }

    public double PopDouble(out bool result)
    {
      double value = double.NaN;
      var buff = PopCustom(8);
      result = (buff != null);
      if (result)
        value = buff.GetDoubleEx(0);
      return value;
    }

    public DateTime PopDateTime(out bool result)
    {
      result = false;
      // Returned, with result false, when fewer than eight bytes remain. Bytes that don't form a
      // valid date make the DateTime constructor throw instead.
      var value = new DateTime(1980, 06, 20, 06, 30, 00);
      var buff = PopCustom(8);
      if (buff != null)
      {
        int sec = buff[0];
        int min = buff[1];
        int hour = buff[2];
        int day = buff[3];
        int month = buff[4];
        int year = (buff[6] << 8) | buff[5];
        value = new DateTime(year, month, day, hour, min, sec);
        result = true;
      }
      return value;
    }

    public string PopString(out bool result)
    {
      result = false;
      string value = null;
      var buff = PopCustom(4);
      if (buff == null) return (null);
      // The prefix is consumed even if the body then turns out to be short. A zero or negative
      // length gives an empty string with result true; for example, a prefix of 0xFFFFFFFF becomes
      // -1.
      var len = (int)buff.GetByte32Ex(0, Endianess.Little);
      if (len > 0)
      {
        buff = PopCustom(len);
        if (buff == null) return (null);
        value = buff.ToStringEx();
      }
      else value = "";
      result = true;
      return value;
    }

    public byte[] PopBuffer(int size)
    {
      // Returns null, with no success flag, when fewer than size bytes remain.
      return PopCustom(size);
    }
    #endregion

    public byte[] ToBuffer()
    {
      return _list.ToBuffer();
    }
  }

}
