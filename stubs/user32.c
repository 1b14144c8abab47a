/*
 * Stand-in for Windows' user32.dll, which Mono does not have: only the two calls that
 * GrayForm.GrayForm_MouseDown makes. There is no Windows window manager to hand a caption drag
 * to, so the calls succeed and do nothing. Built by AwgPlayer.csproj into libuser32.so beside
 * the program's .exe.
 */

int ReleaseCapture(void)
{
	return 1;
}

int SendMessage(void *hwnd, int wMsg, int wParam, int lParam)
{
	(void)hwnd;
	(void)wMsg;
	(void)wParam;
	(void)lParam;
	return 0;
}
