/*
 * Holds two integer identifiers as an immutable pair set through the constructor.
 */
namespace Selletec.ErpLink.Unimicro
{
    internal class CustomerInfo
    {
        public int Id { get; }
        public int NameId { get; }

        public CustomerInfo(int id, int nameId)
        {
            Id = id;
            NameId = nameId;
        }
    }
}
