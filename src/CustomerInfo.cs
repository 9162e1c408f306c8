using System;

namespace Selletec.ErpLink.Unimicro
{
    internal class CustomerInfo
    {
        public Int32 Id { get; }
        public Int32 NameId { get; }

        public CustomerInfo(Int32 id, Int32 nameId)
        {
            Id = id;
            NameId = nameId;
        }
    }
}
