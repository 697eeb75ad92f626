/*
 * Maps a WPF keyboard key plus a shift state to an X keysym value. The static uint fields hold
 * keysym numbers. KeyMaps pairs each keysym with an integer that FindXKey compares against a
 * System.Windows.Input.Key cast to uint, plus a shift flag. FindXKey scans KeyMaps in order and
 * returns the first keysym whose key code and shift flag both match, or 0 when none does. Letter
 * and digit keys appear once per shift state, so the same key yields a lowercase letter or digit
 * without shift and an uppercase letter or symbol with it.
 */
using Microsoft.Win32;
using System.Windows.Input;

namespace IXSALIA.raldezo
{
    public static class KeyMap
    {
        /// <summary>
        /// Keysyms for editing and control keys, in the 0xff00 range kept apart from the printable
        /// values further down. No keysym field is 0, so FindXKey's 0 result cannot be mistaken for
        /// a real key.
        /// </summary>
        public static uint XK_BackSpace = 0xff08;
        public static uint XK_Tab = 0xff09;
        public static uint XK_Linefeed = 0xff0a;
        public static uint XK_Clear = 0xff0b;
        public static uint XK_Return = 0xff0d;
        public static uint XK_Pause = 0xff13;
        public static uint XK_Scroll_Lock = 0xff14;
        public static uint XK_Sys_Req = 0xff15;
        public static uint XK_Escape = 0xff1b;
        public static uint XK_Delete = 0xffff;

        /// <summary>
        /// Modifier keysyms, where each left/right pair differs by one, e.g. Shift_L 0xffe1 and
        /// Shift_R 0xffe2.
        /// </summary>
        public static uint XK_Shift_L = 0xffe1;
        public static uint XK_Shift_R = 0xffe2;
        public static uint XK_Control_L = 0xffe3;
        public static uint XK_Control_R = 0xffe4;
        public static uint XK_Caps_Lock = 0xffe5;
        public static uint XK_Shift_Lock = 0xffe6;
        public static uint XK_Meta_L = 0xffe7;
        public static uint XK_Meta_R = 0xffe8;
        /// <summary>
        /// KeyMaps pairs XK_Alt_L with two key codes, 0x78 and 0x9C, each with and without shift,
        /// so both codes map to 0xffe9.
        /// </summary>
        public static uint XK_Alt_L = 0xffe9;
        public static uint XK_Alt_R = 0xffea;
        public static uint XK_Super_L = 0xffeb;
        public static uint XK_Super_R = 0xffec;
        public static uint XK_Hyper_L = 0xffed;
        public static uint XK_Hyper_R = 0xffee;

        /// <summary>
        /// Cursor keys run consecutively from Home 0xff50 to Begin 0xff58. XK_Prior/XK_Page_Up and
        /// XK_Next/XK_Page_Down are aliases with equal values, and KeyMaps uses the Page_ names.
        /// </summary>
        public static uint XK_Home = 0xff50;
        public static uint XK_Left = 0xff51;  /* Move left, left arrow */
        public static uint XK_Up = 0xff52;    /* Move up, up arrow */
        public static uint XK_Right = 0xff53; /* Move right, right arrow */
        public static uint XK_Down = 0xff54; /* Move down, down arrow */
        public static uint XK_Prior = 0xff55; /* Prior, previous */
        public static uint XK_Page_Up = 0xff55;
        public static uint XK_Next = 0xff56; /* Next */
        public static uint XK_Page_Down = 0xff56;
        public static uint XK_End = 0xff57; /* EOL */
        public static uint XK_Begin = 0xff58; /* BOL */

        /// <summary>
        /// KeyMaps pairs Select, Print, Execute, Insert, Help and Break only with shift false, so
        /// FindXKey returns 0 for these keys while shift is held.
        /// </summary>
        public static uint XK_Select = 0xff60; /* Select, mark */
        public static uint XK_Print = 0xff61;
        public static uint XK_Execute = 0xff62; /* Execute, run, do */
        public static uint XK_Insert = 0xff63; /* Insert, insert here */
        public static uint XK_Undo = 0xff65;   /* Undo, oops */
        public static uint XK_Redo = 0xff66;   /* redo, again */
        public static uint XK_Menu = 0xff67;
        public static uint XK_Find = 0xff68;   /* Find, search */
        public static uint XK_Cancel = 0xff69; /* Cancel, stop, abort, exit */
        public static uint XK_Help = 0xff6a;   /* Help */
        public static uint XK_Break = 0xff6b;
        public static uint XK_Mode_switch = 0xff7e; /* Character set switch */
        public static uint XK_script_switch = 0xff7e; /* Alias for mode_switch */
        public static uint XK_Num_Lock = 0xff7f;

