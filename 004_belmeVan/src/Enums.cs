namespace belmeVan
{
    /// <summary>
    /// PMPlatform in HKLM\SOFTWARE\OEM\Power Management: 0 is a notebook, anything else a desktop.
    /// </summary>
    public enum PlatformType
    {
        Notebook,
        Desktop
    }

    /// <summary>
    /// The active plan as PowerAwareWindow reports it: the three Windows plans, then this suite's own
    /// two plans.
    /// </summary>
    public enum PowerPlan
    {
        Automatic,
        PowerSaver,
        HighPerformance,
        _Maximum_Performance,
        _Power_Saver
    }

    /// <summary>
    /// The buttons of an ePowerMessageBox.
    /// </summary>
    public enum BUTTON_EPOWER
    {
        OK,
        CLOSE_CANCEL,
        EJECT_CANCEL
    }

    /// <summary>
    /// The icon of an ePowerMessageBox.
    /// </summary>
    public enum BUTTON_STATE
    {
        EXCLAMATION,
        INFO
    }

    /// <summary>
    /// What a list-view row stands for: a program to close or a USB disk to eject.
    /// </summary>
    public enum ItemTypes
    {
        Process,
        Device
    }
}
