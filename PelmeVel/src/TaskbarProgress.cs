using System;

internal static partial class TaskbarProgress
{
    /// <summary>
    /// This does nothing below Windows 6.1, or when the COM object lacks the interface and the
    /// as-cast left _taskbarList null.
    /// </summary>
    public static void SetProgressState(IntPtr windowHandle, ProgressState state) {
        if (_isSupported && _taskbarList != null) {
            _taskbarList.SetState(windowHandle, state);
        }
    }

    public static void SetProgressValue(IntPtr windowHandle, double progressValue, double progressMax) {
        if (_isSupported && _taskbarList != null) {
            // Fractions are truncated by the casts, so 42.7 of 100 becomes 42.
            _taskbarList.SetValue(windowHandle, (ulong)progressValue, (ulong)progressMax);
        }
    }

    private static readonly ITaskbarList _taskbarList = new TaskbarListClass() as ITaskbarList;

    private static readonly bool _isSupported = Environment.OSVersion.Version >= new Version(6, 1);

    /// <summary>
    /// Specifies the states of the progress indicator displayed on a taskbar button.
    /// </summary>
    public enum ProgressState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8,
    }
}
