namespace APTAT.Application.Services.EventArgs
{
	/// <summary>
	/// A scan is being stopped; IsProxyError tells that a refused proxy sign-in caused it.
	/// </summary>
	public class CancelEventArgs : System.EventArgs
	{
		public CancelEventArgs(bool isProxyError)
		{
			IsProxyError = isProxyError;
		}

		public bool IsProxyError { get; }
	}
}
