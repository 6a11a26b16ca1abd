/*
 * Maps each GPS correction type to the localized smart string shown for it in the UI, so that an
 * enum wrapper displays a readable name instead of the raw enum value. The wrapper's GetName
 * override hands the work to the static GetDisplayName, which other code can also call without
 * building a wrapper. Most cases read a resource string. Three use fixed text that is not
 * translated, and any value without its own case falls back to the internal radio label.
 */
#region using


using Brimeto.Notelib;
using Brimeto.TELMELIX.Framework.Position;
using Brimeto.TELMELIX.Resources;

#endregion // using directives

	//------------------------------------------------------------------------------------------------
	/// <summary>
	/// Description of format wrapper class for a GPSCorrectionTypes.
	/// </summary>
	//------------------------------------------------------------------------------------------------   
	class GpsCorrectionTypeNameFormatter : NLEnumFormatWrapper<GPSCorrectionTypes>
	{
        //------------------------------------------------------------------------------------------------
        /// <summary>
        /// Constructor - initialises the class instance.
        /// </summary>
        /// <param name="value">The initial value.</param>
        //------------------------------------------------------------------------------------------------   
        public GpsCorrectionTypeNameFormatter (GPSCorrectionTypes value) : 
            base(value)
        {
        }

		//------------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the string the value should be displayed as.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <returns>The display string.</returns>
		//------------------------------------------------------------------------------------------------   
		protected override NLSmartString GetName(GPSCorrectionTypes value)
		{
			// The instance formatter and the static lookup share one mapping, so a case added in
			// GetDisplayName changes both.
			return GetDisplayName(value);
		}

		//------------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the string the value should be displayed as.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <returns>The display string.</returns>
		//------------------------------------------------------------------------------------------------   
		public static NLSmartString GetDisplayName(GPSCorrectionTypes value)
		{
			NLSmartString convertedName;
            // Each case assigns exactly one string and breaks, so convertedName is always assigned
            // before the return. Without the default case that assignment would be incomplete and
            // the method would not compile.
            switch (value)
            {
                    //convert the value in correct NLSmartString
                case GPSCorrectionTypes.InternalRadio:
                    convertedName = SCS900Strings.Item_InternalRadio;
                    break;
                case GPSCorrectionTypes.WLAN:
                    convertedName = SCS900Strings.Item_WLAN;
                    break;
                case GPSCorrectionTypes.Cable:
                    convertedName = SCS900Strings.Item_Gps_Cable;
                    break;
                case GPSCorrectionTypes.Bluetooth:
                    convertedName = SCS900Strings.Item_BluetoothRadio;
                    break;
                case GPSCorrectionTypes.IBSS:
                    convertedName = SCS900Strings.Item_IBSS;
                    break;
                case GPSCorrectionTypes.RTKCorrectionVRS:
                    convertedName = SCS900Strings.Value_RTKCorrection_VRS;
                    break;
                case GPSCorrectionTypes.VRSNow:
                    // These three names come from FromFixedText rather than from the resource
                    // table, so they read the same in every language. The trailing marker flags
                    // each literal as deliberately untranslated.
                    convertedName = NLSmartString.FromFixedText("VRSNow*"); // TranslationIgnored 
                    break;
                case GPSCorrectionTypes.SmartStation:
                    convertedName = NLSmartString.FromFixedText("SmartStation%"); // TranslationIgnored 
                    break;
                case GPSCorrectionTypes.GNOEM:
                    convertedName = NLSmartString.FromFixedText("Gl Nav-USA");    // TranslationIgnored 
                    break;
                case GPSCorrectionTypes.RTKCorrectionStatic:
                    convertedName = SCS900Strings.Value_RTKCorrection_Static;
                    break;
                case GPSCorrectionTypes.ThirdPartyRadio:
                    convertedName = SCS900Strings.Item_3rdPartyRadio;
                    break;
                case GPSCorrectionTypes.ControllersRadio:
                    convertedName = SCS900Strings.Item_ControllersRadio;
                    break;
                case GPSCorrectionTypes.Geoexplorer:
                    convertedName = SCS900Strings.Item_Georadio;
                    break;
                case GPSCorrectionTypes.Basemark:
                    convertedName = SCS900Strings.Item_BaseAnywhere;
                    break;
                // Any enum value without its own case displays exactly like InternalRadio. This
                // includes a newly added member and an integer cast to the enum. A new correction
                // type therefore needs its own case here before users can tell it apart from the
                // internal radio.
                default:
                    convertedName = SCS900Strings.Item_InternalRadio;
                    break;
            }
            return convertedName;
		}//GetDisplayName
	}//class GpsCorrectionTypeNameFormatter
