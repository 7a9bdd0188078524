/*
 * Lists product billing kinds and subscription states, each with zero as its default member.
 */
namespace Galvira.InAppPurchase
{
public enum InAppPurchaseProductType
    {
    _Unknown = 0,
    Single,
    Monthly,
    Yearly
    }

public enum InAppSubscriptionState
    {
    None = 0,
    Unpurchased,
    Valid,
    ValidExpiringSoon,
    ExpiredGracePeriod,
    Expired
    }
}
