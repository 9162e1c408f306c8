/*
 * Contract for filling an order head and its rows field by field, then saving it.
 */
namespace Selletec.ErpLink.Unimicro
{
    internal interface IOrderWrapper
    {
        void SetHeadValue(string field, object value);

        void SetValue(string field, object value, short row);

        int? Save();

        void AddRow();
    }
}
