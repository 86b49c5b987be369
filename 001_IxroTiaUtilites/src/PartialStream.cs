/*
 * A read-only, forward-only view of a window of another stream. Reads start at startPosition on
 * the target and stop once the window's byte budget is used up. Seek, Write, SetLength and setting
 * Position all throw. Disposing the view also disposes the target, so the view owns it.
 */
using System;
using System.IO;

namespace IxroTia.Utilites
{
	public class PartialStream : Stream
	{
		private readonly Stream _target = null;
		private readonly long _startPosition = 0;
		private readonly long _length = 0;
		private long _remainingBytes = 0;

		private bool? _readTimeoutSupported = null;
		private bool? _writeTimeoutSupported = null;

		private bool _startedFirstRead = false;

		public PartialStream(Stream target, long startPosition, long maxLengthToRead)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}

			if (startPosition < 0)
			{
				throw new ArgumentException(string.Format("Requested read at negative start position {0} from stream {1}.", startPosition, target.SafeFileName()));
			}

			_target = target;
			_startPosition = startPosition;

			// A negative length means the length is unknown. Then maxLengthToRead becomes the
			// budget unchecked, and Length reports that negative value.
			var targetLength = target.SafeGetLength();
			if (targetLength < 0)
			{
				_remainingBytes = maxLengthToRead;
				_length = targetLength;
			}
			else
			{
				if (startPosition >= targetLength)
				{
					throw new ArgumentException(string.Format("Requested read starting at offset {0} when total length is {1} bytes from stream {2}.",
																			startPosition, targetLength, target.SafeFileName()));
				}

				// Example: with a 100-byte target, start 90 and max 50, the budget is min(50, 10)
				// = 10 bytes. Math.Max stops a negative max from producing a negative budget.
				_remainingBytes = _length = Math.Max(0, Math.Min(maxLengthToRead, targetLength - startPosition));
			}
		}

		public override void Flush()
		{
			_target.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Cannot seek a partial file stream.");
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("Cannot set length of a partial file stream.");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!_startedFirstRead)
			{
				// The target is positioned only once, on the first Read. Later reads continue from
				// wherever the target is, so anything else reading the target between calls shifts
				// the window.
				_target.Position = _startPosition;
				_startedFirstRead = true;
			}

			// Each read is capped by the remaining budget. Once the budget reaches zero the target
			// is asked for zero bytes and Read returns 0, which ends the stream for callers.
			var numBytesToRead = (int) Math.Min(count, _remainingBytes);
			var numBytesRead = _target.Read(buffer, offset, numBytesToRead);

			_remainingBytes -= numBytesRead;

			return numBytesRead;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Cannot write to a partial file stream.");
		}

		public override bool CanRead
		{
			get { return _target.CanRead; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { return _length; }
		}

		public override long Position
		{
			// Reports the target's absolute position, not an offset inside the window.
			get { return _target.Position; }
			set { throw new NotSupportedException("Cannot set position of a partial file stream."); }
		}

		/// <summary>
		/// Timeout support is probed on first use and cached in the nullable flag. If the target
		/// does not support timeouts, the getter returns int.MaxValue and the setter is ignored
		/// instead of throwing.
		/// </summary>
		public override int ReadTimeout
		{
			get
			{
				if (_readTimeoutSupported.HasValue)
				{
					return _readTimeoutSupported.Value ? _target.ReadTimeout : int.MaxValue;
				}
				try
				{
					var timeout = _target.ReadTimeout;
					_readTimeoutSupported = true;
					return timeout;
				}
				catch
				{
					_readTimeoutSupported = false;
					return int.MaxValue;
				}
			}
			set
			{
				if (_readTimeoutSupported.HasValue)
				{
					if (_readTimeoutSupported.Value)
					{
						_target.ReadTimeout = value;
					}
				}
				else
				{
					try
					{
						_target.ReadTimeout = value;
						_readTimeoutSupported = true;
					}
					catch
					{
						_readTimeoutSupported = false;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same probe-and-cache scheme as ReadTimeout, with its own flag.
		/// </summary>
		public override int WriteTimeout
		{
			get
			{
				if (_writeTimeoutSupported.HasValue)
				{
					return _writeTimeoutSupported.Value ? _target.WriteTimeout : int.MaxValue;
				}
				try
				{
					var timeout = _target.WriteTimeout;
					_writeTimeoutSupported = true;
					return timeout;
				}
				catch
				{
					_writeTimeoutSupported = false;
					return int.MaxValue;
				}
			}
			set
			{
				if (_writeTimeoutSupported.HasValue)
				{
					if (_writeTimeoutSupported.Value)
					{
						_target.WriteTimeout = value;
					}
				}
				else
				{
					try
					{
						_target.WriteTimeout = value;
						_writeTimeoutSupported = true;
					}
					catch
					{
						_writeTimeoutSupported = false;
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_target.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
