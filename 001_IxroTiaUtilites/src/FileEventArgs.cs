using System;


namespace IxroTia.Utilites 
{
	/// <summary>
	/// Provides a class that allows file watch events to supply the file name, path and related information.
	/// </summary>
	/// <remarks>
	/// Thanks <see cref="http://msdn2.microsoft.com/en-us/library/system.io.filesystemeventargs.aspx"/>	
	/// </remarks>
	public class FileEventArgs : EventArgs
	{
		readonly string _fileName;
		readonly string _folderName;

		/// <summary>
		/// Both values are stored as given, without checks. The fields are readonly, so the
		/// arguments never change after construction.
		/// </summary>
		public FileEventArgs(string fileName, string folderName)
		{
			this._fileName = fileName;
			this._folderName = folderName;
		}

		public string FileName 
		{
			get { return _fileName; }
		}

		public string FolderName
		{
			get { return _folderName; }
		}
	}

}