        /// <summary>
        /// KP_Tab and KP_Enter sit 9 and 13 above KP_Space 0xff80, the same offsets that Tab 0xff09
        /// and Return 0xff0d have from 0xff00.
        /// </summary>
        public static uint XK_KP_Space = 0xff80;
        public static uint XK_KP_Tab = 0xff89;
        public static uint XK_KP_Enter = 0xff8d;

        /* XK_KP_F1, XK_KP_F2, XK_KP_F3, XK_KP_F4 = Function */
        public static uint XK_KP_F1 = 0xff91;
        /// <summary>
        /// KeyMaps gives KP_F1 to KP_F4 the same unshifted key codes as F1 to F4, which are listed
        /// earlier, so FindXKey returns the F1 to F4 keysyms for those codes.
        /// </summary>
        public static uint XK_KP_F2 = 0xff92;
        public static uint XK_KP_F3 = 0xff93;
        public static uint XK_KP_F4 = 0xff94;

        /* XK_KP_Home, XK_KP_Left, XK_KP_Up, XK_KP_Right, XK_KP_Down,
         * XK_KP_Prior, XK_KP_Page_Up, XK_KP_Next, XK_KP_Page_Down, XK_KP_End,
         * XK_KP_Begin, XK_KP_Insert, XK_KP_Delete = Function */
        public static uint XK_KP_Home = 0xff95;
        /// <summary>
        /// KP_Home through KP_Begin mirror the cursor block, each 0x45 above its counterpart, e.g.
        /// KP_Left 0xff96 = Left 0xff51 + 0x45. KP_Page_Up and KP_Page_Down alias KP_Prior and
        /// KP_Next.
        /// </summary>
        public static uint XK_KP_Left = 0xff96;
        public static uint XK_KP_Up = 0xff97;
        public static uint XK_KP_Right = 0xff98;
        public static uint XK_KP_Down = 0xff99;
        public static uint XK_KP_Prior = 0xff9a;
        public static uint XK_KP_Page_Up = 0xff9a;
        public static uint XK_KP_Next = 0xff9b;
        public static uint XK_KP_Page_Down = 0xff9b;
        public static uint XK_KP_End = 0xff9c;
        public static uint XK_KP_Begin = 0xff9d;
        public static uint XK_KP_Insert = 0xff9e;
        public static uint XK_KP_Delete = 0xff9f;

        /// <summary>
        /// Keypad operators 0xffaa to 0xffaf run in the same order as their KeyMaps codes 0x54 to
        /// 0x59, e.g. Multiply 0xffaa pairs with 0x54 and Divide 0xffaf with 0x59.
        /// </summary>
        public static uint XK_KP_Equal = 0xffbd;  /* Equals */
        public static uint XK_KP_Multiply = 0xffaa;
        public static uint XK_KP_Add = 0xffab;
        public static uint XK_KP_Separator = 0xffac;  /* Separator, often comma */
        public static uint XK_KP_Subtract = 0xffad;
        public static uint XK_KP_Decimal = 0xffae;
        public static uint XK_KP_Divide = 0xffaf;

