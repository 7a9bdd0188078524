/*
 * Lets a payee list adapter check remittance support and start one.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public interface IPayeeListAdapterCallback
    {
        bool SupportsRemitt();
        void NewRemitt(Payee aPayee);
    }
}
