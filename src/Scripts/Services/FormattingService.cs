/*
 * Turns values into display strings: currency amounts, grouped and Roman numbers, clock-style and
 * localized durations, shortened ranks, per-character identifiers, equipment upgrade texts and
 * tracking URLs with a hashed payload. The methods keep no instance state and do not call each
 * other except for the recursion in the Roman conversion. Several read global services such as
 * DIContainer, Root.Instance and ControllerContainer, so those must be set up before the methods
 * that use them are called.
 */
using System.Text;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

/// <summary>
/// Service to format different outputs
/// </summary>
public class FormattingService
{
    static Dictionary<string, int> s_romanWorthMapping = new Dictionary<string, int>
    {
        { "M" , 1000 },
        { "CM" , 900 },
        { "D" , 500 },
        { "CD" , 400 },
        { "C" , 100 },
        { "XC" , 90 },
        { "L" , 50 },
        { "XL" , 40 },
        { "X" , 10 },
        { "IX" , 9 },
        { "V" , 5 },
        { "IV" , 4 },
        { "I" , 1 }
    };

    /// <summary>
    /// Checking if a given string can be a referral code.
    /// </summary>
    public bool IsStringPotentialReferralCode(string stringToCheck)
    {
        // Only the length is checked, so any 8-character string passes whatever its characters
        // are.
        return stringToCheck.Length == 8;
    }

    /// <summary>
    /// Formats the make to an awaited value for the given currency
    /// </summary>
    public string FormatCurrency( decimal value, string currencyCode )
    {
        // EUR, USD and GBP use fixed cultures with two decimals and that culture's symbol; JPY
        // appends a yen sign to the plain value; any other code is put in front of the value
        // formatted in the current culture, e.g. CHF and 12.5 give "CHF 12.5".
        string formattedCurrency = string.Empty;

        switch (currencyCode)
        {
            case "EUR":
                formattedCurrency = value.ToString("C2", CultureInfo.CreateSpecificCulture("de-DE"));
                break;

            case "USD":
                formattedCurrency = value.ToString("C2", CultureInfo.CreateSpecificCulture("en-US"));
                break;

            case "JPY":
                formattedCurrency = value.ToString() + " ¥";
                break;

            case "GBP":
                formattedCurrency = value.ToString("C2", CultureInfo.CreateSpecificCulture("en-GB"));
                break;

            default:
                formattedCurrency = currencyCode + " " + value.ToString();
                break;
        }

        return formattedCurrency;
    }

    /// <summary>
    /// Use the Danish standard for formatting numbers
    /// </summary>
    public string FormatNumberToDK(long numberToFormat)
    {
        // The da-DK culture groups thousands with periods, e.g. 1234567 becomes "1.234.567".
        return numberToFormat.ToString("#,##0", CultureInfo.CreateSpecificCulture("da-DK"));
    }

