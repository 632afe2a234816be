/*
 * Tests ProtoMscLib with a client library DLL that is copied, for each test, into a new temporary
 * folder next to a cfg file naming the data folder the library reads. The link points at that copy
 * with CliTyp 12. Each test opens the link, makes IoCtrl calls or changes the cfg first, and
 * Dispose closes the link if it is still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharpLib;
using SharpUtils;
using Xunit;

namespace FenteRo.Tests
{
    /// <summary>
    /// ProtoMscLib against the stand-in client library (stubs/MS_ServerClientLib), which is copied
    /// into a folder of its own with an MS_ServerClientLib.cfg naming the data folder.
    /// </summary>
    public class ProtoMscLibTests : IDisposable
    {
        private readonly string _dir;
        private readonly ProtoMscLib _link;

        public ProtoMscLibTests()
        {
            // The folder name comes from a new GUID, and xUnit creates a new instance for each
            // test, so tests never share a cfg file.
            _dir = Path.Combine(Path.GetTempPath(), "msc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "MS_ServerClientLib.dll"), Path.Combine(_dir, "MS_ServerClientLib.dll"));
            SetDataFolder(Path.Combine(AppContext.BaseDirectory, "data"));
            _link = new ProtoMscLib(false) { DllPath = Path.Combine(_dir, "MS_ServerClientLib.dll"), CliTyp = 12 };
        }

        public void Dispose()
        {
            if (_link.IsOpened)
                _link.Close();
        }

        private void SetDataFolder(string folder)
        {
            // The cfg file is a single line holding the folder path. Rewriting it before Open
            // changes which folder the library loads its data from.
            File.WriteAllText(Path.Combine(_dir, "MS_ServerClientLib.cfg"), folder + "\n");
        }

        /// <summary>
        /// Packs the id as four bytes in machine byte order, which is the input the object-by-id
        /// IoCtrl call takes.
        /// </summary>
        private static byte[] Id(int id)
        {
            return BitConverter.GetBytes(id);
        }

        [Fact]
        public void OpenedLinkListsTheObjectsOfTheDataFolder()
        {
            Assert.True(_link.Open(), _link.LastError.Message);
            Assert.True(_link.IsOpened);
            new ProtoMscLib(false);
            Assert.True(_link.MscIsConnected());

            byte[] reply;
            // The reply is limited to 1 MiB and is read as consecutive Int32 values, giving the
            // three ids from the data folder.
            Assert.True(_link.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_LIST, new byte[0], out reply, 1024 * 1024));
            Assert.Equal(new List<int> { 101, 102, 103 }, reply.ToListOf<int>(BitConverter.ToInt32));
        }

        [Fact]
        public void AbsentIdFailsWithTheLibraryText()
        {
            Assert.True(_link.Open(), _link.LastError.Message);

            byte[] reply;
            // When the id is unknown, the call returns false and sets reply to null. The library's
            // own text, which names the file it looked for, ends up in LastError.
            Assert.False(_link.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID, Id(999), out reply, 1024 * 1024));
            Assert.Null(reply);
            Assert.Contains("2_999.xml", _link.LastError.Message);
        }

        /// <summary>
        /// The first call finds the reply size. A limit of exactly that size fails, and one byte
        /// more succeeds. For example, a 300-byte reply fails with a limit of 300 and succeeds with
        /// 301, so the reply must be strictly smaller than the limit.
        /// </summary>
        [Fact]
        public void ReplyThatFillsTheBufferIsRefusedAsOverflow()
        {
            Assert.True(_link.Open(), _link.LastError.Message);
            byte[] reply;
            Assert.True(_link.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID, Id(101), out reply, 1024 * 1024));
            int size = reply.Length;

            Assert.False(_link.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID, Id(101), out reply, size));
            Assert.Contains("переполнение выходного буфера", _link.LastError.Message);
            Assert.True(_link.MscIoCtrl((int)ClientLibIoctrl.CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID, Id(101), out reply, size + 1));
            Assert.Equal(size, reply.Length);
        }

        [Fact]
        public void OpenFailsWithTheLibraryTextWhenDataFolderIsMissing()
        {
            string missing = Path.Combine(_dir, "absent");
            // The cfg file now names a folder that does not exist, so the library fails during
            // Open, and its message includes that path.
            SetDataFolder(missing);

            Assert.False(_link.Open());
            Assert.False(_link.IsOpened);
            Assert.Contains(missing, _link.LastError.Message);
        }

        [Fact]
        public void CloseUnloadsSoTheLinkOpensAgain()
        {
            Assert.True(_link.Open(), _link.LastError.Message);
            Assert.True(_link.Close());
            Assert.False(_link.IsOpened);
            // After Close, the query methods return false or an empty string instead of throwing.
            Assert.False(_link.MscIsConnected());
            Assert.Equal("", _link.MscReadEvent());

            // Opening again must load the library once more, which shows that Close released it.
            Assert.True(_link.Open(), _link.LastError.Message);
            Assert.True(_link.MscIsConnected());
        }
    }
}
