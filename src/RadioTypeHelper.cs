/*
 * Turns a radio model string into a RadioType, and a RadioType into display text or a code string.
 * ParseRadioType upper-cases the input and looks it up in a shared six-entry table of ids 0 to 5.
 * It maps ids 0 and 1 to Radio, 2 and 3 to Modem, 4 to SpreadSpectrum and 5 to Cellular.
 * GetRadioDisplayName and GetRadioCode take that result.
 */
using System;
using System.Collections.Generic;

using static Brimeto.TELMELIX.Driver.GPS.GpsAPIWrapper;
using Brimeto.TELMELIX.Resources;

using Brimeto.Notelib;

/// <summary>
/// Radio type enumeration
/// </summary>
internal static class RadioTypeHelper
{
	/// <summary>
	/// UHF radio type enumeration
	/// </summary>
	public enum RadioType
	{
		/// <summary>
		/// Non UHF radio
		/// </summary>
		None = 0,

		/// <summary>
		/// Brimeto USA UHF radio
		/// </summary>
		Modem,

		/// <summary>
		/// Pacific Crest UHF radio
		/// </summary>
		Radio,

		/// <summary>
		/// MicroHard UHF radio
		/// </summary>
		SpreadSpectrum,

		/// <summary>
		/// SiteTalk32
		/// </summary>
		Cellular
	};

	internal static RadioType ParseRadioType(string radioModel)
	{
		// Upper-casing with the invariant culture keeps the lookup independent of the current
		// culture. An empty string skips the table and returns None.
		string modelString = radioModel.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		if (!string.IsNullOrEmpty(modelString))
		{
			// The table is built only on the first call with non-empty input and kept in the
			// static field for every later call.
			if (RadioLookupCache.RadioTypeLookup == null)
			{
				// The capacity of 6 matches the six entries added below.
				Dictionary<string, int> radioModels = new Dictionary<string, int>(6);
				radioModels.Add(StringDecryptor.Decrypt("1100", 60811), 0);
				radioModels.Add(StringDecryptor.Decrypt("1100", 57354), 1);
				radioModels.Add(StringDecryptor.Decrypt("1100", 58595), 2);
				radioModels.Add(StringDecryptor.Decrypt("1100", 60956), 3);
				radioModels.Add(StringDecryptor.Decrypt("1100", 57761), 4);
				radioModels.Add(StringDecryptor.Decrypt("1100", 60122), 5);
				RadioLookupCache.RadioTypeLookup = radioModels;
			}

			int typeId;
			// A string that is not a key falls through to None.
			if (RadioLookupCache.RadioTypeLookup.TryGetValue(modelString, out typeId))
			{
				// For example, a key stored with id 3 returns Modem.
				switch (typeId)
				{
					case 0:
					case 1:
						return RadioType.Radio;

					case 2:
					case 3:
						return RadioType.Modem;

					case 4: return RadioType.SpreadSpectrum;
					case 5: return RadioType.Cellular;
				}
			}
		}
		return RadioType.None;
	}
	internal static NLSmartString GetRadioDisplayName(RadioType radioType)
	{
		switch (radioType)
		{
			case RadioType.Radio: return NLSmartString.FromFixedText(StringDecryptor.Decrypt("Mic3UHF", 62131));
			case RadioType.Modem: return NLSmartString.FromFixedText(StringDecryptor.Decrypt("Tdl450UHF", 59557));
			case RadioType.SpreadSpectrum: return NLSmartString.FromFixedText(StringDecryptor.Decrypt("MHUHF", 58688));
			case RadioType.Cellular: return NLSmartString.FromFixedText(StringDecryptor.Decrypt("SiteNet450XLTUHF", 60122));
			case RadioType.None:
			// None and any value outside the enum both return the unknown-radio resource text.
			default: return SCS900Strings.Value_UnknownRadio;
		}
	}
	internal static string GetRadioCode(RadioType radioType)
	{
		switch (radioType)
		{
			case RadioType.Radio: return StringDecryptor.Decrypt("ChannelIdUHF", 57810);
			// Modem and SpreadSpectrum pass the same text and key to Decrypt, so they return the
			// same code.
			case RadioType.Modem: return StringDecryptor.Decrypt("ChannelIdUHF", 57736);
			case RadioType.SpreadSpectrum: return StringDecryptor.Decrypt("ChannelIdUHF", 57736);
			case RadioType.Cellular: return StringDecryptor.Decrypt("ChannelIdE", 58010);
			case RadioType.None:
			// None and unrecognized values have no code and return an empty string.
			default: return "";
		}
	}
}
