// Stands in for the Windows user32.dll calls of WinInput: a desktop with no window of the game,
// so no key ever reads as held.
extern "C" int GetAsyncKeyState(int vKey)
{
	return 0;
}
