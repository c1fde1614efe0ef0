using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SafeGuard.Utilities
{
    /// <summary>
    /// The answer to the first call of a chunked read or write.
    /// </summary>
    [DataContract]
    public class FindFirstInformation
    {
        public FindFirstInformation()
        {
            this.FindID = string.Empty;
            this.ErrorMessage = string.Empty;
            this.Data = new byte[0];
        }

        /// <summary>The file ID that the next calls name.</summary>
        [DataMember]
        public string FindID { get; set; }

        /// <summary>True when the call worked.</summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>The reason of a failure.</summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>Size of the whole file in bytes.</summary>
        [DataMember]
        public long FileSize { get; set; }

        /// <summary>Number of chunks of ChunkSize the file takes.</summary>
        [DataMember]
        public int Chunks { get; set; }

        /// <summary>Bytes per chunk.</summary>
        [DataMember]
        public int ChunkSize { get; set; }

        /// <summary>For a read, the first chunk (chunk 0).</summary>
        [DataMember]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The answer to a following call of a chunked read or write.
    /// </summary>
    [DataContract]
    public class FindNextInformation
    {
        public FindNextInformation()
        {
            this.ErrorMessage = string.Empty;
            this.Data = new byte[0];
        }

        /// <summary>True when the call worked.</summary>
        [DataMember]
        public bool Success { get; set; }

        /// <summary>The reason of a failure.</summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>Index of the chunk read or written (the first call's chunk is 0).</summary>
        [DataMember]
        public int ChunkPosition { get; set; }

        /// <summary>For a read, the chunk's bytes.</summary>
        [DataMember]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Reads and writes files in chunks, each open file known by a file ID. A read's chunk n
    /// starts at n * ChunkSize; after SetFileTransferBufferSize the chunks that follow the last
    /// one read take the new size, numbering on. A write appends each chunk it is given.
    /// </summary>
    public class BinaryFileTransfer
    {
        /// <summary>
        /// Chunk size of a read until SetFileTransferBufferSize changes it.
        /// </summary>
        public const int DEFAULT_CHUNK_SIZE = 65536;

        #region Private fields
        private class _Transfer
        {
            public string Filename;
            public FileStream Stream;
            public int ChunkSize;
            public int ChunkPosition;
            public long Length;
            public int BaseChunk;
            public long BaseOffset;
        }

        private Dictionary<string, _Transfer> _reads = new Dictionary<string, _Transfer>();
        private Dictionary<string, _Transfer> _writes = new Dictionary<string, _Transfer>();
        #endregion

        #region Public methods
        /// <summary>
        /// Opens the file for reading and returns chunk 0; a new file ID is made when optional_fileid is empty.
        /// </summary>
        public FindFirstInformation ReadFirst(string filename, string optional_fileid)
        {
            FindFirstInformation first = new FindFirstInformation();
            first.FindID = _NewID(optional_fileid);
            CloseRead(first.FindID);
            try
            {
                _Transfer read = new _Transfer();
                read.Filename = filename;
                read.Stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                read.ChunkSize = DEFAULT_CHUNK_SIZE;
                _reads[first.FindID] = read;

                first.FileSize = read.Stream.Length;
                first.ChunkSize = read.ChunkSize;
                first.Chunks = (int)((first.FileSize + read.ChunkSize - 1) / read.ChunkSize);
                first.Data = _ReadChunk(read, 0);
                first.Success = true;
            }
            catch (Exception ex)
            {
                first.ErrorMessage = ex.Message;
            }
            return first;
        }

        /// <summary>
        /// Reads chunk chunk_position, or with -1 the chunk after the last one read.
        /// </summary>
        public FindNextInformation ReadNext(int chunk_position, string fileid)
        {
            FindNextInformation next = new FindNextInformation();
            _Transfer read;
            if (!_reads.TryGetValue(fileid, out read))
            {
                next.ErrorMessage = "Unknown file ID " + fileid;
                return next;
            }

            if (chunk_position < 0)
                chunk_position = read.ChunkPosition + 1;
            next.ChunkPosition = chunk_position;
            try
            {
                long offset = read.BaseOffset + (long)(chunk_position - read.BaseChunk) * read.ChunkSize;
                if (offset < 0 || offset >= read.Stream.Length)
                {
                    next.ErrorMessage = "Chunk " + chunk_position.ToString() + " is past the end of the file";
                    return next;
                }
                next.Data = _ReadChunk(read, chunk_position);
                next.Success = true;
            }
            catch (Exception ex)
            {
                next.ErrorMessage = ex.Message;
            }
            return next;
        }

        /// <summary>
        /// Creates the file with its first chunk; fails when it exists and overwrite is false.
        /// </summary>
        public FindFirstInformation WriteFirst(string filename, byte[] data, bool overwrite, string optional_fileid, long file_size)
        {
            FindFirstInformation first = new FindFirstInformation();
            first.FindID = _NewID(optional_fileid);
            first.FileSize = file_size;
            first.ChunkSize = data.Length;
            first.Chunks = (data.Length > 0) ? (int)((file_size + data.Length - 1) / data.Length) : 0;
            CloseWrite(first.FindID, false);
            if (File.Exists(filename) && !overwrite)
            {
                first.ErrorMessage = "File already exists, " + filename;
                return first;
            }
            try
            {
                _Transfer write = new _Transfer();
                write.Filename = filename;
                write.Stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                write.ChunkSize = data.Length;
                _writes[first.FindID] = write;

                write.Stream.Write(data, 0, data.Length);
                write.Length = data.Length;
                first.Success = true;
            }
            catch (Exception ex)
            {
                first.ErrorMessage = ex.Message;
            }
            return first;
        }

        /// <summary>
        /// Appends the next chunk to the file being written.
        /// </summary>
        public FindNextInformation WriteNext(string fileid, byte[] data)
        {
            FindNextInformation next = new FindNextInformation();
            _Transfer write;
            if (!_writes.TryGetValue(fileid, out write))
            {
                next.ErrorMessage = "Unknown file ID " + fileid;
                return next;
            }
            try
            {
                write.Stream.Write(data, 0, data.Length);
                write.Stream.Flush();
                write.Length += data.Length;
                write.ChunkPosition++;
                next.ChunkPosition = write.ChunkPosition;
                next.Success = true;
            }
            catch (Exception ex)
            {
                next.ErrorMessage = ex.Message;
            }
            return next;
        }

        /// <summary>
        /// Sets the size of the chunks after the last one read.
        /// </summary>
        public void SetFileTransferBufferSize(string fileid, int buffer_size)
        {
            _Transfer read;
            if (buffer_size > 0 && _reads.TryGetValue(fileid, out read))
            {
                read.BaseOffset = read.Length;
                read.BaseChunk = read.ChunkPosition + 1;
                read.ChunkSize = buffer_size;
            }
        }

        /// <summary>
        /// Bytes read up to the end of the last chunk read; 0 for an unknown ID.
        /// </summary>
        public long GetReadLength(string fileid)
        {
            _Transfer read;
            return _reads.TryGetValue(fileid, out read) ? read.Length : 0;
        }

        /// <summary>
        /// Bytes written so far; 0 for an unknown ID.
        /// </summary>
        public long GetWriteLength(string fileid)
        {
            _Transfer write;
            return _writes.TryGetValue(fileid, out write) ? write.Length : 0;
        }

        /// <summary>
        /// True when the read has reached file_size bytes.
        /// </summary>
        public bool IsReadComplete(string fileid, long file_size)
        {
            return _reads.ContainsKey(fileid) && GetReadLength(fileid) >= file_size;
        }

        /// <summary>
        /// True when file_size bytes have been written.
        /// </summary>
        public bool IsWriteComplete(string fileid, long file_size)
        {
            return _writes.ContainsKey(fileid) && GetWriteLength(fileid) >= file_size;
        }

        /// <summary>
        /// Closes the file being read and forgets its ID.
        /// </summary>
        public void CloseRead(string fileid)
        {
            _Transfer read;
            if (_reads.TryGetValue(fileid, out read))
            {
                read.Stream.Close();
                _reads.Remove(fileid);
            }
        }

        /// <summary>
        /// Closes the file being written and forgets its ID; delete removes the (partial) file.
        /// </summary>
        public void CloseWrite(string fileid, bool delete)
        {
            _Transfer write;
            if (_writes.TryGetValue(fileid, out write))
            {
                write.Stream.Close();
                _writes.Remove(fileid);
                if (delete)
                {
                    File.Delete(write.Filename);
                }
            }
        }
        #endregion

        #region Private methods
        private static string _NewID(string optional_fileid)
        {
            return string.IsNullOrEmpty(optional_fileid) ? Guid.NewGuid().ToString().Substring(0, 8) : optional_fileid;
        }

        private static byte[] _ReadChunk(_Transfer read, int chunk_position)
        {
            read.Stream.Position = read.BaseOffset + (long)(chunk_position - read.BaseChunk) * read.ChunkSize;
            byte[] buffer = new byte[read.ChunkSize];
            int count = 0;
            int got;
            while (count < buffer.Length && (got = read.Stream.Read(buffer, count, buffer.Length - count)) > 0)
            {
                count += got;
            }
            Array.Resize(ref buffer, count);
            read.ChunkPosition = chunk_position;
            read.Length = read.Stream.Position;
            return buffer;
        }
        #endregion
    }
}
