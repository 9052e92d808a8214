// Replacement of the maker's price server, for this machine; a billing stand-in that only tells
// prices: it grants nothing and says nothing about being paid. From prices.json
// ({ appId, additionalTags, prices: { subscriptionYearly, lifetime, currentVersion }, offer: { key,
// discount, dateFrom, dateTill } }, each price in EUR, USD, CHF and GBP):
// GET /products/{appId} answers { product: { licenseTypePriceInfo, additionalTags } };
// GET /offers/inappadbuydiscount{appId} answers { offer: { active, key, licenseTypePriceInfo,
// products, validity } }, its prices less the offer's discount (percent), active between its dates;
// an app without an offer gets { offer: null }. An app id that prices.json does not hold gets 404.
// Start: PriceServer [prefix, default http://localhost:5082/] [path of prices.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace PriceServer
{
    public class Prices
    {
        public double EUR { get; set; }
        public double USD { get; set; }
        public double CHF { get; set; }
        public double GBP { get; set; }

        public Prices Less(int percent) => new Prices
        {
            EUR = Discounted(EUR, percent), USD = Discounted(USD, percent), CHF = Discounted(CHF, percent), GBP = Discounted(GBP, percent)
        };

        private static double Discounted(double price, int percent) => Math.Round(price * (100 - percent) / 100, 2);
    }

    public class LicenseTypePrices
    {
        public Prices SubscriptionYearly { get; set; }
        public Prices Lifetime { get; set; }
        public Prices CurrentVersion { get; set; }
    }

    public class OfferTerms
    {
        public string Key { get; set; }
        public int Discount { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTill { get; set; }
    }

    public class AppPrices
    {
        public int AppId { get; set; }
        public string[] AdditionalTags { get; set; }
        public LicenseTypePrices Prices { get; set; }
        public OfferTerms Offer { get; set; }
    }

    public static class Program
    {
        private const string OfferRoute = "inappadbuydiscount";

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5082/";
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prices.json");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Price server at " + prefix + " from " + data);
            while (true)
                Answer(listener.GetContext(), data);
        }

        public static void Answer(HttpListenerContext context, string dataFile)
        {
            var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            object answer = null;
            int appId = 0;
            bool product = segments.Length == 2 && segments[0] == "products" && int.TryParse(segments[1], out appId);
            bool offer = segments.Length == 2 && segments[0] == "offers" && segments[1].StartsWith(OfferRoute)
                && int.TryParse(segments[1].Substring(OfferRoute.Length), out appId);
            if (product || offer)
            {
                var apps = JsonSerializer.Deserialize<List<AppPrices>>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                var app = apps.FirstOrDefault(a => a.AppId == appId);
                if (app != null && product)
                    answer = new { product = new { licenseTypePriceInfo = app.Prices, additionalTags = app.AdditionalTags ?? new string[0] } };
                else if (app != null)
                    answer = new { offer = app.Offer == null ? null : OfferOf(app) };
            }
            var response = context.Response;
            response.StatusCode = answer == null ? 404 : 200;
            response.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(answer == null ? "{}" : JsonSerializer.Serialize(answer));
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static object OfferOf(AppPrices app)
        {
            var terms = app.Offer;
            var prices = new LicenseTypePrices
            {
                SubscriptionYearly = app.Prices.SubscriptionYearly?.Less(terms.Discount),
                Lifetime = app.Prices.Lifetime?.Less(terms.Discount),
                CurrentVersion = app.Prices.CurrentVersion?.Less(terms.Discount)
            };
            return new
            {
                active = DateTime.UtcNow >= terms.DateFrom.ToUniversalTime() && DateTime.UtcNow <= terms.DateTill.ToUniversalTime(),
                key = terms.Key,
                licenseTypePriceInfo = prices,
                products = new[] { new { productId = app.AppId, displayPercentageDiscount = terms.Discount, displayPrice = prices.SubscriptionYearly } },
                validity = new { dateFrom = terms.DateFrom.ToUniversalTime(), dateTill = terms.DateTill.ToUniversalTime() }
            };
        }
    }
}
