using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using IXSALIA.amt;
using Xunit;

namespace IXSALIA.Tests
{
    /// <summary>
    /// The SOL console's VT parser, fed as the SOL page feeds it.
    /// </summary>
    public class TerminalTests
    {
        /// <summary>
        /// The constructor builds the GDI+ colour brushes, which are not here on Linux; the parser draws nothing, so the
        /// screen is set up with the fields the constructor gives it.
        /// </summary>
        private static TerminalScreen Screen()
        {
            TerminalScreen ts = (TerminalScreen)RuntimeHelpers.GetUninitializedObject(typeof(TerminalScreen));
            ts.Screen = new char[2000];
            ts.ScreenFColor = new byte[2000];
            ts.ScreenBColor = new byte[2000];
            typeof(TerminalScreen).GetField("escNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ts, new int[32]);
            typeof(TerminalScreen).GetField("key", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ts, new object());
            typeof(TerminalScreen).GetField("_currentFColor", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ts, (byte)7);
            return ts;
        }

        [Fact]
        public void ColoursStayInTheSixteenColourPalette()
        {
            TerminalScreen ts = Screen();
            ts.ProcessTerminalData(Encoding.ASCII.GetBytes("\x1b[97;107mA\x1b[0m\x1b[98;108mB\x1b[99;109mC"));
            Assert.Equal(new byte[] { 15, 7, 7 }, ts.ScreenFColor[..3]);
            Assert.Equal(new byte[] { 15, 0, 0 }, ts.ScreenBColor[..3]);
        }
    }
}
