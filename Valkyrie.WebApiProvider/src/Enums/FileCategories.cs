/*
 * Classifies files. Values 0 to 3 give presence and basic safety, values 100 to 113 name kinds of
 * software, and nothing lies in between. Some members have a Description attribute for display
 * text and the others have none.
 */
using System.ComponentModel;

namespace Valkyrie.WebApiProvider.Enums
{
    public enum FileCategories
    {
        /// <summary>
        /// This member is zero, so an unset value reads as Absent.
        /// </summary>
        [Description("File does not exist")]
        Absent = 0,

        Safe = 1,

        Malware = 2,

        Unknown = 3,

        Game = 100,

        PCUtility = 101,

        Adware = 102,

        [Description("Potentially Unwanted Program")]
        PUP = 103,

        [Description("Programming Tool")]
        ProgrammingTool = 104,

        Finance = 105,

        Utilities = 106,

        [Description("Software Tool")]
        SoftwareTool = 107,

        [Description("Networking Software")]
        NetworkingSoftware = 108,

        [Description("Business Software")]
        BusinessSoftware = 109,

        ManufacturingTools = 110,

        SocialNetworks = 111,

        P2PApplications = 112,

        MultimediaApplications = 113
    }
}
