/* Stand-in for Windows' shell32.dll: these machines have no recycle bin.
   Built as libshell32.so, which Mono loads for DllImport("shell32.dll"). */
int SHEmptyRecycleBin(void *hwnd, const void *rootPath, unsigned int flags)
{
    (void)hwnd; (void)rootPath; (void)flags;
    return 0; /* S_OK */
}
