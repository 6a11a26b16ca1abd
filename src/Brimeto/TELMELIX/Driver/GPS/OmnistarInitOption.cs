/*
 * Gives each OmnistarInitType a display name for lists such as combo boxes, by wrapping the value
 * and supplying its name through GetName.
 */
using System.Runtime.CompilerServices;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	public class OmnistarInitOption : NLEnumFormatWrapper<OmnistarInitType>
	{
		public OmnistarInitOption(OmnistarInitType value) : base(value)
		{
		}

		protected override NLSmartString GetName(OmnistarInitType value)
		{
			return OmnistarInitOption.GetNameFromValue(value);
		}

		/// <summary>
		/// Last-location, known-point and unknown-point values get their own strings; any other
		/// value, such as InitWhileMoving used by RtxInitTask, falls through to the Dynamic name.
		/// </summary>
		public static NLSmartString GetNameFromValue(OmnistarInitType value)
		{
			switch (value)
			{
			case OmnistarInitType.UseLastLocation:
				return SCS900Strings.Item_OmniSTAR_UseLastLoc;
			case OmnistarInitType.UseKnownPoint:
				return SCS900Strings.Item_OmniSTAR_UseKnownPt;
			case OmnistarInitType.UseUnknownPoint:
				return SCS900Strings.Item_OmniSTAR_UseUnknownPt;
			default:
				return SCS900Strings.Item_OmniSTAR_Dynamic;
			}
		}
	}
}
