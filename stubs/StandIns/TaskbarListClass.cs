// Stand-in for TaskbarListClass, the Windows shell's taskbar COM object, which does not exist under
// Mono. It offers no ITaskbarList, so TaskbarProgress leaves the taskbar alone.
public class TaskbarListClass
{
}
