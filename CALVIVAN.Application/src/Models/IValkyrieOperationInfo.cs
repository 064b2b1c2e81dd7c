/*
 * ApiKey and ScanId are read-only and match the parameter pair of
 * IAptService.GetValkyrieDetailsLink; DetailedLink is settable.
 */
namespace CALVIVAN.Application.Models
{
    public interface IValkyrieOperationInfo
    {
        string ApiKey { get; }

        string ScanId { get; }

        string DetailedLink { get; set; }
    }
}
