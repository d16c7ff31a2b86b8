namespace Diagnostics.Inspectors.GraphicsCards
{
    public enum HdcpAuthResultCode
    {
        NotAuthenticated,
        Success,
        Failed
    }

    public enum TwinErrorCode
    {
        NoError,
        LinkLost,
        PartnerMissing
    }

    public enum OutputPixelFormat
    {
        Disabled,
        Rgb,
        YCbCr444,
        YCbCr422
    }

    public enum DisplayPortLinkRate
    {
        Unknown,
        Rbr,
        Hbr,
        Hbr2,
        Hbr3
    }

    public enum DisplayPortLaneStatus
    {
        Unknown,
        Okay,
        ClockRecoveryFailed,
        ChannelEqualisationFailed,
        SymbolLockFailed
    }

    public enum DisplayPortDriveSwing
    {
        Unknown,
        Level0,
        Level1,
        Level2,
        Level3
    }

    public enum DisplayPortPreEmphasis
    {
        Unknown,
        Level0,
        Level1,
        Level2,
        Level3
    }
}
