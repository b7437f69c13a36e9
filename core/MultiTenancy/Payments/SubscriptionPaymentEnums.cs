namespace Peltafen.Compliance.MultiTenancy.Payments
{
    public enum SubscriptionPaymentStatus
    {
        NotPaid = 0,
        Paid = 1,
        Completed = 2,
        Failed = 3,
        WaitingForApproval = 4,
        Commiting = 5
    }

    public enum SubscriptionPaymentGatewayType
    {
        PayPal = 1,
        Stripe = 2,
        Iyzico = 3
    }

    /// <summary>
    /// The months a payment pays for.
    /// </summary>
    public enum SubscriptionPaymentPeriodType
    {
        Monthly = 1,
        Annual = 12
    }

    /// <summary>
    /// The name a payment period shows with, for the same numbers.
    /// </summary>
    public enum PaymentPeriodType
    {
        Monthly = 1,
        Annual = 12
    }

    public enum SubscriptionStartType
    {
        Free = 0,
        Trial = 1,
        Paid = 2
    }

    public enum EditionPaymentType
    {
        NewRegistration = 0,
        BuyNow = 1,
        Upgrade = 2,
        Extend = 3
    }
}
