using System;

namespace APTAT.Application.Services.EventArgs
{
	/// <summary>
	/// End of a scan; Error is null on success.
	/// </summary>
	public class ErrorEventArgs : System.EventArgs
	{
		public ErrorEventArgs()
		{
		}

		public ErrorEventArgs(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; set; }
	}
}
