namespace _1258_Manager
{
    /// <summary>
    /// What a device change message meant for the unit: nothing known, attached or detached.
    /// </summary>
    public enum DeviceState
    {
        None,
        Attached,
        Detached
    }
}
