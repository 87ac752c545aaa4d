using System.Collections.Generic;
using Tortalia.Serialization.Metadata;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Holder of the Serializer's list of memory locations (no string decoding is done here)
    /// </summary>
    internal static class StringDecoder
    {
        internal sealed class MemberList
        {
            internal List<MemberDescriptor> members;
        }
    }
}
