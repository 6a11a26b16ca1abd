/*
 * Sequential-layout class for passing radio settings to native code. Every instance records its
 * own marshalled size in frameSize through the parameterless constructor, to which all other
 * constructors chain. The shorter constructors default Flags to tfres_GetReceiverConfig and Mode
 * to the enum's default. Any constructor taking a Guid sets Kind to tfVersionParameterClass3.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
class RadioInfoNative
{

    public RadioInfoNative()
    {
        // Marshal.SizeOf returns the unmanaged size of the sequential layout, including any
        // padding, not the managed object size.
        frameSize = Marshal.SizeOf(typeof(RadioInfoNative));
    }

    public RadioInfoNative(Guid _frameType, StatusFlags _confiTypeRequest, ConnectionState _tfParamClass)
        : this()
    {
        Identifier = _frameType;
        Kind = RadioModeFlags.tfVersionParameterClass3;
        Flags = _confiTypeRequest;
        Mode = _tfParamClass;
    }

    public RadioInfoNative(Guid _frameType, StatusFlags _confiTypeRequest)
        : this(_frameType, _confiTypeRequest, default(ConnectionState))
    {
    }

    public RadioInfoNative(Guid _frameType)
        : this(_frameType, StatusFlags.tfres_GetReceiverConfig)
    {
    }

    private Int32 frameSize;//存储结构体占有的全部字节数
    public RadioModeFlags Kind;
    public ConnectionState Mode;
    public StatusFlags Flags;
    public Int32 Channel;
    public Int32 Network;
    public Guid Identifier = Guid.Empty;
    public IntPtr Handle = System.IntPtr.Zero;
    public UInt32 Frequency;
    public Int32 Power;
    public UInt32 Bandwidth;
    public uint Timeout;
    public uint Options;
}
