// Stand-in for the Google Analytics plug-in (GoogleAnalyticsV4), an analytics service: each call is
// one Debug.Log line.
using UnityEngine;

public class GoogleAnalyticsV4
{
    public static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

    public void LogEvent(string _category, string _action, string _label, long _value)
    {
        Debug.Log("Analytics event: " + _category + " / " + _action + " / " + _label + " / " + _value);
    }

    public void LogScreen(string _title)
    {
        Debug.Log("Analytics screen: " + _title);
    }

    public void LogTransaction(string _transactionId, string _affiliation, double _revenue, double _tax, double _shipping, string _currencyCode)
    {
        // Affiliation, tax and shipping are dropped and nothing is sent, unlike the plug-in, which
        // sends a transaction hit.
        Debug.Log("Analytics transaction: " + _transactionId + " " + _revenue + " " + _currencyCode);
    }

    public void LogItem(string _transactionId, string _name, string _sku, string _category, double _price, long _quantity, string _currencyCode)
    {
        Debug.Log("Analytics item: " + _transactionId + " " + _sku + " x" + _quantity);
    }
}
