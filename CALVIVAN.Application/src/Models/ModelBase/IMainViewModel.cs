/*
 * Main window state: domain, login result and credentials, a busy flag, the wizard step, email and
 * the CAM credentials model. ValidateCredentials returns failure text through its out parameter.
 */
using APTAT.COT.Login;
using APTAT.DeploymentCore.DomainTargetSearch;

namespace CALVIVAN.Application.Models.ModelBase
{
	public interface IMainViewModel
	{
		string CurrentDomainName { get; set; }
		LoginResults LoginResult { get; set; }
		string Login { get; set; }
		string Password { get; set; }

		bool IsBusy { get; set; }

		WizardStepEnum CurrentStep { get; set; }

		bool ValidateCredentials(out string errorMessage);

		void InvokeSubmitEmail(object arg);
		string Email { get; set; }

		bool LogedIn { get; set; }
		CamCredentialsWindow CamCredentialsModel { get; set; }
	}
}
