// EQ type (EQObject.eqType): 30 ISO bands, 10 PEQ bands, 14 bands
public enum EQTypeEnum
{
    /// <summary>
    /// Values are explicit, so reordering members leaves each number unchanged.
    /// </summary>
    ISO = 0,
    PEQ = 1,
    Simple = 2
}