        /// <summary>
        /// Keypad digits follow keysym = 0xffb0 + digit. Their KeyMaps codes 0x4A to 0x53 likewise
        /// count up, so KP_7 0xffb7 pairs with 0x4A + 7 = 0x51.
        /// </summary>
        public static uint XK_KP_0 = 0xffb0;
        public static uint XK_KP_1 = 0xffb1;
        public static uint XK_KP_2 = 0xffb2;
        public static uint XK_KP_3 = 0xffb3;
        public static uint XK_KP_4 = 0xffb4;
        public static uint XK_KP_5 = 0xffb5;
        public static uint XK_KP_6 = 0xffb6;
        public static uint XK_KP_7 = 0xffb7;
        public static uint XK_KP_8 = 0xffb8;
        public static uint XK_KP_9 = 0xffb9;

     
        /// <summary>
        /// F1 to F35 count up from 0xffbe. KeyMaps lists F1 to F24, unshifted only, with F(n) at
        /// code 0x59 + n, e.g. F10 is 0x63 and F24 is 0x71.
        /// </summary>
        public static uint XK_F1 = 0xffbe;
        public static uint XK_F2 = 0xffbf;
        public static uint XK_F3 = 0xffc0;
        public static uint XK_F4 = 0xffc1;
        public static uint XK_F5 = 0xffc2;
        public static uint XK_F6 = 0xffc3;
        public static uint XK_F7 = 0xffc4;
        public static uint XK_F8 = 0xffc5;
        public static uint XK_F9 = 0xffc6;
        public static uint XK_F10 = 0xffc7;
        public static uint XK_F11 = 0xffc8;
        /// <summary>
        /// Each L and R name aliases an F key's value: L1 to L10 match F11 to F20, and R1 to R15
        /// match F21 to F35. A returned number therefore cannot tell an alias from its F name.
        /// </summary>
        public static uint XK_L1 = 0xffc8;

        public static uint XK_F12 = 0xffc9;
        public static uint XK_L2 = 0xffc9;

        public static uint XK_F13 = 0xffca;
        public static uint XK_L3 = 0xffca;

        public static uint XK_F14 = 0xffcb;
        public static uint XK_L4 = 0xffcb;

        public static uint XK_F15 = 0xffcc;
        public static uint XK_L5 = 0xffcc;

        public static uint XK_F16 = 0xffcd;
        public static uint XK_L6 = 0xffcd;

        public static uint XK_F17 = 0xffce;
        public static uint XK_L7 = 0xffce;

        public static uint XK_F18 = 0xffcf;
        public static uint XK_L8 = 0xffcf;

        public static uint XK_F19 = 0xffd0;
        public static uint XK_L9 = 0xffd0;

        public static uint XK_F20 = 0xffd1;
        public static uint XK_L10 = 0xffd1;

        public static uint XK_F21 = 0xffd2;
        public static uint XK_R1 = 0xffd2;

        public static uint XK_F22 = 0xffd3;
        public static uint XK_R2 = 0xffd3;

        public static uint XK_F23 = 0xffd4;
        public static uint XK_R3 = 0xffd4;

        public static uint XK_F24 = 0xffd5;
        public static uint XK_R4 = 0xffd5;

        public static uint XK_F25 = 0xffd6;
        public static uint XK_R5 = 0xffd6;

        public static uint XK_F26 = 0xffd7;
        public static uint XK_R6 = 0xffd7;

        public static uint XK_F27 = 0xffd8;
        public static uint XK_R7 = 0xffd8;

        public static uint XK_F28 = 0xffd9;
        public static uint XK_R8 = 0xffd9;

        public static uint XK_F29 = 0xffda;
        public static uint XK_R9 = 0xffda;

        public static uint XK_F30 = 0xffdb;
        public static uint XK_R10 = 0xffdb;

        public static uint XK_F31 = 0xffdc;
        public static uint XK_R11 = 0xffdc;

        public static uint XK_F32 = 0xffdd;
        public static uint XK_R12 = 0xffdd;

        public static uint XK_F33 = 0xffde;
        public static uint XK_R13 = 0xffde;

        public static uint XK_F34 = 0xffdf;
        public static uint XK_R14 = 0xffdf;

        public static uint XK_F35 = 0xffe0;
        public static uint XK_R15 = 0xffe0;



