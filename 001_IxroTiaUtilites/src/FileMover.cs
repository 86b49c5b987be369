/*
 * Temporarily renames a file for the lifetime of the object. The constructor moves the original to
 * the new name, and disposing moves it back if the renamed file exists. With throwException set, a
 * missing file or a failed move back throws; without it, those cases are skipped.
 */
using System;
using System.IO;

namespace IxroTia.Utilites
{
	public class FileMover : DisposableBase
	{
		private readonly string _originalFileName;
		private readonly string _renamedFileName;
		private readonly bool _throwException;

		public FileMover(string originalFileName, string renamedFileName) : this(originalFileName, renamedFileName, true) { }

		public FileMover(string originalFileName, string renamedFileName, bool throwException)
		{
			_originalFileName = originalFileName;
			_renamedFileName = renamedFileName;
			_throwException = throwException;

			// File.Move errors in this constructor propagate even when throwException is false.
			if (!File.Exists(_originalFileName))
			{
				if (_throwException)
					throw new ArgumentException(string.Format("Cannot rename file '{0}'. File does not exist", _originalFileName));
			}
			else
				File.Move(_originalFileName, _renamedFileName);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (File.Exists(_renamedFileName))
				{
					try
					{
						File.Move(_renamedFileName, _originalFileName);
					}
					catch
					{
						if (_throwException)
							throw;
					}
				}
				else
					if(_throwException)
						throw new Exception(string.Format("Cannot rename file back: renamed file '{0}' does not exist", _renamedFileName));
			}
		}
	}
}
