/*
 * Runs a two-step wizard for scanning computers by network address. When the user moves forward
 * from SelectAddresses, the text is split and each entry is checked. A description of the source
 * is then stored and an asynchronous lookup starts. The wizard advances only when
 * OnGetByIpAddressesCompleted finds computers and calls the success callback handed to it. When
 * the user moves forward from SelectPort, the credentials are written to the main view model and
 * checked, unless the current domain account is used. The completion handler is attached only
 * while the view is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using APTAT.DeploymentCore.Directory;
using CALVIVAN.Application.Models.ModelBase;
using CALVIVAN.Application.Services;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// The NETWORK ADDRESSES wizard: addresses, ranges, subnets or DNS names are typed, checked and
    /// looked up; the computers found are stored for the scan, then the credentials are asked.
    /// </summary>
    public class StartScanByIpViewModel : WizardViewModel
    {
        public const string SelectAddresses = "SelectAddresses";
        public const string SelectPort = "SelectPort";

        private readonly ITargetsDiscoveryService _targetsDiscoveryService;
        private readonly IStorageService _storage;

        private string _addressesText;
        private DeploymentItem[] _items;
        private bool _useCurrentNameDetermined;

        public StartScanByIpViewModel(ITargetsDiscoveryService targetsDiscoveryService, IStorageService storage)
        {
            _targetsDiscoveryService = targetsDiscoveryService;
            _storage = storage;

            SetSteps(null, SelectAddresses, SelectPort);
        }

        public override WizardStepEnum Step => WizardStepEnum.NetworkAddresses;

        /// <summary>
        /// Addresses separated by commas, semicolons, spaces or new lines, e.g. "192.0.2.1, 192.0.2.0/24,
        /// 192.0.2.10-192.0.2.20, host.example".
        /// </summary>
        public string AddressesText
        {
            get => _addressesText;
            set
            {
                _addressesText = value;
                RaisePropertyChanged(nameof(AddressesText));
                // Editing the text clears any earlier error.
                Error = null;
            }
        }

        /// <summary>
        /// The computers found for the addresses.
        /// </summary>
        public DeploymentItem[] Items
        {
            get => _items;
            private set
            {
                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        protected override void InvokeViewLoaded(object arg)
        {
            base.InvokeViewLoaded(arg);
            // As in the workgroup wizard: on the first load a domain member deploys with its own account.
            if (!_useCurrentNameDetermined)
            {
                // This is decided only on the first load, so a choice the user changes later
                // survives reloading the view.
                UseCurrentDomainForDeploy = HasCurrentDomainName;
                _useCurrentNameDetermined = true;
            }
            // The password is cleared on every load, so it must be typed again.
            Password = null;
            // Removing before adding keeps a single subscription when the view loads more than
            // once; a double subscription would run the completion twice.
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
            _targetsDiscoveryService.GetByIpAddressesCompleted += OnGetByIpAddressesCompleted;
        }

        protected override void InvokeViewUnloaded(object arg)
        {
            base.InvokeViewUnloaded(arg);
            // Unsubscribing on unload keeps lookup results from reaching a wizard that is no
            // longer shown.
            _targetsDiscoveryService.GetByIpAddressesCompleted -= OnGetByIpAddressesCompleted;
        }

        protected override void OnStepChanging(Action success, string previousStep, ChangeStepCommandContext context)
        {
            if (previousStep == SelectAddresses && context.IsForward(CurrentStepIndex))
            {
                var addresses = new List<IpAddressWrapper>();
                foreach (var text in (AddressesText ?? string.Empty).Split(new[] { ',', ';', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var address = new IpAddressWrapper { Text = text };
                    string message;
                    // The first invalid entry stops the step, and Error shows that entry followed
                    // by the validator's message.
                    if (!IpAddressWrapper.Validator.ValidateSyntax(address, out message) || !IpAddressWrapper.Validator.ValidateSize(address, out message))
                    {
                        Error = text + ": " + message;
                        return;
                    }
                    addresses.Add(address);
                }

                // Text made only of separators, or no text at all, gives no addresses.
                if (addresses.Count == 0)
                {
                    Error = "Please enter at least one address";
                    return;
                }

                Error = null;
                // IsBusy stays true until the lookup completes, because the step changes only when
                // the completion handler calls success.
                IsBusy = true;
                _storage.SetValue("DevicesSourceDescription", new DevicesSourceDescription
                {
                    Type = ETargetsDiscovererType.IPAddresses,
                    Description = DevicesSourceDescription.GetNetworkDescription(addresses.Select(a => a.FormattedText).ToArray())
                });
                // Current credentials suffice when every address is this computer.
                _targetsDiscoveryService.GetByIpAddresses(addresses, onlyLocal => UseCurrentCredentials = onlyLocal,
                    new OperationContext { Success = success, UserState = this });
            }
            else if (previousStep == SelectPort && context.IsForward(CurrentStepIndex))
            {
                // Without a main view model, the step passes with no credential check.
                IMainViewModel parent = ParentViewModel;
                if (parent != null)
                {
                    parent.Login = Login;
                    parent.Password = Password;
                    string errorMessage;
                    // Using the current domain account skips validation, so errorMessage is read
                    // only when validation ran and failed.
                    if (UseCurrentDomainForDeploy || parent.ValidateCredentials(out errorMessage))
                        success();
                    else
                        Error = errorMessage;
                }
                else
                {
                    success();
                }
            }
            else
            {
                // Moving back clears the error, and every other step change gets the base
                // behaviour.
                if (context.IsBackward(CurrentStepIndex))
                    Error = null;

                base.OnStepChanging(success, previousStep, context);
            }
        }

        private void OnGetByIpAddressesCompleted(object sender, GetByIpAddressEventArgs e)
        {
            var context = (OperationContext)e.UserState;
            // Completions whose context this instance did not create are ignored.
            if (!ReferenceEquals(context.UserState, this))
                return;

            // Busy ends on every outcome, including errors and empty results.
            IsBusy = false;
            if (e.Exception != null)
            {
                Error = e.Exception.Message;
                return;
            }

            if (e.Items == null || e.Items.Length == 0)
            {
                Error = "No computers found";
                return;
            }

            // The computers are sorted by name, and the same array is stored as the checked items
            // that the scan reads.
            Items = e.Items.OrderBy(o => o.Name).ToArray();
            _storage.SetValue("CheckedDirectoryItems", new Collection<object>(Items));
            // Only at this point does the wizard move past SelectAddresses.
            context.Success();
        }
    }
}
