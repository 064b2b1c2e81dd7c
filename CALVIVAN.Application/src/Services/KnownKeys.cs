/*
 * Holds the string keys shared through the storage service. Lookups compare the string values, so
 * UnknownFile stores its entry under "BadFile".
 */
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Services
{
	public class KnownKeys
	{
		public const string CheckedDirectoryItems = "CheckedDirectoryItems";
		public const string UnknownFile = "BadFile";
		public const string OperationGuid = "OperationGuid";
		public const string ReportKind = "ReportKind";
		public const string DevicesSourceDescription = "DevicesSourceDescription";
        public const string CustomScanOptions = "CustomScanOptions";

	}


}
