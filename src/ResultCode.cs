/// <summary>
/// The codes fall into spaced groups: Success is 0, then 16 to 17, 32 to 44, 64 to 66 and 128 to
/// 129.
/// </summary>
internal enum ResultCode
{
	Success = 0,
	Timeout = 16,
	Retry = 17,
	Busy = 32,
	Cancelled = 33,
	Overflow = 34,
	Underflow = 35,
	Invalid = 36,
	Unsupported = 37,
	Denied = 38,
	NotFound = 39,
	Conflict = 40,
	Offline = 41,
	Online = 42,
	Reset = 43,
	Halted = 44,
	Pending = 64,
	Queued = 65,
	Suspended = 66,
	Fault = 128,
	Critical = 129
}
