/*
 * Describes whether a transaction can go ahead or needs a currency popup instead, and tracks its
 * processing state.
 */
namespace BaklavaTransactions
{
    //can a transaction be made?
    public enum TransactionPossibility
    {
        Possible,
        ShowHardCurrencyPopup,
        ShowSoftCurrencyPopup,
        Impossible,
    }

    public enum TransactionState
    {
        Processing,
        Complete,
        Failed,
    }
}
