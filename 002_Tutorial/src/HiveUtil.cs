/*
 * Turns store product data into a display price and currency symbol. The currency is chosen mostly
 * by the UI language rather than the store's currency code, and the ProductInfo price table is
 * used when no store data exists and in the Japanese and default cases.
 */
using UnityEngine;

using static Hive;
using obritia.Common;
using obritia.Shop;

public class HiveUtil
{
	public static float GetIapPriceAndSymbol( MarketProductInfo iapInfo, ProductInfo info, out string currencySymbol )
	{
		if( null == iapInfo )
		{
			// Without store data, the dollar price from the product table is used, or zero with no
			// symbol.
			if( null != info && null != info.iapPriceInfo )
			{
				currencySymbol = "US$";
				return info.iapPriceInfo.dollarPrice;
			}
			else
			{
				currencySymbol = string.Empty;
				return 0;
			}
		}
		
		string currency = iapInfo.currencyCode;
		if( currency == "KRW" && TorchStringTable.Instance.GetLangId() == Lang.Kr )
		{
			currencySymbol = "₩";
			// Adds ten percent to the store amount, e.g. 10000 becomes 11000; this branch needs
			// both the KRW code and the Korean UI language.
			return (float)(iapInfo.amount * 1.1f);
		}
		else if( TorchStringTable.Instance.GetLangId() == Lang.Ru )
		{
			currencySymbol = "₽";
			return (float)(iapInfo.amount * 1.18f);
		}
		else if( TorchStringTable.Instance.GetLangId() == Lang.Jp )
		{
			currencySymbol = "¥";
			// From here on, info and its iapPriceInfo must be non-null.
			return info.iapPriceInfo.yenPrice;
		}
		else
		{
			currencySymbol = "US$";
			return info.iapPriceInfo.dollarPrice;
		}
		
	}
	
	public static bool IsEuro( MarketProductInfo iapInfo )
	{
		if( null == iapInfo )
		{
			return false;
		}
		
		Lang lang = TorchStringTable.Instance.GetLangId();
		
		bool sign = 
			iapInfo.formattedString.Contains("€") ||
			iapInfo.formattedString.Contains("₠");
			
		return sign;
	}
	
	public static string GetIapFormattedPrice( MarketProductInfo iapInfo, ProductInfo info )
	{
		if( IsEuro(iapInfo) )
		{
			return iapInfo.formattedString;
		}
		
		string currencySymbol = string.Empty;
		float priceInUSD = GetIapPriceAndSymbol( iapInfo, info, out currencySymbol );
		
		// The float is printed with default formatting straight after the symbol, e.g. "US$4.99";
		// euro prices return earlier with the store's own string.
		return string.Format( "{0}{1}", currencySymbol, priceInUSD );
	}
}
