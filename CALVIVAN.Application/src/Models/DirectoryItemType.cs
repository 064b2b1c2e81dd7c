/*
 * Kinds of directory tree node: Root, OrgUnit or Computer.
 */
namespace CALVIVAN.Application.Models
{
	public enum DirectoryItemType
	{
		Root,
		OrgUnit,
		Computer
	}
}
