using System;
using System.IO;
using System.Text;

namespace Intel.EVLEVIA.IsvSdk.Common
{
    /// <summary>
    /// The framing of the third-party registration pipe between an ISV program and the main
    /// window: each value is a length-prefixed UTF-8 string (BinaryWriter.Write(string)); a null
    /// value goes as an empty string.
    /// </summary>
    public sealed class StreamReaderAndWriter : IDisposable
    {
        private readonly BinaryReader _reader;
        private readonly BinaryWriter _writer;

        public StreamReaderAndWriter(Stream stream)
        {
            _reader = new BinaryReader(stream, Encoding.UTF8, true);
            _writer = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        /// <summary>
        /// Reads the given number of values.
        /// </summary>
        public string[] Read(int count)
        {
            var values = new string[count];
            for (int i = 0; i < count; i++)
                values[i] = _reader.ReadString();
            return values;
        }

        public void Write(params string[] values)
        {
            foreach (var value in values)
                _writer.Write(value ?? string.Empty);
            _writer.Flush();
        }

        public void Dispose()
        {
            _reader.Dispose();
            _writer.Dispose();
        }
    }
}
