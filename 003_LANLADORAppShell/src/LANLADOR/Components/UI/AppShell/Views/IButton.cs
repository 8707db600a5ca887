/*
 * Defines combinable corner bit flags and a button controller contract with down, up and clicked
 * calls.
 */
using System;

namespace LANLADOR.Components.UI.AppShell.Views
{
    [Flags]
    public enum Corners
    {
        None = 0x0,
        TopLeft = 0x1,
        TopRight = 0x2,
        BottomLeft = 0x4,
        BottomRight = 0x8,
        /// <summary>
        /// 0xF is 1|2|4|8, so All equals every corner set together.
        /// </summary>
        All = 0xF
    }

    public interface IButtonController
    {
        void Down();
        void Up();
        void Clicked();
    }
}
