/// <summary>
/// Message kinds grouped by numeric range: 10s for purchase, ad, reward and goals messages, 100s
/// for cross-promo messages and 200s for VK messages; Undefined is zero.
/// </summary>
public enum UIMessageType
{
    Undefined   = 0,

    PurchaseFailedMessage               = 10,
    RestoringPurchasesFailedMessage     = 11,
    AdIsNotAvailableMessage             = 12,
    RewardAfterVideoWatchedMessage      = 13,
    LevelGoalsPreviewMessage            = 14,

    KnightsCrossPromoMessage            = 100,
    CowCrossPromoMessage                = 101,
    PlatformsCrossPromoMessage          = 102,

    VkGroupSuccessfullyJoinedMessage    = 200,  
    ConfirmVkFriendInvitationMessage    = 201,
}
