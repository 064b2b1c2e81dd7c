/*
 * Backs the view where the user enters an email address. Each edit is pushed to the main window's
 * view model, and the submit command is enabled only while the text matches the email pattern.
 * Submitting hands the request to that main view model and then raises OnGuestButtonClick.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using Telerik.Windows.Controls;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
	public class CamCredentialViewModel : ViewModel
	{

        public event EventHandler OnGuestButtonClick;
		
		public DelegateCommand SubmitEmailCommand { get; private set; }

        #region CamEmail
        public string CamEmail
		{
			get { return _CamEmail; }
			set
			{
				_CamEmail = value;
				RaisePropertyChanged("CamEmail");
				// Re-evaluates the CanExecute lambda so the submit button follows the new text.
				SubmitEmailCommand.InvalidateCanExecute();
                ParentViewModel.Email = value;
            }
		}
		private string _CamEmail = string.Empty;
		#endregion


       
		public CamCredentialViewModel()
        {
            // CanExecute ignores the command argument and checks CamEmail at the moment it is
            // asked.
            this.SubmitEmailCommand = new DelegateCommand(SubmitButton_Click, (o) => this.IsValidEmail(this.CamEmail));
		}

		public void SubmitButton_Click(object arg)
		{
            ParentViewModel.InvokeSubmitEmail(arg);

            OnGuestButtonClick?.Invoke(this, new Services.DomainEventArgs());
		}

        public bool IsValidEmail(string email)
        {
            // Null and empty input return false without building the regex.
            if (String.IsNullOrEmpty(email))
                return false;
            else
            {  string strRegex = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
            return re.IsMatch(email);
            }
        }

        /// <summary>
        /// The parent is looked up again on every access. It is null when the main window's
        /// DataContext does not implement IMainViewModel.
        /// </summary>
        public IMainViewModel ParentViewModel { get { return System.Windows.Application.Current.MainWindow.DataContext as IMainViewModel; }   }

	}
}
