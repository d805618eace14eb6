// Stand-in for the Google Analytics V4 Unity plugin: sessions start and stop, and what is logged goes nowhere.
public class GoogleAnalyticsV4 {
	public static GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	public void StartSession() {
	}

	public void StopSession() {
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) {
	}

	public void LogItem(string transactionId, string name, string sku, string category, double price, long quantity, string currencyCode) {
	}

	public void LogTransaction(string transactionId, string affiliation, double revenue, double tax, double shipping, string currencyCode) {
	}
}
