namespace IxroTia.Utilites
{
	/// <summary>
	/// Provides a representation of where a character or token exists within a file.
	/// </summary>
	public class FilePosition
	{
		/// <summary>
		/// Values are fixed at construction and never checked. The caller decides whether counting
		/// starts at zero or one.
		/// </summary>
		private readonly long _lineNumber;
		private readonly long _characterNumber;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilePosition"/> class.
		/// </summary>
		/// <param name="lineNumber">The line number.</param>
		/// <param name="characterNumber">The character number.</param>
		public FilePosition(long lineNumber, long characterNumber)
		{
			_lineNumber = lineNumber;
			_characterNumber = characterNumber;
		}

		/// <summary>
		/// Gets the line number.
		/// </summary>
		/// <value>The line number.</value>
		public long LineNumber
		{
			get { return _lineNumber; }
		}

		/// <summary>
		/// Gets the character number.
		/// </summary>
		/// <value>The character number.</value>
		public long CharactherNumber
		{
			get { return _characterNumber; }
		}
	}
}
