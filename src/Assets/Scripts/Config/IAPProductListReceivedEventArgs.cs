/*
 * Carries the product list from an inventory query; its only constructor marks the result
 * successful and keeps the given list instance.
 */
using System;
using System.Collections.Generic;

namespace Rebar
{
	public class IAPProductListReceivedEventArgs : EventArgs
	{
		public IAPProductListReceivedEventArgs(List<IAPProduct> products)
		{
			Success = true;
			Products = products;
		}

		public bool Success { get; private set; }

		public string Error { get; private set; }

		public List<IAPProduct> Products { get; private set; }
	}
}
