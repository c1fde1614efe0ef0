using System;
using System.IO;
using System.Linq;
using System.Threading;
using DataEncryption;
using SafeGuard.Utilities;
using SafeGuard.Utilities.CustomCollections;
using VideoClipBuilder.Common.UserInformation;
using Xunit;

namespace VideoClip.Tests
{
    public class LibrariesTests
    {
        private static TimedHashTable NewTable(ManualResetEvent expired)
        {
            TimedHashTable table = new TimedHashTable();
            table.CheckInterval = 50;
            table.ExpirationTime = TimeSpan.FromMilliseconds(300);
            table.AfterTimeExpired += (s, e) => expired.Set();
            return table;
        }

        [Fact]
        public void TimedHashTable_RemovesAndReportsAnEntryThatOutlivesItsTime()
        {
            ManualResetEvent expired = new ManualResetEvent(false);
            TimedHashTable table = NewTable(expired);
            table.Add("tick", 0);
            Assert.True(expired.WaitOne(3000));
            Assert.False(table.ContainsKey("tick"));
        }

        [Fact]
        public void TimedHashTable_AdjustExpirationTimePostponesTheExpiry()
        {
            ManualResetEvent expired = new ManualResetEvent(false);
            TimedHashTable table = NewTable(expired);
            table.Add("tick", 0);
            table.AdjustExpirationTime("tick", TimeSpan.FromMilliseconds(1500));
            Assert.False(expired.WaitOne(800));
            Assert.True(table.ContainsKey("tick"));
            Assert.True(expired.WaitOne(3000));
        }

        [Fact]
        public void BinaryFileTransfer_ReadsChunksByPositionUntilComplete()
        {
            string path = Path.GetTempFileName();
            byte[] content = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(path, content);
            BinaryFileTransfer transfer = new BinaryFileTransfer();

            FindFirstInformation first = transfer.ReadFirst(path, string.Empty);
            Assert.True(first.Success);
            Assert.Equal(8, first.FindID.Length);
            Assert.Equal(3, first.Chunks);
            FindNextInformation second = transfer.ReadNext(-1, first.FindID);
            Assert.Equal(1, second.ChunkPosition);
            Assert.False(transfer.IsReadComplete(first.FindID, first.FileSize));
            FindNextInformation third = transfer.ReadNext(-1, first.FindID);
            Assert.Equal(2, third.ChunkPosition);
            Assert.True(transfer.IsReadComplete(first.FindID, first.FileSize));
            Assert.Equal(content, first.Data.Concat(second.Data).Concat(third.Data).ToArray());
            Assert.False(transfer.ReadNext(-1, first.FindID).Success);
            Assert.Equal(second.Data, transfer.ReadNext(1, first.FindID).Data);
            transfer.CloseRead(first.FindID);
            File.Delete(path);
        }

        [Fact]
        public void BinaryFileTransfer_NewBufferSizeAppliesToTheChunksAfterTheLastRead()
        {
            string path = Path.GetTempFileName();
            byte[] content = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, content);
            BinaryFileTransfer transfer = new BinaryFileTransfer();

            FindFirstInformation first = transfer.ReadFirst(path, "abc");
            transfer.SetFileTransferBufferSize("abc", 100000);
            FindNextInformation next = transfer.ReadNext(-1, "abc");
            Assert.Equal(1, next.ChunkPosition);
            Assert.Equal(100000, next.Data.Length);
            FindNextInformation last = transfer.ReadNext(2, "abc");
            Assert.Equal(content, first.Data.Concat(next.Data).Concat(last.Data).ToArray());
            Assert.True(transfer.IsReadComplete("abc", content.Length));
            transfer.CloseRead("abc");
            File.Delete(path);
        }

        [Fact]
        public void BinaryFileTransfer_WritesChunksAndCloseWriteDeleteRemovesTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".bin");
            BinaryFileTransfer transfer = new BinaryFileTransfer();

            FindFirstInformation first = transfer.WriteFirst(path, new byte[] { 1, 2, 3 }, false, string.Empty, 5);
            Assert.True(first.Success);
            Assert.False(transfer.IsWriteComplete(first.FindID, 5));
            FindNextInformation next = transfer.WriteNext(first.FindID, new byte[] { 4, 5 });
            Assert.Equal(1, next.ChunkPosition);
            Assert.True(transfer.IsWriteComplete(first.FindID, 5));
            Assert.False(transfer.WriteFirst(path, new byte[] { 9 }, false, string.Empty, 1).Success);
            transfer.CloseWrite(first.FindID, true);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void DataEncryption_RoundTripsWithoutCommaOrPlainText()
        {
            cDataEncryption encryption = new cDataEncryption();
            string cipher = (string)encryption.Encrypt("pass,word", true);
            Assert.DoesNotContain(",", cipher);
            Assert.DoesNotContain("pass", cipher);
            Assert.Equal("pass,word", (string)encryption.Decrypt(cipher));
        }

        [Fact]
        public void ProfileString_HoldsAuthorityThenCameraFlags()
        {
            UserInfo user = new UserInfo();
            user.ProfileString = "0101010" + "01" + new string('0', 29) + "1";
            Assert.True(user.Authority.Network && user.Authority.Search && user.Authority.ShutDown);
            Assert.False(user.Authority.Backup || user.Authority.PTZControl || user.Authority.Settings || user.Authority.OS);
            Assert.False(user.GetCameraPermission(0));
            Assert.True(user.GetCameraPermission(1));
            Assert.True(user.GetCameraPermission(31));

            UserAuthority authority = new UserAuthority();
            authority.Backup = true;
            user.Authority = authority;
            Assert.Equal("1000000" + "01" + new string('0', 29) + "1", user.ProfileString);
        }
    }
}
