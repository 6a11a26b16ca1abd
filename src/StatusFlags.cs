/// <summary>
/// Each value is a distinct power of two, so values can be combined bitwise.
/// </summary>
internal enum StatusFlags
{
	Ready = 32768,
	Warning = 512,
	Error = 8,
	tfres_GetReceiverConfig = 1
}
