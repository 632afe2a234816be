/*
 * Plain carrier for one packet's header fields, subpacket and payload, plus an attached sender
 * object.
 */
namespace SharpLib
{
    public class MsrvPacket
    {
        public MsrvVersion Ver;
        public MsrvTyp Typ;
        public uint DestId;
        public uint SourceId;
        public MsrvSubpacket Sp;
        public byte[] Data;
        //
        //временные данные
        //
        public object sender;
    }

}
