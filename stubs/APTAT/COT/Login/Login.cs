// Stand-in for the maker's engine library (APTAT.COT.Login): account sign-in and licence checks. Sign-in is not
// rebuilt (every attempt answers NoConnection) and licence ids are always refused.
using System;
using System.Security;
using System.Threading.Tasks;

namespace APTAT.COT.Login
{
	public enum LoginResults
	{
		NotExistInDB,
		Valid,
		Licensed,
		Guest,
		SccessLogin,
		SaveSecurityCamCredentials,
		Fail,
		BadCredentials,
		NoTwoFactorAuthProvided,
		OneTimePasswordNotConfigured,
		NoEmptyCredentials,
		AlreadyLoggedIn,
		AccountIsNotActive,
		NoConnection,
		TwoFactorAuthValidate
	}

	public static class LoginHelper
	{
		public static Task<LoginResults> Login(SecurityCamCredentials credentials)
		{
			return Task.FromResult(LoginResults.NoConnection);
		}

		public static Task<LoginResults> CheckTwoFactorAuth(string code)
		{
			return Task.FromResult(LoginResults.NoConnection);
		}

		public static Tuple<bool, string> CheckCamLicenseID(string licenseId, string applicationName, string version)
		{
			return Tuple.Create(false, "The licence id could not be verified: the licence server is not available in this build.");
		}
	}

	/// <summary>
	/// The account credentials or licence id last given by the user.
	/// </summary>
	public class SecurityCamCredentials
	{
		private SecurityCamCredentials(string login, SecureString password, string licenseId)
		{
			Login = login;
			Password = password;
			LicenseID = licenseId;
		}

		public static SecurityCamCredentials Instance { get; private set; } = new SecurityCamCredentials(null, null, null);

		public string Login { get; }

		public SecureString Password { get; }

		public string LicenseID { get; set; }

		public bool CanApplay => (!string.IsNullOrEmpty(Login) && Password != null && Password.Length > 0) || !string.IsNullOrEmpty(LicenseID);

		public static SecurityCamCredentials SetCredentials(string userName, string password, string licenseId)
		{
			SecureString secure = null;
			if (password != null)
			{
				secure = new SecureString();
				foreach (var c in password)
					secure.AppendChar(c);
				secure.MakeReadOnly();
			}
			return Instance = new SecurityCamCredentials(userName, secure, licenseId);
		}

		public static void Reset()
		{
			Instance = new SecurityCamCredentials(null, null, null);
		}
	}
}