        /// <summary>
        /// Printable keysyms equal their ASCII code points from 0x20 to 0x7e, e.g. XK_A is 0x41,
        /// the code of 'A'.
        /// </summary>
        public static uint XK_space = 0x020;
        public static uint XK_exclam = 0x021;
        public static uint XK_quotedbl = 0x022;
        public static uint XK_numbersign = 0x023;
        public static uint XK_dollar = 0x024;
        public static uint XK_percent = 0x025;
        public static uint XK_ampersand = 0x026;
        public static uint XK_apostrophe = 0x027;
        /// <summary>
        /// Same value as XK_apostrophe, 0x27. KeyMaps refers to it only through XK_apostrophe.
        /// </summary>
        public static uint XK_quoteright = 0x027; /* deprecated */
        public static uint XK_parenleft = 0x028;
        public static uint XK_parenright = 0x029;
        public static uint XK_asterisk = 0x02a;
        public static uint XK_plus = 0x02b;
        public static uint XK_comma = 0x02c;
        public static uint XK_minus = 0x02d;
        public static uint XK_period = 0x02e;
        public static uint XK_slash = 0x02f;
        /// <summary>
        /// In KeyMaps, the unshifted digit codes 0x22 to 0x2B are reused by shifted entries for
        /// symbols. For example, code 0x23 gives XK_1 0x31 without shift and XK_exclam 0x21 with
        /// it.
        /// </summary>
        public static uint XK_0 = 0x030;
        public static uint XK_1 = 0x031;
        public static uint XK_2 = 0x032;
        public static uint XK_3 = 0x033;
        public static uint XK_4 = 0x034;
        public static uint XK_5 = 0x035;
        public static uint XK_6 = 0x036;
        public static uint XK_7 = 0x037;
        public static uint XK_8 = 0x038;
        public static uint XK_9 = 0x039;
        public static uint XK_colon = 0x03a;
        public static uint XK_semicolon = 0x03b;
        public static uint XK_less = 0x03c;
        public static uint XK_equal = 0x03d;
        public static uint XK_greater = 0x03e;
        public static uint XK_question = 0x03f;
        public static uint XK_at = 0x040;
        /// <summary>
        /// Uppercase letters are what FindXKey returns when shift is set, since KeyMaps marks their
        /// rows true. 'A' and 'a' share key code 0x2C.
        /// </summary>
        public static uint XK_A = 0x041;
        public static uint XK_B = 0x042;
        public static uint XK_C = 0x043;
        public static uint XK_D = 0x044;
        public static uint XK_E = 0x045;
        public static uint XK_F = 0x046;
        public static uint XK_G = 0x047;
        public static uint XK_H = 0x048;
        public static uint XK_I = 0x049;
        public static uint XK_J = 0x04a;
        public static uint XK_K = 0x04b;
        public static uint XK_L = 0x04c;
        public static uint XK_M = 0x04d;
        public static uint XK_N = 0x04e;
        public static uint XK_O = 0x04f;
        public static uint XK_P = 0x050;
        public static uint XK_Q = 0x051;
        public static uint XK_R = 0x052;
        public static uint XK_S = 0x053;
        public static uint XK_T = 0x054;
        public static uint XK_U = 0x055;
        public static uint XK_V = 0x056;
        public static uint XK_W = 0x057;
        public static uint XK_X = 0x058;
        public static uint XK_Y = 0x059;
        public static uint XK_Z = 0x05a;
        public static uint XK_bracketleft = 0x05b;
        public static uint XK_backslash = 0x05c;
        public static uint XK_bracketright = 0x05d;
        public static uint XK_asciicircum = 0x05e;
        public static uint XK_underscore = 0x05f;
        public static uint XK_grave = 0x060;
        public static uint XK_quoteleft = 0x060;  /* deprecated */
        /// <summary>
        /// Lowercase letters are 0x20 above their uppercase forms, e.g. XK_a 0x61 = XK_A 0x41 +
        /// 0x20, and are returned when shift is false.
        /// </summary>
        public static uint XK_a = 0x061;
        public static uint XK_b = 0x062;
        public static uint XK_c = 0x063;
        public static uint XK_d = 0x064;
        public static uint XK_e = 0x065;
        public static uint XK_f = 0x066;
        public static uint XK_g = 0x067;
        public static uint XK_h = 0x068;
        public static uint XK_i = 0x069;
        public static uint XK_j = 0x06a;
        public static uint XK_k = 0x06b;
        public static uint XK_l = 0x06c;
        public static uint XK_m = 0x06d;
        public static uint XK_n = 0x06e;
        public static uint XK_o = 0x06f;
        public static uint XK_p = 0x070;
        public static uint XK_q = 0x071;
        public static uint XK_r = 0x072;
        public static uint XK_s = 0x073;
        public static uint XK_t = 0x074;
        public static uint XK_u = 0x075;
        public static uint XK_v = 0x076;
        public static uint XK_w = 0x077;
        public static uint XK_x = 0x078;
        public static uint XK_y = 0x079;
        public static uint XK_z = 0x07a;
        public static uint XK_braceleft = 0x07b;
        public static uint XK_bar = 0x07c;
        public static uint XK_braceright = 0x07d;
        public static uint XK_asciitilde = 0x07e;

