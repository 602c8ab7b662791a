// Stand-in for the billing part of the game maker's framework "G" (G.Store: in-app purchases,
// restore, the MOLPay store). Nothing is ever paid: every purchase and restore answers failed,
// unless a test has called AnswerPaidForTest(true).
using System;
using UnityEngine;

public static partial class G
{
    public static class Store
    {
        static readonly MolPayStoreManager s_molPay = new MolPayStoreManager();
        static bool s_answerPaid;

        /// <summary>Only tests call this: makes purchases and restores answer paid (true) or
        /// unpaid again (false). Nothing else turns it on.</summary>
        public static void AnswerPaidForTest(bool paid)
        {
            s_answerPaid = paid;
        }

        internal static bool AnswersPaid { get { return s_answerPaid; } }

        /// <summary>The MOLPay store (Malaysian payment gateway).</summary>
        public static MolPayStoreManager GetMolPayStore()
        {
            return s_molPay;
        }

        /// <summary>Answers the purchase at once, during the call: failed unless a test made it
        /// answer paid. The callback may be null.</summary>
        public static void BuyItem(string productKey, Transform parent, Action<PaymentResult> callback)
        {
            Debug.Log("Store.BuyItem " + productKey + ": " + (s_answerPaid ? "paid (test)" : "not paid"));
            if (callback != null)
            {
                callback(new PaymentResult { IsSuccess = s_answerPaid });
            }
        }

        /// <summary>Answers the restore at once, during the call: failed, with no product, unless
        /// a test made it answer paid (then it succeeds, still with no product).</summary>
        public static void Restore(Action<StoreRestoreResult> onComplete, Action<RestoreProductParam> onProduct)
        {
            Debug.Log("Store.Restore: " + (s_answerPaid ? "restored (test)" : "failed"));
            if (onComplete != null)
            {
                onComplete(new StoreRestoreResult { IsSuccess = s_answerPaid });
            }
        }
    }
}
