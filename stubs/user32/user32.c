/* Stand-in for the one Windows user32 call that DwgViewerLink makes before each hand-off to the
 * viewer. There are no foreground-window rules to lift here, so it reports success.
 * Built as libuser32.so, where Mono's DllImport("user32.dll") finds it. */
int AllowSetForegroundWindow(int processId)
{
    (void)processId;
    return 1;
}
