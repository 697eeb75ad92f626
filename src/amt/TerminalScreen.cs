/*
 * Models an 80 by 25 character terminal screen that is fed raw bytes, and renders it to an image.
 * ProcessTerminalData passes each byte through the state machine in ProcessByte. Plain bytes go to
 * WriteChar, sequences of ESC, '[', decimal parameters and a final byte go to ProcessEscapeCode,
 * and ESC '[' ... '@' skips a counted run of bytes. The screen is three parallel 2000-element
 * arrays of characters and of foreground and background palette indices, addressed as x + 80 * y,
 * with the cursor in Termx and Termy. Changes to the screen hold key and raise OnUpdate inside
 * that lock, and RenderSOL takes the same lock to draw the arrays at most once per 100 ms.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IXSALIA.amt
{
    public class TerminalScreen
    {
        /// <summary>
        /// Parser state: 0 is plain text, 1 is just after ESC, 2 is reading '[' parameters and 3 is
        /// skipping the bytes of an '@' packet. It persists across ProcessTerminalData calls.
        /// </summary>
        private int _termstate;

        /// <summary>
        /// When set, writes and erases store the current foreground as the cell's background and
        /// vice versa, so reverse video is baked into the arrays rather than applied at render
        /// time.
        /// </summary>
        private bool _currentReverse;
        /// <summary>
        /// Palette index from 0 to 15 used for the background of newly written or erased cells; it
        /// starts at 0, black.
        /// </summary>
        private byte _currentBColor;

        /// <summary>
        /// Cursor column, kept from 0 to 79 by this code; it is public, so WriteChar clamps it
        /// again before writing.
        /// </summary>
        public int Termx;
        /// <summary>
        /// Cursor row, from 0 to 24.
        /// </summary>
        public int Termy;
        /// <summary>
        /// Sixteen-entry palette indexed by the color bytes. Entries 8 to 15 are the bright forms
        /// of 0 to 7, which the SGR handling relies on when it adds or subtracts 8.
        /// </summary>
        public SolidBrush[] Colors;

        /// <summary>
        /// Index of the parameter being read into escNumber, capped at 31.
        /// </summary>
        private int _escNumberPtr;

        /// <summary>
        /// Off by default; while it is off, bytes 0x80 to 0xFF are mapped through AsciiToUnicode
        /// instead of being decoded as UTF-8.
        /// </summary>
        private bool UTF8TerminalEmulation;
        /// <summary>
        /// Code point built so far from a UTF-8 sequence; as a 16-bit char it holds the results of
        /// one- to three-byte sequences.
        /// </summary>
        private char _utf8Accumulator;
        /// <summary>
        /// Number of UTF-8 continuation bytes still expected.
        /// </summary>
        private int _utf8AccumulatorCount;

        private byte[] _packetAccumulator;
        /// <summary>
        /// Counts the bytes consumed in state 3 against the length given in escNumber[1].
        /// </summary>
        private int _packetAccumulatorPtr;

        /// <summary>
        /// Characters by cell at index x + 80 * y; '\0' marks an empty cell, which is drawn as a
        /// space.
        /// </summary>
        public char[] Screen = new char[2000];
        public byte[] ScreenFColor = new byte[2000];
        public byte[] ScreenBColor = new byte[2000];

        public delegate void OnUpdateDelegate();
        public event OnUpdateDelegate OnUpdate;

        public int ByteCount = 2000;

        /// <summary>
        /// Lock shared by the screen-changing methods and RenderSOL so that a render never sees a
        /// half-applied change. Monitor locks are reentrant, so nested calls such as
        /// ProcessEscapeCode calling ClearScreen do not block.
        /// </summary>
        private object key = new object();

        /// <summary>
        /// Starts at 7, light gray, so text defaults to gray on black.
        /// </summary>
        private byte _currentFColor = 7;
        /// <summary>
        /// When true, running past column 79 also moves to the next row; when false, the cursor
        /// returns to column 0 of the same row.
        /// </summary>
        private bool _lineWrap = true;

        /// <summary>
        /// Up to 32 numeric parameters of the current sequence; parameters that are never given
        /// stay 0.
        /// </summary>
        private int[] escNumber = new int[32];

        /// <summary>
        /// Handlers run while key is held, after each written character and after the clearing and
        /// cursor-moving sequences.
        /// </summary>
        private void Fire_OnUpdate()
        {
            if (OnUpdate != null)
                OnUpdate();
        }

        private int TermCursorX
        {
            get { return Termx; }
        }


        private int TermCursorY
        {
            get { return Termy; }
        }


        /// <summary>
        /// Table for bytes 0x80 to 0xFF, indexed by the byte with its top bit cleared, so byte 0x80
        /// reads entry 0. Any index from 0 to 127 can be read, so the table needs 128 entries.
        /// </summary>
        private char[] AsciiToUnicode = new char[]{'Ç', 'ü', 'é',
           'â', 'ä', 'à', 'å', 'ç', 'ê', 'ë', 'è', 'ï', 'î',
           'ì', 'Ä', 'Å', 'É', 'æ', 'Æ', 'ô', 'ö', 'ò', 'û',
           'ù', 'ÿ', 'Ö', 'Ü', '¢', '£', '¥', '₧', 'ƒ', 'á',
           'í', 'ó', 'ú', 'ñ', 'Ñ', 'ª', 'Ú', '¿', '⌐', '¬',
           '½', '¼', '¡', '«', '»', '▓', '▒', '░', '│', '┤',
           '╡', '╢', '╖', '╕', '╣', '║', '╗', '╝', '╜', '╛',
           '┐', '└', '┴', '┬', '├', '─', '┼', '╞', '╟', '╚',
           '╔', '╩', '╦', '╠', '═', '╬', '╧', '╨', '╤', '╥',
           '╨', '╘', '╒', '╓', '╫', '╪', '┘', '┌', '█', '▄',
           '▋', '▐', '▀', 'α', 'ß', 'Γ', 'π', 'Σ', 'σ', 'µ',
           'τ', 'φ', 'θ', 'Ω', 'δ', '∞', 'ø', 'ε', '∏', '≡',
           '±', '≥', '≦', '⌠', '⌡', '÷', '≈', '°', '•', '·',
           '√', 'ⁿ', '²', '∎', '\xa0'
        };

        public TerminalScreen()
        {
            Setup();
        }

        /// <summary>
        /// Palette order follows the bits red 1, green 2, blue 4: index 1 is (187,0,0), 4 is
        /// (0,0,187) and 6 is (0,187,187). Indices 8 to 15 repeat the pattern with channel values
        /// of 85 and 255, so bold is index + 8.
        /// </summary>
        private void Setup()
        {
            Colors = new SolidBrush[16];
            Colors[0] = new SolidBrush(Color.FromArgb(0, 0, 0));
            Colors[1] = new SolidBrush(Color.FromArgb(187, 0, 0));
            Colors[2] = new SolidBrush(Color.FromArgb(0, 187, 0));
            Colors[3] = new SolidBrush(Color.FromArgb(187, 187, 0));
            Colors[4] = new SolidBrush(Color.FromArgb(0, 0, 187));
            Colors[5] = new SolidBrush(Color.FromArgb(187, 0, 187));
            Colors[6] = new SolidBrush(Color.FromArgb(0, 187, 187));
            Colors[7] = new SolidBrush(Color.FromArgb(187, 187, 187));
            Colors[8] = new SolidBrush(Color.FromArgb(85, 85, 85));
            Colors[9] = new SolidBrush(Color.FromArgb(255, 85, 85));
            Colors[10] = new SolidBrush(Color.FromArgb(85, 255, 85));
            Colors[11] = new SolidBrush(Color.FromArgb(255, 255, 85));
            Colors[12] = new SolidBrush(Color.FromArgb(85, 85, 255));
            Colors[13] = new SolidBrush(Color.FromArgb(255, 85, 255));
            Colors[14] = new SolidBrush(Color.FromArgb(85, 255, 255));
            Colors[15] = new SolidBrush(Color.FromArgb(255, 255, 255));
            ClearScreen();
        }

        /// <summary>
        /// Blanks every character, fills row 0 with the current colors and copies that row over all
        /// 25 rows, then homes the cursor. Reverse video is not applied here.
        /// </summary>
        public void ClearScreen()
        {
            lock (key)
            {
                Array.Clear(Screen, 0, 80 * 25);
                for (int i = 0; i < 80; ++i)
                {
                    ScreenFColor[i] = _currentFColor;
                    ScreenBColor[i] = _currentBColor;
                }

                for (int i = 0; i < 25; ++i)
                {
                    // For i = 0 the row is copied onto itself, which leaves it unchanged.
                    Array.Copy(ScreenFColor, 0, ScreenFColor, i * 80, 80);
                    Array.Copy(ScreenBColor, 0, ScreenBColor, i * 80, 80);
                }
                Termx = 0;
                Termy = 0;
                Fire_OnUpdate();
            }
        }

        /// <summary>
        /// Attributes are reset before clearing so the blanked cells get gray on black rather than
        /// the previous colors.
        /// </summary>
        public void ResetScreen()
        {
            _currentReverse = false;
            _currentBColor = 0;
            _currentFColor = 7;
            ClearScreen();
        }

        /// <summary>
        /// Each value is the final byte of a sequence, so ProcessByte can cast that byte straight
        /// to this enum. A byte with no matching case in ProcessEscapeCode is consumed with no
        /// effect.
        /// </summary>
        private enum EscCode
        {
            ClearScreen = 'J',
            MoveCursor = 'H',
            ScreenAttribs = 'm',
            KeyUp = 'A',
            KeyDown = 'B',
            KeyRight = 'C',
            KeyLeft = 'D',
            EraseLine = 'K',
            ResetDevice = 'c',
            EnableLineWrap = 'h',
            DisableLineWrap = 'l'
        }

        /// <summary>
        /// Called only from ProcessByte, which always passes at least one argument: a sequence with
        /// no digits, such as ESC[J, arrives as {0}.
        /// </summary>
        private void ProcessEscapeCode(EscCode code, int[] args)
        {
            lock (key)
            {
                switch (code)
                {
                    case EscCode.ResetDevice:
                        ResetScreen();
                        break;

                    case EscCode.ClearScreen:
                        // ESC[2J clears everything and homes the cursor; the value 2 matches none
                        // of the later tests, so control reaches the final break.
                        if (args.Length == 1 && args[0] == 2)
                        { // Clear screen
                            ClearScreen();
                        }

                        // ESC[J or ESC[0J erases from the cursor to the end of its row, then every
                        // row below.
                        if (args.Length == 0 || (args.Length == 1 && args[0] == 0))
                        { // Clear to End of screen
                            EraseCursorToEol();
                            for (int i = Termy + 1; i < 25; ++i)
                            {
                                EraseLine(i);
                            }
                            Fire_OnUpdate();
                            break;
                        }

                        // ESC[1J erases the row from column 0 up to, but not including, the cursor
                        // column, then every row above.
                        if (args.Length == 1 && args[0] == 1)
                        { // Clear from BOL to cursor.
                            EraseBolToCursor();
                            for (int i = 0; i < Termy; ++i)
                            {
                                EraseLine(i);
                            }
                            Fire_OnUpdate();
                            break;
                        }
                        break;

                    case EscCode.MoveCursor:
                        // Needs exactly two parameters, row then column, both 1-based. Example:
                        // ESC[5;10H sets Termy to 4 and Termx to 9. Zeros become 1, and
                        // ESC[30;100H is clamped to row 24, column 79. With one parameter the
                        // cursor is left where it is.
                        if (args.Length == 2)
                        {
                            if (args[0] < 1) args[0] = 1;
                            if (args[1] < 1) args[1] = 1;
                            Termy = Math.Min(args[0] - 1, 24);
                            Termx = Math.Min(args[1] - 1, 79);
                            Fire_OnUpdate();
                            break;
                        }
                        break;

                    case EscCode.ScreenAttribs:
                        // Parameters apply left to right. Example: ESC[1;31m turns 7 into 15; then
                        // 31 sets 1 and, since bold was on, adds 8 to give 9, bright red.
                        // Unrecognized values are skipped.
                        foreach (int attrib in args)
                        {
                            if (attrib == 0)
                            { // Clear Attribs
                                _currentBColor = 0;
                                _currentFColor = 7;
                                _currentReverse = false;
                                // Code 0 Does nothing but clear.
                            }
                            else if (attrib == 1)
                            { // Bold/Bright
                                if (_currentFColor < 8)
                                {
                                    _currentFColor += 8;
                                }
                            }
                            else if (attrib == 2 || attrib == 22)
                            {  // Faint/Normal
                                if (_currentFColor >= 8)
                                {
                                    _currentFColor -= 8;
                                }
                            }
                            else if (attrib == 7)
                            {  // Reverse
                                _currentReverse = true;
                            }
                            else if (attrib == 27)
                            { // Reverse Off
                                _currentReverse = false;
                            }
                            else if (attrib >= 30 && attrib <= 37)
                            { // Foreground
                                // Keeps brightness across a color change: the bold state is read
                                // before the new color overwrites it.
                                bool fgBold = _currentFColor >= 8;
                                _currentFColor = (byte)(attrib - 30);
                                if (fgBold && _currentFColor <= 8)
                                {
                                    _currentFColor += 8;
                                }
                            }
                            else if (attrib >= 40 && attrib <= 47)
                            { // Background
                                _currentBColor = (byte)(attrib - 40);
                            }
                            else if (attrib >= 90 && attrib <= 97)
                            { // Bright Foreground
                                // Codes 90 to 97 map to palette entries 8 to 15, so 90 - 82 = 8.
                                _currentFColor = (byte)(attrib - 82);
                            }
                            else if (attrib >= 100 && attrib <= 107)
                            { // Bright Background
                                // Codes 100 to 107 map to palette entries 8 to 15, so 100 - 92 =
                                // 8.
                                _currentBColor = (byte)(attrib - 92);
                            }
                        }
                        break;

                    case EscCode.EraseLine:
                        // ESC[K or ESC[0K erases from the cursor to the end of the row, ESC[1K
                        // erases from the row start to just before the cursor, and ESC[2K erases
                        // the whole row; other values do nothing.
                        if (args.Length == 0 || (args.Length == 1 && args[0] == 0))
                        {
                            if (args[0] == 0)
                            {
                                EraseCursorToEol();
                                Fire_OnUpdate();
                                break;
                            }
                        }
                        else if (args.Length == 1)
                        {
                            if (args[0] == 1)
                            {
                                EraseBolToCursor();
                                Fire_OnUpdate();
                                break;
                            }
                            else if (args[0] == 2)
                            {
                                EraseCursorLine();
                                Fire_OnUpdate();
                                break;
                            }
                        }
                        break;

                    // Parameters are ignored, so ESC[h and ESC[7h both turn wrapping on.
                    case EscCode.EnableLineWrap:
                        _lineWrap = true;
                        break;

                    case EscCode.DisableLineWrap:
                        _lineWrap = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Erases columns Termx to 79 of row Termy with the current colors, swapped when reverse is
        /// on; it relies on Termx being 0 to 79 and Termy 0 to 24.
        /// </summary>
        private void EraseCursorToEol()
        {
            if (!_currentReverse)
            {
                for (int i = Termx; i < 80; ++i)
                {
                    int j = i + Termy * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentFColor;
                    ScreenBColor[j] = _currentBColor;
                }
            }
            else
            {
                for (int i = Termx; i < 80; ++i)
                {
                    int j = i + Termy * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentBColor;
                    ScreenBColor[j] = _currentFColor;
                }
            }
        }

        /// <summary>
        /// Same as EraseCursorToEol but for columns 0 to Termx - 1, so the cell under the cursor is
        /// kept; at column 0 nothing is erased.
        /// </summary>
        private void EraseBolToCursor()
        {
            if (!_currentReverse)
            {
                for (int i = 0; i < Termx; ++i)
                {
                    int j = i + Termy * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentFColor;
                    ScreenBColor[j] = _currentBColor;
                }
            }
            else
            {
                for (int i = 0; i < Termx; ++i)
                {
                    int j = i + Termy * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentBColor;
                    ScreenBColor[j] = _currentFColor;
                }
            }
        }

        private void EraseCursorLine()
        {
            EraseLine(Termy);
        }

        /// <summary>
        /// linenumber must be from 0 to 24; all 80 cells of that row are blanked.
        /// </summary>
        private void EraseLine(int linenumber)
        {
            if (!_currentReverse)
            {
                for (int i = 0; i < 80; ++i)
                {
                    int j = i + linenumber * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentFColor;
                    ScreenBColor[j] = _currentBColor;
                }
            }
            else
            {
                for (int i = 0; i < 80; ++i)
                {
                    int j = i + linenumber * 80;
                    Screen[j] = '\0';
                    ScreenFColor[j] = _currentBColor;
                    ScreenBColor[j] = _currentFColor;
                }
            }
        }

        /// <summary>
        /// Parser state is kept between calls, so a sequence split across two packets is still
        /// decoded.
        /// </summary>
        public void ProcessTerminalData(byte[] data)
        {
            foreach (byte b in data)
            {
                ProcessByte(b);
            }
        }

        /// <summary>
        /// Example: ESC, '[', '1', ';', '3', '1', 'm' moves from state 0 to 1 to 2, collects the
        /// parameters {1, 31}, hands them to ProcessEscapeCode and returns to state 0.
        /// </summary>
        private void ProcessByte(byte b)
        {
            switch (_termstate)
            {
                case 0: // Normal Character
                    if (b == 0x1b)
                    {
                        _termstate = 1;
                        break;
                    }
                    else
                    {
                        WriteChar((char)b);
                        break;
                    }

                case 1: // Esc Sequence
                    if ((char)b == '[')
                    {
                        // Parameters are reset at each new sequence so values from the previous
                        // one cannot leak in.
                        _escNumberPtr = 0;
                        Array.Clear(escNumber, 0, 32);
                        _termstate = 2;
                        break;
                    }
                    else
                    {
                        // ESC followed by anything but '[' drops both bytes.
                        _termstate = 0;
                        break;
                    }

                case 2: // Esc Sequence #;#;#v
                    if (b >= '0' && b <= '9')
                    {
                        // Digits build the number in decimal: '1' then '2' gives 1, then 12.
                        escNumber[_escNumberPtr] *= 10;
                        escNumber[_escNumberPtr] += b - '0';
                        break;
                    }
                    else if (b == ';')
                    { // Advance to next parameter.
                        // Separators past the 32nd parameter stay on the last slot rather than
                        // running off the array.
                        if (_escNumberPtr < escNumber.Length - 1)
                        {
                            _escNumberPtr++;
                        }
                        break;
                    }
                    else if (b == 64) // @
                    { // @ signifies special packet.
                        // The second parameter is the packet length. Example: ESC[0;5@ skips
                        // exactly the next 5 bytes; a length of 0 or less skips none.
                        if (escNumber[1] <= 0)
                        { // Specifies no bytes.
                            _termstate = 0;
                            break;
                        }
                        else
                        { // Advance to byte receiving mode.
                            _packetAccumulatorPtr = 0;
                            _packetAccumulator = null;
                            _termstate = 3;
                            break;
                        }
                    }
                    else
                    {
                        // Process escape code.
                        int[] args = new int[_escNumberPtr + 1];
                        // args has _escNumberPtr + 1 entries, so it is never empty; ESC[m gives
                        // {0}, which resets the attributes.
                        Array.Copy(escNumber, args, _escNumberPtr + 1);
                        ProcessEscapeCode((EscCode)b, args);
                        _termstate = 0;
                        break;
                    }

                case 3: // Special Packet State
                    // Ends on the byte that brings the count to the length: for length 1 the first
                    // byte ends it, and for length 5 the fifth byte does, with the pointer at 4.
                    if (_packetAccumulatorPtr >= escNumber[1] - 1)
                    { // Packet was fully received.
                        _packetAccumulator = null;
                        _termstate = 0;
                        break;
                    }
                    _packetAccumulatorPtr++;
                    break;
            }
        }

        /// <summary>
        /// c holds a byte value from 0 to 255 passed by ProcessByte; a zero byte is ignored.
        /// </summary>
        private void WriteChar(char c)
        {
            lock (key)
            {
                if (c == 0) return;

                if (UTF8TerminalEmulation)
                {
                    bool noCharacter = true;
                    // The leading bits pick each byte's role: 0xxxxxxx is ASCII, 110xxxxx starts
                    // two bytes and 1110xxxx starts three, keeping the low 5 or 4 bits, and each
                    // 10xxxxxx shifts in 6 more. Example: E2 86 91 gives 2, then 2*64+6 = 134,
                    // then 134*64+17 = 8593, which is U+2191, the up arrow. A four-byte lead byte
                    // matches no branch and is dropped.
                    if ((c & 0x80) == 0x00)
                    {
                        _utf8Accumulator = c;
                        _utf8AccumulatorCount = 0;
                        noCharacter = false;
                    }
                    else if ((c & 0xe0) == 0xc0)
                    {
                        _utf8Accumulator = (char)(c & 0x1f);
                        _utf8AccumulatorCount = 1;
                        noCharacter = true;
                    }
                    else if ((c & 0xf0) == 0xe0)
                    {
                        _utf8Accumulator = (char)(c & 0x0f);
                        _utf8AccumulatorCount = 2;
                        noCharacter = true;
                    }
                    else if ((c & 0xc0) == 0x80)
                    {
                        if (_utf8AccumulatorCount > 0)
                        {
                            _utf8Accumulator <<= 6;
                            _utf8Accumulator += (char)(c & 0x3F);
                            _utf8AccumulatorCount--;
                            noCharacter = _utf8AccumulatorCount != 0;
                        }
                        else
                        {
                            // A continuation byte that arrives with no sequence in progress is
                            // dropped.
                            _utf8Accumulator = '\0';
                            _utf8AccumulatorCount = 0;
                            noCharacter = true;
                        }
                    }
                    if (noCharacter)
                        return;

                    c = _utf8Accumulator;
                }
                else if ((c & 0x80) != 0x00)
                {
                    c = AsciiToUnicode[(int)c & 0x7F];
                }

                // 0x18 and 0x19 are shown as arrows instead of being treated as control codes.
                switch ((int)c)
                {
                    case 0x18:
                        c = '↑';
                        break;
                    case 0x19:
                        c = '↓';
                        break;
                }
                // Termx and Termy are public, so a value set too high from outside is clamped to
                // the last column or row before any cell index is computed.
                if (Termx > 79 || Termy > 24)
                {
                    if (Termx > 79)
                    {
                        Termx = 79;
                    }
                    if (Termy > 24)
                    {
                        Termy = 24;
                    }
                }
                switch ((int)c)
                {
                    // Backspace moves left and blanks that cell; at column 0 it does nothing.
                    case 0x08:
                        if (Termx > 0)
                        {
                            Termx--;
                            Screen[Termx + 80 * Termy] = '\0';
                        }
                        break;
                    // Line feed moves down a row without changing the column. Past row 24 the rows
                    // scroll up by one, and the new bottom row is cleared to palette index 0 for
                    // both colors.
                    case 0x0A:
                        Termy++;
                        if (Termy == 25)
                        {
                            Array.Copy(Screen, 80, Screen, 0, 80 * 24);
                            Array.Copy(ScreenFColor, 80, ScreenFColor, 0, 80 * 24);
                            Array.Copy(ScreenBColor, 80, ScreenBColor, 0, 80 * 24);
                            Array.Clear(Screen, 80 * 24, 80);
                            Array.Clear(ScreenFColor, 80 * 24, 80);
                            Array.Clear(ScreenBColor, 80 * 24, 80);
                            Termy = 24;
                        }
                        break;
                    case 0x0D:
                        Termx = 0;
                        break;
                    // Any other character, including other control codes, is stored; RenderSOL
                    // draws codes below 31 as spaces.
                    default:
                        int ptr = Termx + 80 * Termy;
                        Screen[ptr] = c;
                        if (!_currentReverse)
                        {
                            ScreenFColor[ptr] = _currentFColor;
                            ScreenBColor[ptr] = _currentBColor;
                        }
                        else
                        {
                            ScreenFColor[ptr] = _currentBColor;
                            ScreenBColor[ptr] = _currentFColor;
                        }
                        Termx++;
                        // Past column 79 the cursor returns to column 0. With wrapping on it also
                        // moves down, and from row 24 it goes back to row 0 instead of scrolling.
                        if (Termx >= 80)
                        {
                            Termx = 0;
                            if (_lineWrap) Termy++;
                            if (Termy >= 25)
                            {
                                Termy = 0;
                            }
                        }
                        break;

                }
                Fire_OnUpdate();
            }
        }

        /// <summary>
        /// Time of the last drawn frame, used by the 100 ms throttle in RenderSOL.
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// Returns null when called within 100 ms of the last frame or when drawing throws, so
        /// callers must handle null. Each cell gets its background rectangle, then its character in
        /// the foreground brush, on an image of fontWidth * 80 by 22 * 25 pixels, which is 960 by
        /// 550 at the default width of 12. The lock is held throughout, so WriteChar waits while a
        /// frame is drawn.
        /// </summary>
        public BitmapImage RenderSOL()
        {
            DateTime now = DateTime.Now;
            if (now.Subtract(lastUpdate).TotalMilliseconds > 100)
            {
                lastUpdate = now;

                lock (key)
                {
                    Font fnt = new Font("Courier New", 12, System.Drawing.FontStyle.Bold);
                    Bitmap img = null;
                    Graphics gfx = null;

                    try
                    {
                        int fontWidth = 12;
                        int fontHeight = 22;
                        if (Environment.OSVersion.Version.Major == 6)
                        {
                            // With a width of 15 the image becomes 1200 by 550 pixels.
                            fontWidth = 15;
                        }
                        img = new Bitmap(fontWidth * 80, fontHeight * 25);
                        gfx = Graphics.FromImage(img);
                        for (int xx = 0; xx < 80; ++xx)
                        {
                            for (int yy = 0; yy < 25; ++yy)
                            {
                                int cp = yy * 80 + xx;
                                SolidBrush fc = Colors[ScreenFColor[cp]];
                                SolidBrush bc = Colors[ScreenBColor[cp]];
                                PointF ptx = new PointF(xx * fontWidth, yy * fontHeight);

                                gfx.FillRectangle(bc, xx * fontWidth, yy * fontHeight, fontWidth, fontHeight);
                                char chr = Screen[cp];
                                // Empty cells and control codes below 31 are drawn as spaces.
                                if (chr < 31) chr = ' ';
                                gfx.DrawString(chr.ToString(), fnt, fc, ptx);
                            }
                        }
                        gfx.Dispose();
                        return BitmapToBitmapImage(img);
                    }
                    catch (Exception)
                    {
                        // Just do nothing.
                    }
                    finally
                    {
                        if (gfx != null)
                            gfx.Dispose();
                        fnt.Dispose();
                        if (img != null)
                            img.Dispose();
                    }
                }
            }
            // Reached when the call is throttled or after a drawing error has been caught.
            return null;
        }
        /// <summary>
        /// Encodes the bitmap as PNG into memory and loads it with OnLoad caching, which reads the
        /// whole stream during EndInit, so the stream can be closed afterwards. This method takes
        /// ownership of bmp and disposes it, so the caller must not use it after the call.
        /// </summary>
        private static BitmapImage BitmapToBitmapImage(Bitmap bmp)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                memory.Close();
                bmp.Dispose();

                return bitmapImage;
            }
        }
    }
}
