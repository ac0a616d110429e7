namespace ControlLibrary
{
    /// <summary>
    /// Window message numbers shared by the windows.
    /// </summary>
    public static class Consts
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
    } // Consts
}
