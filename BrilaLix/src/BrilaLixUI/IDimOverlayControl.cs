namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// A control shown over the dimmed main window.
    /// </summary>
    public interface IDimOverlayControl
    {
        bool Close();

        bool Show();

        bool IsCloseOnOverLayClick { get; set; }

        bool ShowControlInSeparateWindow { get; set; }
    }
}
