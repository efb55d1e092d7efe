/*
 * Plain settable classes that describe a store add-on: a root with description, offer token, store
 * id, title, a formatted base and current price, and an array of SKUs, each marked as subscription
 * or not with optional billing-period info.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

using System.Net.Http.Headers;
using System.Security.Cryptography;
using system = System;
using system_net_http = System.Net.Http;

using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using bosxixi.Toolkit14;
// ReSharper disable once RedundantUsingDirective
using Windows.Services.Store;

namespace WhisperUI;

public class AddOnJSON
{
    public class AddOnJSONRoot
    {
        public string Description { get; set; }
        public string InAppOfferToken { get; set; }
        public Price Price { get; set; }
        public Sku[] Skus { get; set; }
        public string StoreId { get; set; }
        public string Title { get; set; }
    }

    public class Price
    {
        public string FormattedBasePrice { get; set; }
        public string FormattedPrice { get; set; }
    }

    public class Sku
    {
        public bool IsSubscription { get; set; }
        /// <summary>
        /// Only meaningful when IsSubscription is true; the class itself does not tie the two
        /// together.
        /// </summary>
        public Subscriptioninfo SubscriptionInfo { get; set; }
    }

    public class Subscriptioninfo
    {
        /// <summary>
        /// Kept as a raw integer; its meaning is left to whoever reads it.
        /// </summary>
        public int BillingPeriodUnit { get; set; }
    }
}