        /// <summary>
        /// FindXKey reads this table from first to last. It must stay declared after every keysym
        /// field: static initializers run in textual order, so a field declared below it would
        /// still read 0 here. The first match wins, so a row whose code and shift equal an earlier
        /// row's is reached only if the earlier row moves, e.g. KP_Tab shares unshifted 0x03 with
        /// Tab, which is listed first. A key with only an unshifted row, like Caps_Lock 0x08,
        /// yields 0 when shift is set.
        /// </summary>
        public static vncKeyMapping_t[] KeyMaps = new vncKeyMapping_t[]
        {
            new vncKeyMapping_t(XK_BackSpace, 0x02),
            new vncKeyMapping_t(XK_BackSpace, 0x02, true),
            new vncKeyMapping_t(XK_Tab, 0x03),
            new vncKeyMapping_t(XK_Tab, 0x03, true),
            new vncKeyMapping_t(XK_Clear, 0x05),
            new vncKeyMapping_t(XK_Clear, 0x05, true),
            new vncKeyMapping_t(XK_Return, 0x06),
            new vncKeyMapping_t(XK_Return, 0x06, true),
            new vncKeyMapping_t(XK_Pause, 0x07),
            new vncKeyMapping_t(XK_Pause, 0x07, true),
            new vncKeyMapping_t(XK_Scroll_Lock, 0x73),
            new vncKeyMapping_t(XK_Scroll_Lock, 0x73, true),
            new vncKeyMapping_t(XK_Escape, 0x0D),
            new vncKeyMapping_t(XK_Escape, 0x0D, true),            

            new vncKeyMapping_t(XK_Shift_L, 0x74),
            new vncKeyMapping_t(XK_Shift_L, 0x74, true),
            new vncKeyMapping_t(XK_Shift_R, 0x75),
            new vncKeyMapping_t(XK_Shift_R, 0x75, true),
            new vncKeyMapping_t(XK_Control_L, 0x76),
            new vncKeyMapping_t(XK_Control_L, 0x76, true),
            new vncKeyMapping_t(XK_Control_R, 0x77),
            new vncKeyMapping_t(XK_Control_R, 0x77, true),
            new vncKeyMapping_t(XK_Alt_L, 0x78),
            new vncKeyMapping_t(XK_Alt_L, 0x78, true),
            new vncKeyMapping_t(XK_Alt_R, 0x79),
            new vncKeyMapping_t(XK_Alt_R, 0x79, true),
            new vncKeyMapping_t(XK_Caps_Lock, 0x08),
            new vncKeyMapping_t(XK_Alt_L, 0x9C),
            new vncKeyMapping_t(XK_Alt_L, 0x9C, true),

            new vncKeyMapping_t(XK_Super_L, 0x46),
            new vncKeyMapping_t(XK_Super_L, 0x46, true),
            new vncKeyMapping_t(XK_Super_R, 0x47),
            new vncKeyMapping_t(XK_Super_R, 0x47, true),
            new vncKeyMapping_t(XK_Menu, 0x48),
            new vncKeyMapping_t(XK_Menu, 0x48, true),


            new vncKeyMapping_t(XK_Home, 0x16),
            new vncKeyMapping_t(XK_Left, 0x17),
            new vncKeyMapping_t(XK_Up, 0x18),
            new vncKeyMapping_t(XK_Right, 0x19),
            new vncKeyMapping_t(XK_Down, 0x1A),
            new vncKeyMapping_t(XK_Page_Up, 0x13),
            new vncKeyMapping_t(XK_Page_Down, 0x14),
            new vncKeyMapping_t(XK_End, 0x15),
            new vncKeyMapping_t(XK_Home, 0x16, true),
            new vncKeyMapping_t(XK_Left, 0x17, true),
            new vncKeyMapping_t(XK_Up, 0x18, true),
            new vncKeyMapping_t(XK_Right, 0x19, true),
            new vncKeyMapping_t(XK_Down, 0x1A, true),
            new vncKeyMapping_t(XK_Page_Up, 0x13, true),
            new vncKeyMapping_t(XK_Page_Down, 0x14, true),
            new vncKeyMapping_t(XK_End, 0x15, true),

            new vncKeyMapping_t(XK_Select, 0x1B),

            new vncKeyMapping_t(XK_Print, 0x1C),
            new vncKeyMapping_t(XK_Execute, 0x1D),
            new vncKeyMapping_t(XK_Insert, 0x1F),
            new vncKeyMapping_t(XK_Delete, 0x20),
            new vncKeyMapping_t(XK_Help, 0x21),
            new vncKeyMapping_t(XK_Break, 0x01),
            new vncKeyMapping_t(XK_Num_Lock, 0x72),

            new vncKeyMapping_t(XK_F1, 0x5A),
            new vncKeyMapping_t(XK_F2, 0x5B),
            new vncKeyMapping_t(XK_F3, 0x5C),
            new vncKeyMapping_t(XK_F4, 0x5D),
            new vncKeyMapping_t(XK_F5, 0x5E),
            new vncKeyMapping_t(XK_F6, 0x5F),
            new vncKeyMapping_t(XK_F7, 0x60),
            new vncKeyMapping_t(XK_F8, 0x61),
            new vncKeyMapping_t(XK_F9, 0x62),
            new vncKeyMapping_t(XK_F10, 0x63),
            new vncKeyMapping_t(XK_F11, 0x64),
            new vncKeyMapping_t(XK_F12, 0x65),
            new vncKeyMapping_t(XK_F13, 0x66),
            new vncKeyMapping_t(XK_F14, 0x67),
            new vncKeyMapping_t(XK_F15, 0x68),
            new vncKeyMapping_t(XK_F16, 0x69),
            new vncKeyMapping_t(XK_F17, 0x6A),
            new vncKeyMapping_t(XK_F18, 0x6B),
            new vncKeyMapping_t(XK_F19, 0x6C),
            new vncKeyMapping_t(XK_F20, 0x6D),
            new vncKeyMapping_t(XK_F21, 0x6E),
            new vncKeyMapping_t(XK_F22, 0x6F),
            new vncKeyMapping_t(XK_F23, 0x70),
            new vncKeyMapping_t(XK_F24, 0x71),


            new vncKeyMapping_t(XK_KP_Tab, 0x03),
            new vncKeyMapping_t(XK_KP_Enter, 0x06),
            new vncKeyMapping_t(XK_KP_F1, 0x5A),
            new vncKeyMapping_t(XK_KP_F2, 0x5B),
            new vncKeyMapping_t(XK_KP_F3, 0x5C),
            new vncKeyMapping_t(XK_KP_F4, 0x5D),
            new vncKeyMapping_t(XK_KP_Home, 0x16),
            new vncKeyMapping_t(XK_KP_Left, 0x17),
            new vncKeyMapping_t(XK_KP_Up, 0x18),
            new vncKeyMapping_t(XK_KP_Right, 0x19),
            new vncKeyMapping_t(XK_KP_Down, 0x1A),
            new vncKeyMapping_t(XK_KP_End, 0x15),
            new vncKeyMapping_t(XK_KP_Page_Up, 0x13),
            new vncKeyMapping_t(XK_KP_Page_Down, 0x14),

            new vncKeyMapping_t(XK_KP_Begin, 0x05),
            new vncKeyMapping_t(XK_KP_Insert, 0x1F),
            new vncKeyMapping_t(XK_KP_Delete, 0x20),
            new vncKeyMapping_t(XK_KP_Multiply, 0x54),
            new vncKeyMapping_t(XK_KP_Add, 0x55),
            new vncKeyMapping_t(XK_KP_Separator, 0x56),
            new vncKeyMapping_t(XK_KP_Subtract, 0x57),
            new vncKeyMapping_t(XK_KP_Decimal, 0x58),
            new vncKeyMapping_t(XK_KP_Divide, 0x59),

            new vncKeyMapping_t(XK_KP_0, 0x4A),
            new vncKeyMapping_t(XK_KP_1, 0x4B),
            new vncKeyMapping_t(XK_KP_2, 0x4C),
            new vncKeyMapping_t(XK_KP_3, 0x4D),
            new vncKeyMapping_t(XK_KP_4, 0x4E),
            new vncKeyMapping_t(XK_KP_5, 0x4F),
            new vncKeyMapping_t(XK_KP_6, 0x50),
            new vncKeyMapping_t(XK_KP_7, 0x51),
            new vncKeyMapping_t(XK_KP_8, 0x52),
            new vncKeyMapping_t(XK_KP_9, 0x53),

            new vncKeyMapping_t(XK_space, 0x12, true),
            new vncKeyMapping_t(XK_space, 0x12, false),
            new vncKeyMapping_t(XK_exclam, 0x23, true),
            new vncKeyMapping_t(XK_quotedbl, 0x98, true),
            new vncKeyMapping_t(XK_numbersign, 0x25, true),
            new vncKeyMapping_t(XK_dollar, 0x26, true),
            new vncKeyMapping_t(XK_percent, 0x27, true),
            new vncKeyMapping_t(XK_ampersand, 0x29, true),
            new vncKeyMapping_t(XK_apostrophe, 0x98, false),
            new vncKeyMapping_t(XK_parenleft, 0x2B, true),
            new vncKeyMapping_t(XK_parenright, 0x22, true),
            new vncKeyMapping_t(XK_asterisk, 0x2A, true),
            new vncKeyMapping_t(XK_plus, 0x8D, true),
            new vncKeyMapping_t(XK_comma, 0x8E),
            new vncKeyMapping_t(XK_minus, 0x8F),
            new vncKeyMapping_t(XK_period, 0x90),
            new vncKeyMapping_t(XK_slash, 0x91),
            new vncKeyMapping_t(XK_0, 0x22),
            new vncKeyMapping_t(XK_1, 0x23),
            new vncKeyMapping_t(XK_2, 0x24),
            new vncKeyMapping_t(XK_3, 0x25),
            new vncKeyMapping_t(XK_4, 0x26),
            new vncKeyMapping_t(XK_5, 0x27),
            new vncKeyMapping_t(XK_6, 0x28),
            new vncKeyMapping_t(XK_7, 0x29),
            new vncKeyMapping_t(XK_8, 0x2A),
            new vncKeyMapping_t(XK_9, 0x2B),
            new vncKeyMapping_t(XK_colon, 0x8C, true),
            new vncKeyMapping_t(XK_semicolon, 0x8C),
            new vncKeyMapping_t(XK_less, 0x8E, true),
            new vncKeyMapping_t(XK_equal, 0x8D),
            new vncKeyMapping_t(XK_greater, 0x90, true),
            new vncKeyMapping_t(XK_question, 0x91, true),
            new vncKeyMapping_t(XK_at, 0x24, true),
            new vncKeyMapping_t(XK_A, 0x2C, true),
            new vncKeyMapping_t(XK_B, 0x2D, true),
            new vncKeyMapping_t(XK_C, 0x2E, true),
            new vncKeyMapping_t(XK_D, 0x2F, true),
            new vncKeyMapping_t(XK_E, 0x30, true),
            new vncKeyMapping_t(XK_F, 0x31, true),
            new vncKeyMapping_t(XK_G, 0x32, true),
            new vncKeyMapping_t(XK_H, 0x33, true),
            new vncKeyMapping_t(XK_I, 0x34, true),
            new vncKeyMapping_t(XK_J, 0x35, true),
            new vncKeyMapping_t(XK_K, 0x36, true),
            new vncKeyMapping_t(XK_L, 0x37, true),
            new vncKeyMapping_t(XK_M, 0x38, true),
            new vncKeyMapping_t(XK_N, 0x39, true),
            new vncKeyMapping_t(XK_O, 0x3A, true),
            new vncKeyMapping_t(XK_P, 0x3B, true),
            new vncKeyMapping_t(XK_Q, 0x3C, true),
            new vncKeyMapping_t(XK_R, 0x3D, true),
            new vncKeyMapping_t(XK_S, 0x3E, true),
            new vncKeyMapping_t(XK_T, 0x3F, true),
            new vncKeyMapping_t(XK_U, 0x40, true),
            new vncKeyMapping_t(XK_V, 0x41, true),
            new vncKeyMapping_t(XK_W, 0x42, true),
            new vncKeyMapping_t(XK_X, 0x43, true),
            new vncKeyMapping_t(XK_Y, 0x44, true),
            new vncKeyMapping_t(XK_Z, 0x45, true),
            new vncKeyMapping_t(XK_bracketleft, 0x95),
            new vncKeyMapping_t(XK_backslash, 0x96),
            new vncKeyMapping_t(XK_bracketright, 0x97),
            new vncKeyMapping_t(XK_asciicircum, 0x28, true),
            new vncKeyMapping_t(XK_underscore, 0x8F, true),
            new vncKeyMapping_t(XK_grave, 0x92),
            new vncKeyMapping_t(XK_a, 0x2C),
            new vncKeyMapping_t(XK_b, 0x2D),
            new vncKeyMapping_t(XK_c, 0x2E),
            new vncKeyMapping_t(XK_d, 0x2F),
            new vncKeyMapping_t(XK_e, 0x30),
            new vncKeyMapping_t(XK_f, 0x31),
            new vncKeyMapping_t(XK_g, 0x32),
            new vncKeyMapping_t(XK_h, 0x33),
            new vncKeyMapping_t(XK_i, 0x34),
            new vncKeyMapping_t(XK_j, 0x35),
            new vncKeyMapping_t(XK_k, 0x36),
            new vncKeyMapping_t(XK_l, 0x37),
            new vncKeyMapping_t(XK_m, 0x38),
            new vncKeyMapping_t(XK_n, 0x39),
            new vncKeyMapping_t(XK_o, 0x3A),
            new vncKeyMapping_t(XK_p, 0x3B),
            new vncKeyMapping_t(XK_q, 0x3C),
            new vncKeyMapping_t(XK_r, 0x3D),
            new vncKeyMapping_t(XK_s, 0x3E),
            new vncKeyMapping_t(XK_t, 0x3F),
            new vncKeyMapping_t(XK_u, 0x40),
            new vncKeyMapping_t(XK_v, 0x41),
            new vncKeyMapping_t(XK_w, 0x42),
            new vncKeyMapping_t(XK_x, 0x43),
            new vncKeyMapping_t(XK_y, 0x44),
            new vncKeyMapping_t(XK_z, 0x45),
            new vncKeyMapping_t(XK_braceleft, 0x95, true),
            new vncKeyMapping_t(XK_bar, 0x96, true),
            new vncKeyMapping_t(XK_braceright, 0x97, true),
            new vncKeyMapping_t(XK_asciitilde, 0x92, true),

        };

