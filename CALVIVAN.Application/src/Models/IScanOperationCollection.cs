using System.Collections.Generic;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// The previous scan operations shown in the list.
    /// </summary>
    public interface IScanOperationCollection : IList<IScanOperation>
    {
    }
}
