/*
 * Wizard steps with upper-case display descriptions, from Domain to None, and the interface
 * through which a view model reports which step it represents.
 */
using System.Windows.Automation.Peers;

namespace CALVIVAN.Application.Models.ModelBase
{
    using System.ComponentModel.DataAnnotations;

    public enum WizardStepEnum
    {
        [Display(Description = "DOMAIN")]
        Domain,

        [Display(Description = "WORKGROUP")]
        Workgroup,

        [Display(Description = "NETWORK ADDRESSES")]
        NetworkAddresses,

        [Display(Description = "LOCAL COMPUTER")]
        Local,

        [Display(Description = "NONE")]
        None
    }

    public interface IWizardStepViewModel
    {
        WizardStepEnum Step { get; }
    }
}