        /// <summary>
        /// One KeyMaps row: a keysym, a key code compared against a WPF Key cast to uint, and the
        /// shift state the row applies to. The fields are public and mutable, and FindXKey reads
        /// them directly.
        /// </summary>
        public class vncKeyMapping_t
        {
            public uint XCode;
            public uint WinCode;
            /// <summary>
            /// FindXKey compares this flag by equality, so a row with false never matches shifted
            /// input, and a row with true never matches unshifted input.
            /// </summary>
            public bool shift;
            /// <summary>
            /// The two-argument form leaves shift false, so the row matches only unshifted input.
            /// </summary>
            public vncKeyMapping_t(uint xCode, uint winCode)
            {
                XCode = xCode;
                WinCode = winCode;
                shift = false;
            }
            /// <summary>
            /// Used for rows that need shift held, or with false to state the unshifted case
            /// explicitly. XK_space has both rows, so space maps to 0x20 in either shift state.
            /// </summary>
            public vncKeyMapping_t(uint xCode, uint winCode, bool _shift)
            {
                XCode = xCode;
                WinCode = winCode;
                shift = _shift;
            }
        }

        /// <summary>
        /// Linear scan over KeyMaps, returning 0 when no row matches. Example: code 0x2C with shift
        /// false skips the earlier XK_A row, whose shift is true, and returns XK_a 0x61.
        /// </summary>
        public static uint FindXKey(Key inputKey, bool _shift)
        {
            foreach (vncKeyMapping_t keyMap in KeyMaps)
            {
                // Both the key code and the shift flag must be equal. inputKey is cast to uint so
                // it compares with WinCode as a number.
                if (keyMap.WinCode == (uint)inputKey && keyMap.shift == _shift)
                {
                    return keyMap.XCode;
                }
            }
            return 0;
        }
    }
}
