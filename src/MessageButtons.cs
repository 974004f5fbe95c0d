/// <summary>
/// The button sets of FormMessage and PyForm. The const_N names and the readable names are the
/// same values: FormMessage.SetupButtons switches on the const_N names, PyForm.setButtons on the
/// readable ones; the other readable names are the ones callers use for the same sets.
/// </summary>
public enum MessageButtons
{
    const_0 = 0,
    const_1 = 1,
    const_2 = 2,
    const_3 = 3,
    YesNo = 4,
    const_5 = 5,
    const_6 = 6,
    const_7 = 7,
    const_8 = 8,
    const_9 = 9,
    const_10 = 10,
    const_11 = 11,
    const_12 = 12,
    const_13 = 13,
    const_14 = 14,
    const_15 = 15,

    /// <summary>OK.</summary>
    OK = const_0,

    /// <summary>OK and Cancel.</summary>
    OKCancel = const_1,
    OkCancel = const_1,
    MBOKCancelButtons = const_1,

    /// <summary>Yes (with its text set by the caller) and Cancel.</summary>
    YesCancel = const_1,

    AbortRetryIgnore = const_2,

    YesNoCancel = const_3,
    MBYesNoCancelButtons = const_3,

    RetryCancel = const_5,

    /// <summary>Yes to all, Yes, No and Cancel.</summary>
    AllYesNoCancel = const_6,
    YesYesToAllNoCancel = const_6,
    YesYestoAllNoCancel = const_6,
    YesToAllNoCancel = const_6,

    /// <summary>Yes to all, Yes and No.</summary>
    YesAllNoAll = const_7,

    /// <summary>Yes to all, Yes, No and No to all.</summary>
    YseNoAllNo2All = const_8,
    YesNoToAll = const_8,
    YesNoAll = const_8,
    YesNoYesToAllNoToAll = const_8,
    YesYesAllNoNoAll = const_8,
    YesYesAllNoAllNo = const_8,
    YesToAllNoToAll = const_8,

    RunClose = const_9,
    RunCancel = const_10,
    PrintClose = const_11,
    CopyClose = const_12,
    PrintCopyClose = const_13,
    Close = const_14,

    /// <summary>No buttons: the title bar close box dismisses the dialog.</summary>
    None = const_15,
}
