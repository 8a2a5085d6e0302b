// EQ link state of an output channel (OutputChannel.EQLinkState): odd (left), linked, even (right)
public enum LinkStateEnum
{
    /// <summary>
    /// Values come from the StaticVars constants, so the enum matches the raw link-state values.
    /// </summary>
    LEFT = StaticVars.cEQLinkStateOdd,
    SUMMED = StaticVars.cEQLinkStateLinked,
    RIGHT = StaticVars.cEQLinkStateEven
}
