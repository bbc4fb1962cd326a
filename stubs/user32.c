/* Stand-in for Windows' user32.dll, which Mono on Linux lacks: the calls of
   PwLauncher.NativeMethods. There is no Windows desktop here for them to act on, so each does
   nothing and reports success. Built by start.sh: gcc -shared -fPIC -o libuser32.so user32.c */
int SetProcessDPIAware(void) { return 1; }
int SetForegroundWindow(void *window) { return 1; }
int ShowWindow(void *window, int command) { return 1; }
