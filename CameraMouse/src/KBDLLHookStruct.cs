/*
 * Declares the low-level keyboard hook type value and the struct layout for keyboard hook event
 * data.
 */
namespace CameraMouse
{
    public enum HookType : int
    {
        WH_KEYBOARD_LL = 13,
    }

    public struct KBDLLHookStruct
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public int dwExtraInfo;
    }
}
