using System.Collections.Generic;
using Tortalia.Serialization.Metadata;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Holder of the Serializer's list of memory locations
    /// </summary>
    internal static class MemoryLocations
    {
        internal sealed class MemberList
        {
            internal List<MemberDescriptor> members;
        }
    }
}
