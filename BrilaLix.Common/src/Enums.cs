namespace BrilaLix.Common
{
    public enum ButtonColors
    {
        Blue,
        Red,
        White
    }

    public enum ApplicationState
    {
        Starting,
        Stopped,
        Booting,
        Running,
        Closing,
        Deleting
    }

    /// <summary>
    /// How well the machine meets the engine's needs; the two warning states ask before a new
    /// instance is created.
    /// </summary>
    public enum PerformanceState
    {
        Normal,
        Recommendation,
        Minimal
    }

    /// <summary>
    /// Reasons the agent gives for a failed instance creation.
    /// </summary>
    public enum MultiInstanceErrorCodesEnum
    {
        STRING_MULTI_INSTANCE_ERR_CLIENT_FAILED = 1
    }

    /// <summary>
    /// The engine's renderer, as stored in Guest\&lt;vm&gt;\GlRenderMode.
    /// </summary>
    public enum GLRenderMode
    {
        OpenGL = 1,
        DirectX = 4
    }
}
