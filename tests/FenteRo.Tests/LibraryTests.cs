/*
 * Tests for reading and writing event records, the extension helpers for XML server replies, hex
 * dates and event text, packed record events, and the client-library link when its DLL is absent.
 * Each test builds the objects it checks and reads them back, so no state passes between tests.
 * The assembly attribute runs test classes one after another instead of in parallel.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Mirevel.Pcn;
using SharpLib;
using SharpUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenteRo.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Runs before every test, because xUnit makes a new instance of the class for each test
        /// method.
        /// </summary>
        public LibraryTests()
        {
            // The program registers code page 1251 at start.
            Program.InitFields();
        }

        /// <summary>
        /// Writes a hand-built version-1 record and then a full event, and appends a partial
        /// record. Reading must return the first two records and then stop.
        /// </summary>
        [Fact]
        public void EventStreamReadsBothVersionsAndStopsAtShortRecord()
        {
            var writer = new MsrjDataStream();
            var second = new AlmeviaDataEvent
            {
                CreateDateTime = new DateTime(2026, 3, 4, 5, 6, 7),
                ReceiveDateTime = new DateTime(2026, 3, 4, 5, 6, 8),
                Typ = EventTyp.Information,
                SubTyp = 13,
                ObjectId = 101,
                Info = "Оператор",
                SensorNumber = -1,
                Data = new byte[] { 1, 2 },
                ClientName = "Иванов",
                SensorName = "Дверь",
                SensorType = 3
            };
            WriteVersion1(writer, 55, "Смена");
            second.SaveToStream(writer);
            byte[] whole = writer.ToBuffer();
            // The buffer is made 10 bytes longer than the written data. For example, if whole is
            // 200 bytes, cut is 210 bytes.
            byte[] cut = new byte[whole.Length + 10];
            Array.Copy(whole, cut, whole.Length);
            // The extra 10 bytes repeat the start of the first record. They are too few for a
            // whole record, so the third LoadFromStream call returns false.
            Array.Copy(whole, 0, cut, whole.Length, 10);

            var reader = new MsrjDataStream(cut);
            var ev = new AlmeviaDataEvent();

            Assert.True(ev.LoadFromStream(reader));
            Assert.Equal(55, ev.ObjectId);
            Assert.Equal("Смена", ev.Info);
            // The version-1 record has no client name field, so loading it leaves ClientName as an
            // empty string.
            Assert.Equal("", ev.ClientName);

            // The same event object is loaded again, so every checked field must be overwritten by
            // the second record.
            Assert.True(ev.LoadFromStream(reader));
            Assert.Equal(second.CreateDateTime, ev.CreateDateTime);
            Assert.Equal(EventTyp.Information, ev.Typ);
            Assert.Equal(13, ev.SubTyp);
            Assert.Equal(-1, ev.SensorNumber);
            Assert.Equal("Оператор", ev.Info);
            Assert.Equal(new byte[] { 1, 2 }, ev.Data);
            Assert.Equal("Иванов", ev.ClientName);
            Assert.Equal("Дверь", ev.SensorName);
            Assert.Equal(3, ev.SensorType);

            Assert.False(ev.LoadFromStream(reader));
        }

        /// <summary>
        /// Pushes the fields one by one in the order and widths that LoadFromStream reads for a
        /// record whose first int is 1. Adding, removing or widening any push shifts every later
        /// field. The test checks only objectId, the eighth value pushed, and info.
        /// </summary>
        private static void WriteVersion1(MsrjDataStream s, int objectId, string info)
        {
            s.PushInt(1);
            s.PushDateTime(new DateTime(2026, 1, 2, 3, 4, 5));
            s.PushDateTime(new DateTime(2026, 1, 2, 3, 4, 5));
            s.PushInt(1);
            s.PushInt16((ushort)EventTyp.User);
            s.PushInt16(0);
            s.PushInt(0);
            s.PushInt(objectId);
            s.PushInt(0);
            s.PushInt(0);
            s.PushString(info);
            s.PushInt32(0);
            s.PushInt32(0);
            for (int i = 0; i < 7; i++)
                s.PushInt16(0);
            s.PushInt(0);
            s.PushInt(0);
            for (int i = 0; i < 3; i++)
                s.PushInt16(0);
            s.PushInt(7);
            s.PushInt(0);
        }

        /// <summary>
        /// Checks the lookup of a var element by its name attribute, the hex date decoding, and the
        /// conversion of event data to text.
        /// </summary>
        [Fact]
        public void UtilsHelperReadsServerReplies()
        {
            var device = XElement.Parse("<device><var name=\"ID\">201</var><var name=\"Name\">Прибор</var></device>");
            Assert.Equal("Прибор", device.ElementValueByNameAttribute("Name"));
            // A name with no matching var element makes the lookup throw instead of returning
            // null.
            Assert.ThrowsAny<Exception>(() => XElement.Parse("<device><var name=\"ID\">1</var></device>").ElementValueByNameAttribute("Number"));

            // sec, min, hour, day, month, year-lo, year-hi, 0
            Assert.Equal(new DateTime(2026, 12, 18, 10, 37, 5), "05250A120CEA0700".HexStringToDateTime());
            // The string form is day.month.year hour:minute:second, with two-digit fields.
            Assert.Equal("18.12.2026 10:37:05", "05250A120CEA0700".HexStringToDateTimeString());

            // ToBufferEx encodes the text with its trailing NUL, and an Object event with SubTyp
            // 43 turns the data back into text up to that terminator.
            byte[] text = "Тревога\0".ToBufferEx();
            var textEvent = new AlmeviaDataEvent { Typ = EventTyp.Object, SubTyp = 43, Data = text };
            Assert.Equal("Тревога", textEvent.GetEventDataAsString());
            // For an Information event with SubTyp 2, the data byte is looked up as a code rather
            // than decoded as text, and byte 4 gives the same word.
            var zoneEvent = new AlmeviaDataEvent { Typ = EventTyp.Information, SubTyp = 2, Data = new byte[] { 4 } };
            Assert.Equal("Тревога", zoneEvent.GetEventDataAsString());
            // A NUL followed by more bytes makes the conversion return an empty string instead of
            // the text before the NUL.
            var brokenText = new AlmeviaDataEvent { Typ = EventTyp.Object, SubTyp = 43, Data = new byte[] { 0x41, 0, 0x42 } };
            Assert.Equal("", brokenText.GetEventDataAsString());
        }

        [Fact]
        public void RecordsKeepTheirEventDataTimeAndFlags()
        {
            // Builds a record, sets its packed time, and checks that the time converts back to the
            // same DateTime.
            var record = MsrvRecordEvent.Generate((MirevelDeviceTyp)1, 7, 3, 1, (MsrvEventTyp)2, 5);
            var time = new DateTime(2026, 12, 18, 10, 20, 30);
            record.TimeStamp = TimePacked.FromDateTime(time);
            Assert.Equal(time, record.TimeStamp.ToDateTime());

            byte[] buffer = record.Buffer;
            // The serialized record is 18 bytes plus one atomic event, and assigning Buffer to a
            // new record parses the fields back.
            Assert.Equal(18 + MsrvAtomicEvent.TOTAL_SIZE, buffer.Length);
            var read = new MsrvRecordEvent { Buffer = buffer };
            Assert.Equal(time, read.TimeStamp.ToDateTime());
            Assert.Equal(1, read.Event.Len);
            Assert.Equal(5, read.Event.Data8);

            var info = new MsrvRecordGpsTrackInfo { Valid = true, Detect = true };
            // The test expects Value to be 5 when both Valid and Detect are set.
            Assert.Equal(5, info.Value);
        }

        [Fact]
        public void LinkStaysClosedWhenClientLibraryIsMissing()
        {
            // The random subfolder is never created, so no DLL can exist at this path.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "MS_ServerClientLib.dll");
            var link = new ProtoMscLib(false) { DllPath = missing };

            Assert.False(link.Open());
            Assert.False(link.IsOpened);
            // The error message for the failed load must include the path that was tried.
            Assert.Contains(missing, link.LastError.Message);
        }
    }
}
