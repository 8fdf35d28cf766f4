namespace FormsHelper.Controls
{
    /// <summary>
    /// Where an AnimatedDialogBase is parked while closed. Right comes first, so
    /// default(HideDirection) is the same as the constructor's default.
    /// </summary>
    public enum HideDirection
    {
        Right,
        Left,
        Down,
        Bottom,
        DownToUp,
        Y,
        Random,
        None
    }
}
