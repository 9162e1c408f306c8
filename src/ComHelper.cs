/*
 * Creates an object from a COM ProgID, or else from the same-named Unimicro.Stubs type, and throws
 * if neither exists.
 */
using System;

namespace Selletec.ErpLink.Unimicro
{
    public static class ComHelper
    {
        public static dynamic Create(string progId)
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID(progId) ?? Type.GetType(progId + ", Unimicro.Stubs", true));
        }
    }
}
