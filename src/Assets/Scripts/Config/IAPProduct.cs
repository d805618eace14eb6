/*
 * Holds a store product's text fields as received and derives a numeric price from the formatted
 * price string.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rebar
{
	public class IAPProduct
	{
		public IAPProduct(string productId, string title, string description, string formattedPrice, string currencyCode)
		{
			ProductId = productId;
			Title = title;
			Description = description;
			FormattedPrice = formattedPrice;
			CurrencyCode = currencyCode;
		}

		public string ProductId { get; private set; }

		public string Title { get; private set; }

		public string Description { get; private set; }

		public string FormattedPrice { get; private set; }

		public string CurrencyCode { get; private set; }

		public decimal ParsedPrice
		{
			get
			{
				decimal price;
				// Takes the first run of digits with an optional comma or dot fraction and turns
				// the comma into a dot, so €1,99 gives 1.99 and $4.99 gives 4.99; null or
				// digit-free text yields 0.
				var number = FormattedPrice == null ? null : Regex.Match(FormattedPrice, @"[0-9]+([.,][0-9]+)?").Value.Replace(',', '.');
				return decimal.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out price) ? price : 0m;
			}
		}
	}
}
