/*
 * Formats currency amounts for display and names the two currency types. ToString can shorten
 * large amounts with a K, M or B suffix, drops trailing fractional zeros, and puts the currency
 * symbol in front. Icon returns the same symbol on its own, and richText wraps the symbol in a
 * white color tag.
 */
using Rebar.Saving;
using System;
using System.Linq;
using UnityEngine;

public static class CurrencyTypeAdditions
{
    public static string ToString(this CurrencyType type, float amount, bool shortStr, bool richText)
    {
        string colorTagStart = richText ? "<color=white>" : string.Empty;
        string colorTagEnd = richText ? "</color>" : string.Empty;
        string str;
        // Shortening starts at 10000, so 9999 still prints in full. Otherwise the amount is
        // rounded to a whole number with group separators.
        if (amount >= 10000 && shortStr)
        {
            string format;
            string extension;
            if (amount < 1000000)
            {
                amount /= 1000;
                format = "N1";
                extension = "K";
            }
            else
            {
                if (amount < 1000000000)
                {
                    amount /= 1000000;
                    extension = "M";
                }
                else
                {
                    amount /= 1000000000;
                    extension = "B";
                }
                // Millions and billions keep two decimals below 10 and one decimal from 10 upward.
                // Thousands always keep one decimal.
                if (amount >= 10)
                {
                    format = "N1";
                }
                else
                {
                    format = "N2";
                }
            }
            str = amount.ToString(format);
            // Scans from the end, dropping trailing zeros and then a bare decimal point. For 20000
            // the K branch gives 20.0, which is trimmed to 20K. For 2500000 the M branch gives
            // 2.50, which is trimmed to 2.5M.
            if (str.Contains("."))
            {
                for (int i = str.Length - 1; i >= 0; i--)
                {
                    if (str[i] == '.')
                    {
                        str = str.Substring(0, i);
                        break;
                    }
                    else if (str[i] != '0')
                    {
                        str = str.Substring(0, i + 1);
                        break;
                    }
                }
            }
            str += extension;

        }
        else
        {
            str = amount.ToString("N0");
        }
        switch (type)
        {
            case CurrencyType.Basic:
                // The doubled brace is an escaped literal, so Basic amounts get a closing-brace
                // symbol before the number, matching Icon.
                return string.Format("{0}}}{1}{2}", colorTagStart, colorTagEnd, str);
            case CurrencyType.Premium:
                return string.Format("{0}${1}{2}", colorTagStart, colorTagEnd, str);
            default:
                return str;
        }
    }

    public static string Icon(this CurrencyType type, bool richText = true)
    {
        switch (type)
        {
            case CurrencyType.Basic:
                return richText ? "<color=white>}</color>" : "}";
            case CurrencyType.Premium:
                return richText ? "<color=white>$</color>" : "$";
            default:
                return string.Empty;
        }
    }

    public static string PluralName(this CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Basic:
                return "silver";
            case CurrencyType.Premium:
                return "gold";
            default:
                return "currency";
        }
    }

    public static string SingularName(this CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Basic:
                return "silver";
            case CurrencyType.Premium:
                return "gold";
            default:
                return "currency";
        }
    }
}
