using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Telerik.Windows.Controls;

namespace CALVIVAN.Application.Models
{
    public class DomainObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainObject" /> class.
        /// </summary>
        public DomainObject()
        {
            // Clears only the shown message; stored problems stay, and the next
            // RaiseValidationError shows the first of them again.
            this.ClearErrorMessageCommand = new DelegateCommand(o => this.Error = null);
        }

        public DelegateCommand ClearErrorMessageCommand { get; private set; }

        /// <summary>
        /// Occurs when property of model is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determines whether this instance has any errors.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool HasErrors
        {
            get { return this._hasErrors; }

            set
            {
                this._hasErrors = value;
                this.RaisePropertyChanged("HasErrors");
            }
        }

        private bool _hasErrors;

        /// <summary>
        /// Gets or sets the current error message.
        /// </summary>
        public string Error
        {
            get { return this._error; }
            set
            {
                this._error = value;
                this.RaisePropertyChanged("Error");
                // HasErrors follows the message text, not the stored list, so a blank or
                // whitespace message counts as no error.
                if (!string.IsNullOrWhiteSpace(this._error))
                {
                    this.HasErrors = true;
                }
                else
                    this.HasErrors = false;
            }
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual void RaisePropertyChanged(string name)
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises the validation error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="errorMessage">The error message.</param>
        protected void RaiseValidationError(string propertyName, string errorMessage)
        {
            // The list is created on first use; ClearError before that just clears the message.
            if (this._errors == null)
                this._errors = new List<Error>();

            this._errors.Add(new Error() { Message = errorMessage, Property = propertyName});

            // Only a null message is replaced, so later problems never displace the one shown; the
            // first stored problem is taken, not the one just added.
            if (this.Error == null) // show first issue encountered 
                this.Error = this._errors.First().Message;
        }

        /// <summary>
        /// Clears the error.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void ClearError(string propertyName)
        {
            if (this._errors != null)
            {
                // Walks backwards so removals do not shift entries still to be checked.
                for (int o = this._errors.Count - 1; o >= 0 ; o--)
                {
                    var error = this._errors[o];
                    if (error.Property == propertyName)
                        this._errors.Remove(error);
                }

                // After clearing, the oldest remaining problem becomes the shown message, or none.
                var firstError = this._errors.FirstOrDefault();
                if (firstError != null)
                    this.Error = firstError.Message;
                else
                    this.Error = null;
            }
            else
                this.Error = null;
        }

        private  List<Error> _errors;

        /// <summary>
        /// Errors Content
        /// </summary>
        private  string _error;
    }
}
