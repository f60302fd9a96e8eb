// Stand-in for the maker's billing library (Zensatra.IAP.IAPManager). There is no store here: it
// initialises with the products it is given and answers every purchase unpaid (the user cancelled);
// only a test's own call to PayForTests makes purchases pay.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zensatra.IAP
{
    public class IAPManager
    {
        public enum RESULTCODE
        {
            FAIL_UNKNOWN,
            FAIL_NO_INITIALIZE,
            FAIL_NO_PRODUCT,
            FAIL_NO_AVAILABLE_PRODUCT,
            FAIL_USERCANCEL,
            FAIL_NETWORK,
            FAIL_DUPLICATE,
        }

        public class ZensatraProduct
        {
            public string code { get; private set; }
            public int productType { get; private set; }

            public ZensatraProduct(string code, int productType)
            {
                this.code = code;
                this.productType = productType;
            }
        }

        /// <summary>The store's error number given with a cancelled purchase (Play billing's USER_CANCELED).</summary>
        public const int ERROR_USER_CANCELED = 1;

        static IAPManager _instance;

        public static IAPManager instance
        {
            get { return _instance ?? (_instance = new IAPManager()); }
        }

        static bool pays;

        /// <summary>For tests only: from this call on, purchases pay (true) or are refused (false).
        /// Off by default; nothing in the game, the stand-ins or the player calls it.</summary>
        public static void PayForTests(bool pay)
        {
            pays = pay;
        }

        readonly List<ZensatraProduct> products = new List<ZensatraProduct>();
        // Paid and not yet consumed: product code -> receipt.
        readonly Dictionary<string, string> owned = new Dictionary<string, string>();
        Action<string, string> onSuccess;
        Action<string, RESULTCODE, int> onFail;
        Action<string, string> onRestore;
        bool endRestore = true;
        int receiptCount;

        public bool initialized { get; private set; }

        public bool isSuccessRestore { get; private set; }

        /// <summary>Lists the products on the next frame; on Android a restore follows, as the store's does.</summary>
        public void Initialize(List<ZensatraProduct> productList,
            Action<string, string> onSuccess,
            Action<string, RESULTCODE, int> onFail,
            Action<string, string> onRestore)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
            this.onRestore = onRestore;
            initialized = false;
            if (Application.platform == RuntimePlatform.Android)
                endRestore = false;
            EngineLoop.RunOnMainThread(() =>
            {
                products.Clear();
                if (productList != null)
                    products.AddRange(productList);
                Debug.Log("[IAP] Initialize: " + products.Count + " products "
                    + string.Join(", ", products.ConvertAll(p => p.code + "(" + p.productType + ")")));
                initialized = true;
                if (Application.platform == RuntimePlatform.Android)
                    RestoreNow();
            });
        }

        public void EndInitalize()
        {
            Debug.Log("[IAP] EndInitalize");
        }

        /// <summary>The answer comes on the next frame: unpaid (FAIL_USERCANCEL) unless a test set PayForTests.</summary>
        public void Purchase(string productCode)
        {
            Debug.Log("[IAP] Purchase " + productCode);
            EngineLoop.RunOnMainThread(() =>
            {
                if (!initialized)
                    Fail(productCode, RESULTCODE.FAIL_NO_INITIALIZE, 0);
                else if (!products.Exists(p => p.code == productCode))
                    Fail(productCode, RESULTCODE.FAIL_NO_PRODUCT, 0);
                else if (owned.ContainsKey(productCode))
                    Fail(productCode, RESULTCODE.FAIL_DUPLICATE, 0);
                else if (!pays)
                    Fail(productCode, RESULTCODE.FAIL_USERCANCEL, ERROR_USER_CANCELED);
                else
                {
                    string receipt = "TEST-" + productCode + "-" + (++receiptCount);
                    owned[productCode] = receipt;
                    Debug.Log("[IAP] Purchase " + productCode + " paid (test) receipt=" + receipt);
                    if (onSuccess != null)
                        onSuccess(productCode, receipt);
                }
            });
        }

        void Fail(string productCode, RESULTCODE code, int error)
        {
            Debug.Log("[IAP] Purchase " + productCode + " not paid: " + code);
            if (onFail != null)
                onFail(productCode, code, error);
        }

        public void Consume(string productCode)
        {
            Debug.Log("[IAP] Consume " + productCode);
            owned.Remove(productCode);
        }

        public void ConsumeRestoreProduct(string productCode)
        {
            Debug.Log("[IAP] ConsumeRestoreProduct " + productCode);
            owned.Remove(productCode);
        }

        /// <summary>True while a paid product has not been consumed.</summary>
        public bool TillHaveProduct(string productCode)
        {
            return owned.ContainsKey(productCode);
        }

        public void ClearTransactionLog()
        {
            Debug.Log("[IAP] ClearTransactionLog");
            owned.Clear();
        }

        /// <summary>Ends on the next frame, handing back each paid product not yet consumed.</summary>
        public void Restore()
        {
            Debug.Log("[IAP] Restore");
            endRestore = false;
            EngineLoop.RunOnMainThread(RestoreNow);
        }

        void RestoreNow()
        {
            foreach (var pair in new List<KeyValuePair<string, string>>(owned))
            {
                if (onRestore != null)
                    onRestore(pair.Key, pair.Value);
            }
            isSuccessRestore = initialized;
            endRestore = true;
            Debug.Log("[IAP] Restore ended: " + owned.Count + " restored");
        }

        public bool IsEndRestore()
        {
            return endRestore;
        }
    }
}