    /// <summary>
    /// Formats regular numbers to roman numbers
    /// </summary>
    public string FormatNumberToRoman(int numberToFormat)
    {
        // Works greedily from the largest symbol down, e.g. 14 gives X then 4 gives IV, so "XIV";
        // values of 10 or more repeat X, so 23 is XXIII. Zero and negative numbers give an empty
        // string.
        if (numberToFormat >= 10)
        {
            return "X" + FormatNumberToRoman(numberToFormat - 10);
        }
        else if (numberToFormat >= 9)
        {
            return "IX" + FormatNumberToRoman(numberToFormat - 9);
        }
        else if (numberToFormat >= 5)
        {
            return "V" + FormatNumberToRoman(numberToFormat - 5);
        }
        else if (numberToFormat >= 4)
        {
            return "IV" + FormatNumberToRoman(numberToFormat - 4);
        }
        else if (numberToFormat >= 1)
        {
            return "I" + FormatNumberToRoman(numberToFormat - 1);
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Formats a timespan to an understandable string in the format: HH:mm:ss
    /// </summary>
    public string FormatTimeSpanToString( TimeSpan timeSpanToFormat )
    {
        // Days are folded into the hours, so 1 day 2 h 3 min 4 s prints as "26:03:04".
        string value = string.Format("{0}:{1}:{2}", ((timeSpanToFormat.Days * 24) + timeSpanToFormat.Hours).ToString("D2"),
            timeSpanToFormat.Minutes.ToString("D2"),
            timeSpanToFormat.Seconds.ToString("D2"));
        return value;
    }

    public string ShortenRankStringWhenNeeded( long rank )
    {
        string result;

        // Integer division truncates: 250000 gives "250K" and 1999999 gives "1M"; below 100000 the
        // full number is printed without grouping.
        if (rank >= 100000)
        {
            result = rank >= 1000000 ? (rank/1000000 + "M") : (rank/1000 + "K");
        }
        else
        {
            result = rank.ToString(CultureInfo.InvariantCulture);
        }

        return result;
    }

    public string GetDurationFormatRunning(TimeSpan span, bool withAddition = true)
    {
        // Spans of a day or more show whole days only, negative spans show the time-over text, and
        // anything else shows h:mm:ss with unpadded hours, e.g. "3:05:09", inside the localized
        // template. withAddition false returns the bare day count.
        if (span.Days >= 1)
        {
            if (withAddition)
            {
                return string.Format(DIContainer.LocaService.Tr("txt_events_active_time_left_days"), span.Days.ToString("0"));
            }
            return span.Days.ToString("0");
        }
        else if (span.TotalSeconds < 0)
        {
            return DIContainer.LocaService.Tr("txt_time_over");
        }
        else
        {
            string valueString = (span.Hours + span.Days * 24) + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            return string.Format(DIContainer.LocaService.Tr("txt_events_active_time_left"), valueString);
        }
    }

    /// <summary>
    /// Same branching as GetDurationFormatRunning, with the start-countdown texts.
    /// </summary>
    public string GetDurationFormatTeasing(TimeSpan span, bool withAddition = true)
    {
        if (span.Days >= 1)
        {
            if (withAddition)
            {
                return string.Format(DIContainer.LocaService.Tr("txt_events_time_to_start_days"), span.Days.ToString("0"));
            }
            return span.Days.ToString("0");
        }
        else if (span.TotalSeconds < 0)
        {
            return DIContainer.LocaService.Tr("txt_time_over");
        }
        else
        {
            string valueString = (span.Hours + span.Days * 24) + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            return string.Format(DIContainer.LocaService.Tr("txt_events_time_to_start"), valueString);
        }
    }

    public string GetGenericCharacterIdent(string baseIdent)
    {
        // Appends an underscore, the character name, another underscore and the first four
        // characters of the account id to baseIdent.
        return baseIdent + string.Format("_{0}_{1}", Root.Instance.Character.GetCharacterName(), ControllerContainer.Account.GetAccountId().Substring(0,4));
    }

    /// <summary>
    /// Gets string describing which attribute is increased by got upgrades
    /// </summary>
    public string GetAttributeUpgradeString( int inventoryDatabaseId, int levelUps )
    {
        // Every lookup failure below returns the fixed text "no attribute!".
        var inventoryNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryDatabaseId);

        if (string.IsNullOrEmpty(inventoryNameId))
        {
            return "no attribute!";
        }
        var databaseEntry = DIContainer.BalancingProvider.GetBalancingData<EquipmentBalancingData>(inventoryNameId);
        if (databaseEntry == null)
        {
            return "no attribute!";
        }

        // get the attribute key
        if (databaseEntry.PrimaryStats == null)
        {
            return "no attribute!";
        }
        List<string> attributeKeys = new List<string>(databaseEntry.PrimaryStats.Keys);
        if (attributeKeys.Count == 0)
        {
            return "no attribute!";
        }
        // Only the first key of PrimaryStats is used.
        var attributeKey = attributeKeys[0];

        var attributeIncrease = databaseEntry.PrimaryStats[attributeKey];

        // to calculate the real attribute increase we need the factor from global balancing
        float attributePerLevel = 0f;
        GlobalBalancingData globalBalancing = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("EnhancementLevelFactor");
        if (globalBalancing != null)
        {
            attributePerLevel = globalBalancing.NumberValue;
        }

        var localizedAtributeName = DIContainer.LocaService.Tr("attribute_" + attributeKey.ToLower());
        // Example: 3 level-ups, a factor of 0.5 and a base increase of 2 give "+3.0" followed by
        // the localized name; without the global factor entry the amount is 0.
        var result = string.Format("+{0:F1} {1}", levelUps * attributePerLevel * attributeIncrease, localizedAtributeName);

        return result;
    }

    /// <summary>
    /// Adds the current url with some default parameters for trackable links
    /// </summary>
    /// <param name="baseUrlToExtend">Base url to extend with parameters</param>
    public string AddUrlParameters(string baseUrlToExtend)
    {
        // Each row is a key and value pair used for both the query string and the JSON payload
        // that is hashed.
        string[,] payloadArray =
        {
            { "name",                      ControllerContainer.Account.PlayerName},
            { "device",                    SystemInfo.deviceModel },
            { "os",                        SystemInfo.operatingSystem},
            { "firmware",                  Application.platform.ToString()},
            { "player_id",                 ControllerContainer.Account.GetAccountId() },
            { "account_type",              ControllerContainer.Account.GetLastLoginPlatform() },
            { "server_id",                 DIContainerConfiguration.GetServerEnvironment() },
            { "game_version",              DIContainerConfiguration.ClientVersionNumber() },
            { "information_about_iaps",    Root.Instance.Character.GetFullCharacterData().CharacterStatsData.HasPaidWithRealMoney.ToString() },
            { "player_age",                ControllerContainer.Account.GetAccountLifeTimeInSec().ToString() }
        };

        StringBuilder urlBuilder = new StringBuilder().Append(baseUrlToExtend);
        // A "?" is added only when the base has no query yet; every parameter is then appended
        // with a leading "&".
        if (!baseUrlToExtend.Contains("?"))
        {
            urlBuilder.Append("?");
        }

        StringBuilder urlParams = new StringBuilder();
        StringBuilder payloadJson = new StringBuilder().Append("{");

        for (int i = 0; i < payloadArray.GetLength(0) - 1; i++)
        {
            // Keys and values are URL-escaped in the query, while in the JSON only double quotes
            // in values are escaped. The comma check uses a bound one below the loop's, so no
            // comma precedes the closing brace.
            urlParams.Append("&p[").Append(WWW.EscapeURL(payloadArray[i, 0])).Append("]=").Append(WWW.EscapeURL(payloadArray[i, 1]));
            payloadJson.Append("\"").Append(payloadArray[i, 0]).Append("\":\"").Append(payloadArray[i, 1].Replace("\"", "\\\"")).Append("\"");
            if (i < payloadArray.GetLength(0) - 2)
            {
                payloadJson.Append(",");
            }
        }
        payloadJson.Append("}");

        var hashService = DIContainer.GetHashService();
        // The hash is MD5 over the salt prefix followed by the MD5 of the JSON payload, and it is
        // sent as p[hash].
        var localHash = hashService.HashMd5("URL_HASH_SALT_PLACEHOLDER" + hashService.HashMd5(payloadJson.ToString()));

        urlBuilder.Append(urlParams).Append("&p[hash]=").Append(localHash);
        return urlBuilder.ToString();
    }

}
