/*
 * Holds one alarm event and serializes itself to and from an MsrjDataStream. SaveToStream always
 * writes format version 2 followed by every field in a fixed order, and LoadFromStream must read
 * them in exactly that order. The three trailing fields, ClientName, SensorName and SensorType,
 * are read only when the stored version is 2 or higher. UtilsHelper.GetEventDataAsString turns
 * Typ, SubTyp and Data into display text.
 */
using System;

namespace Mirevel.Pcn
{
  public class AlmeviaDataEvent : IMsrjDataStream
  {
    public int Id;

    public DateTime ReceiveDateTime;
    public DateTime CreateDateTime;

    public EventTyp Typ;
    public int SubTyp;

    public int DeviceId;
    public int ObjectId;
    public int ObjectGroupId;
    public int MessageId;

    public string Info;

    public UInt32 ObjectState;
    public UInt32 ObjectStateChange;

    public EventSourceTyp SourceTyp;
    public int SourceId;
    public int ChannelId;
    public int ChannelNet;
    public int ServerId;
    public int DeviceAddr;
    public int Partition;

    public int DeviceNumber;
    public int ObjectNumber;
    public int SensorNumber;
    public int PinNumber;

    public int KeyNumber;
    public int ShiftId;

    public byte[] Data;

    public string ClientName;
    public string SensorName;
    public int SensorType;

    public AlmeviaDataEvent() : base()
    {
      // The non-null defaults matter: SaveToStream reads Data.Length and PushString reads each
      // string's Length, so a null Data, Info, ClientName or SensorName would throw on save.
      Data = new byte[] {};
      Info = "";
      ClientName = "";
      SensorName = "";
      SensorType = 0;
    }

    #region [IMsrjDataStream members]
    public bool SaveToStream(MsrjDataStream stream)
    {
      // The version is written first so LoadFromStream can decide whether the version-2 trailing
      // fields exist.
      var version = 2;
      stream.PushInt(version);
      stream.PushDateTime(ReceiveDateTime);
      stream.PushDateTime(CreateDateTime);
      stream.PushInt(Id);
      // Typ and SubTyp keep only their low 16 bits and load back unsigned, as 0..65535.
      stream.PushInt16((ushort)Typ);
      stream.PushInt16((ushort)SubTyp);
      stream.PushInt(DeviceId);
      stream.PushInt(ObjectId);
      stream.PushInt(ObjectGroupId);
      stream.PushInt(MessageId);
      stream.PushString(Info);
      stream.PushInt32(ObjectState);
      stream.PushInt32(ObjectStateChange);
      stream.PushInt16((ushort)SourceTyp);
      stream.PushInt16((ushort)SourceId);
      stream.PushInt16((ushort)ChannelId);
      stream.PushInt16((ushort)ChannelNet);
      stream.PushInt16((ushort)ServerId);
      stream.PushInt16((ushort)DeviceAddr);
      stream.PushInt16((ushort)Partition);
      stream.PushInt(DeviceNumber);
      stream.PushInt(ObjectNumber);
      stream.PushInt16((ushort)SensorNumber);
      stream.PushInt16((ushort)PinNumber);
      stream.PushInt16((ushort)KeyNumber);
      stream.PushInt(ShiftId);
      // Data is stored as a 4-byte length followed by the raw bytes, which LoadFromStream reads
      // back with PopBuffer.
      stream.PushInt(Data.Length);
      stream.PushBuffer(Data);
      stream.PushString(ClientName);
      stream.PushString(SensorName);
      stream.PushInt(SensorType);
      return (true);
    }

    /// <summary>
    /// Stops at the first short read and returns false. Fields read before that point are already
    /// overwritten, so a failed load can leave the object part old and part new.
    /// </summary>
    public bool LoadFromStream(MsrjDataStream stream)
    {
      bool result;

      var version = stream.PopInt(out result);
      if (!result) return (false);
      ReceiveDateTime = stream.PopDateTime(out result);
      if (!result) return (false);
      CreateDateTime = stream.PopDateTime(out result);
      if (!result) return (false);
      Id = stream.PopInt(out result);
      if (!result) return (false);
      Typ = (EventTyp)stream.PopInt16(out result);
      if (!result) return (false);
      SubTyp = stream.PopInt16(out result);
      if (!result) return (false);
      DeviceId = stream.PopInt(out result);
      if (!result) return (false);
      ObjectId = stream.PopInt(out result);
      if (!result) return (false);
      ObjectGroupId = stream.PopInt(out result);
      if (!result) return (false);
      MessageId = stream.PopInt(out result);
      if (!result) return (false);
      Info = stream.PopString(out result);
      if (!result) return (false);
      ObjectState = stream.PopInt32(out result);
      if (!result) return (false);
      ObjectStateChange = stream.PopInt32(out result);
      if (!result) return (false);
      SourceTyp = (EventSourceTyp)stream.PopInt16(out result);
      if (!result) return (false);
      // The Int16 cast sign-extends, so these 16-bit fields round-trip only within -32768..32767.
      // For example, 40000 is saved as 0x9C40 and loads back as -25536.
      SourceId = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      ChannelId = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      ChannelNet = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      ServerId = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      DeviceAddr = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      Partition = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      DeviceNumber = stream.PopInt(out result);
      if (!result) return (false);
      ObjectNumber = stream.PopInt(out result);
      if (!result) return (false);
      SensorNumber = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      PinNumber = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      KeyNumber = (Int16)stream.PopInt16(out result);
      if (!result) return (false);
      ShiftId = stream.PopInt(out result);
      if (!result) return (false);
      var dataLength = stream.PopInt(out result);
      if (!result) return (false);
      // A zero or negative length yields an empty array, so Data is never left null.
      if (dataLength > 0)
      {
        var data = stream.PopBuffer(dataLength);
        if (data == null) return (false);
        Data = data;
      }
      else
        Data = new byte[] { };

      // Version 1 streams end here. ClientName, SensorName and SensorType then keep their current
      // values, which are the constructor defaults on a fresh object.
      if (version >= 2)
      {
        ClientName = stream.PopString(out result);
        if (!result) return (false);
        SensorName = stream.PopString(out result);
        if (!result) return (false);
        SensorType = stream.PopInt(out result);
        if (!result) return (false);
      }


      return (true);
    }
    

    public object Clone()
    {
      // MemberwiseClone is shallow, so the clone shares the same Data array with the original.
      return (MemberwiseClone());
    }
    #endregion
  }
}
