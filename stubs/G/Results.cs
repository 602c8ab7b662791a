// Stand-in for the result and event types of the game maker's framework "G" (global scope):
// service and publisher kinds, sign-in, social, payment, ad and restore results, the MOLPay store
// and the Tapjoy currency event.
using System;
using UnityEngine;

/// <summary>The platform game services.</summary>
public enum ServiceType
{
    Google,
    GameCenter
}

/// <summary>The publisher a build is made for; None is the default build.</summary>
public enum PublisherType
{
    None,
    Norlavik,
    Gamegate,
    Linevungle,
    Beltenexmolpay
}

/// <summary>The outcome of a sign-in.</summary>
public class AuthResult
{
    public bool IsSuccess;
    public bool IsGameCenterFail;
}

/// <summary>The signed-in player's id and name; empty when nobody is signed in.</summary>
public class SocialInfo
{
    public string Id;
    public string Name;
}

/// <summary>The outcome of a purchase.</summary>
public class PaymentResult
{
    public bool IsSuccess;
    public int VirtualCurrencyAmount;
}

/// <summary>The outcome of a rewarded ad: IsSuccess when it was watched to the end.</summary>
public class RewardAdResult
{
    public bool IsSuccess;
}

/// <summary>The outcome of a whole restore.</summary>
public class StoreRestoreResult
{
    public bool IsSuccess;
}

/// <summary>The outcome of restoring one product.</summary>
public class RestoreProductParam
{
    public bool IsSuccess;
    public string InAppProductKey;
}

/// <summary>The MOLPay store (Malaysian payment gateway): unpaid unless a test made G.Store answer
/// paid.</summary>
public class MolPayStoreManager
{
    /// <summary>Answers at once, during the call: failed, or when a test made G.Store answer paid,
    /// success with VirtualCurrencyAmount = the price rounded.</summary>
    public void BuyMolPinPay(float price, string item, Action<PaymentResult> callback)
    {
        bool paid = G.Store.AnswersPaid;
        Debug.Log("MolPay.BuyMolPinPay " + item + " " + price + ": " + (paid ? "paid (test)" : "not paid"));
        if (callback != null)
        {
            callback(new PaymentResult { IsSuccess = paid, VirtualCurrencyAmount = paid ? (int)Math.Round(price) : 0 });
        }
    }
}

/// <summary>Event raised (G.EventSystem) when Tapjoy currency was earned and spent.</summary>
public class OnSpendTapjoyCurrency
{
    public int Balance;
}
