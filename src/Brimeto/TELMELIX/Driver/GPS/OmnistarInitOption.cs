using System.Runtime.CompilerServices;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources;

namespace Brimeto.TELMELIX.Driver.GPS
{
	// Token: 0x02000107 RID: 263
	public class OmnistarInitOption : NLEnumFormatWrapper<OmnistarInitType>
	{
		// Token: 0x06000E98 RID: 3736 RVA: 0x00073099 File Offset: 0x00071299
		public OmnistarInitOption(OmnistarInitType value) : base(value)
		{
		}

		// Token: 0x06000E99 RID: 3737 RVA: 0x000730A2 File Offset: 0x000712A2
		protected override NLSmartString GetName(OmnistarInitType value)
		{
			return OmnistarInitOption.GetNameFromValue(value);
		}

		// Token: 0x06000E9A RID: 3738 RVA: 0x000730AC File Offset: 0x000712AC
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
