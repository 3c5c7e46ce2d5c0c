using System.Collections.Generic;

namespace Abstraction.Core.Flex
{
    /// <summary>
    /// An object of any members, written as a JSON object.
    /// </summary>
    public class FlexObject : Dictionary<string, object>
    {
    }
}
