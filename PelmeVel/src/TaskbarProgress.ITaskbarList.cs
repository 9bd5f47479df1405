/*
 * Declares the Windows taskbar COM interface that TaskbarProgress uses to show progress on a
 * window's taskbar button.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static partial class TaskbarProgress
{
    /// <summary>
    /// Because the interface derives from IUnknown, its methods map to vtable slots in declaration
    /// order. Every method must stay in place, including unused ones, or calls land in the wrong
    /// slot. PreserveSig with a void return means a failure HRESULT raises no exception.
    /// </summary>
    [ComImport]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface ITaskbarList
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Initialize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void AddTab(IntPtr hwnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void DeleteTab(IntPtr hwnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void ActivateTab(IntPtr hwnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetActiveAlt(IntPtr hwnd);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void MarkFullscreen(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)]bool fFullscreen);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetState(IntPtr hwnd, ProgressState tbpFlags);
    }
}
