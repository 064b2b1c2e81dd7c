// Stand-in for the maker's engine library (APTAT.Core.Descent.Apt): scan options, stages, verdicts, scanner events.
using System;
using System.Security;
using APTAT.Core.Valkyrie;

namespace APTAT.Core.Descent.Apt
{
	public enum AptScanStage
	{
		Pending,
		Connecting,
		CopyingScanner,
		ConfiguringScanner,
		StartingScanner,
		ScanInProgress,
		ScanCompleted,
		ScanFailed,
		ScanResultsObtaning,
		ScanResultsProcessing,
		DescentOperationCompleted,
		RemoteOperationCompleted,
		OperationCompleted,
		OperationFailed,
		OperationCanceled
	}

	/// <summary>NeedCheck: no verdict yet.</summary>
	public enum CloudVerdict { NeedCheck, Clean, Clean_Zone_Unknown, NoVerdict_Zone_Unknown, Black_Zone_Malware }

	public enum ScanKind { Quick, Full, Custom }

	public interface IAptScanner : IDisposable
	{
		event EventHandler<ScanStartedEventArgs> ScanStarted;
		event EventHandler<ComputerScanCompletedEventArgs> ComputerScanCompleted;
		event EventHandler<ScanCompletedEventArgs> ScanCompleted;

		void BeginScan(string camLogin, SecureString camPassword, string camLicenseId, object userState);
	}

	/// <summary>
	/// A file found by a scan.
	/// </summary>
	public interface IModule
	{
		string Path { get; }
		long Size { get; }
		DateTime Created { get; }
		DateTime Modified { get; }
		DateTime Accessed { get; }
		string Product { get; }
		string Version { get; }
		string Copyright { get; }
		string Description { get; }
		string Signer { get; }
		string Attributes { get; }
		string Sha1 { get; }
		CloudVerdict Cloud { get; }

		bool IsUnknown();
	}

	public class ScanOptions
	{
		public ScanOptions(string tcpPort, string udpPort, ScanKind scanKind, string login, string password, bool flag)
		{
			TcpPort = tcpPort;
			UdpPort = udpPort;
			Kind = scanKind;
			Login = login;
			Password = password;
			Flag = flag;
		}

		public ScanOptions(string tcpPort, string udpPort, string[] folders, bool scanCriticalAreas, string login, string password, bool flag)
			: this(tcpPort, udpPort, ScanKind.Custom, login, password, flag)
		{
			Folders = folders ?? new string[0];
			ScanCriticalAreas = scanCriticalAreas;
		}

		public string Login { get; }
		public string Password { get; }
		public string CamLogin { get; set; }
		public SecureString CamPassword { get; set; }
		public string CamLicenseID { get; set; }

		internal string TcpPort { get; }
		internal string UdpPort { get; }
		internal ScanKind Kind { get; }
		internal string[] Folders { get; } = new string[0];
		internal bool ScanCriticalAreas { get; }
		internal bool Flag { get; }
	}

	public class ScanStartedEventArgs : EventArgs
	{
		public Guid OperationUid { get; set; }
		public string CamLogin { get; internal set; }
		public SecureString CamPassword { get; internal set; }
		public string CamLicenceID { get; internal set; }
		public Exception Error { get; internal set; }
	}

	public class ComputerScanCompletedEventArgs : EventArgs
	{
		internal ComputerScanCompletedEventArgs(ComputerScanResult result)
		{
			CompletedResult = result;
		}

		public ComputerScanResult CompletedResult { get; }
	}

	public class ScanCompletedEventArgs : EventArgs
	{
	}
}
