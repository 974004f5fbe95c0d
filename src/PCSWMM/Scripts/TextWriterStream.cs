using System;
using System.IO;
using System.Text;

namespace PCSWMM.Scripts
{
	/// <summary>
	/// IronPython 3 writes sys.stdout as bytes to the engine's output stream, not to its text
	/// writer, so this stream decodes those bytes (in the encoding sys.stdout was made with) into
	/// the script's output writer.
	/// </summary>
	internal sealed class TextWriterStream : Stream
	{
		private readonly TextWriter writer;

		private readonly Decoder decoder;

		internal TextWriterStream(TextWriter writer, Encoding encoding)
		{
			this.writer = writer;
			decoder = encoding.GetDecoder();
		}

		public override bool CanRead => false;

		public override bool CanSeek => false;

		public override bool CanWrite => true;

		public override long Length => throw new NotSupportedException();

		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public override void Write(byte[] buffer, int offset, int count)
		{
			// The decoder keeps a multi-byte character split across two writes until it is whole.
			char[] chars = new char[decoder.GetCharCount(buffer, offset, count)];
			decoder.GetChars(buffer, offset, count, chars, 0);
			writer.Write(new string(chars));
		}

		public override void Flush() => writer.Flush();

		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
