/// <summary>
/// Series kinds stored in one byte; Standard is 0 and the default.
/// </summary>
public enum SeriesType : byte
{
    Standard                        = 0,
    FTUE                            = 1,
}
