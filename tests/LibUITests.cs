/*
 * Checks three UI helpers by the exact strings and flags they return: command-line parsing into
 * AppStartUI.Param, byte-size formatting in Converter, and duration formatting in
 * TimeLogConverter.
 */
using MelsaRa.FileBackup.LibUI.Command;
using MelsaRa.FileBackup.LibUI.Logic;
using MelsaRa.FileBackup.LibUI.Support;
using System.Globalization;
using System.Threading;
using Xunit;

namespace MelsaRa.FileBackup.Tests
{
    public class LibUITests
    {
        [Fact]
        public void ParseParametersTakesLangAndBackgroundAndRefusesOthers()
        {
            var start = new AppStartUI();
            // Both switches are accepted together, and the language code after the equals sign is
            // stored as written.
            Assert.True(start.ParseParameters(new[] { "/lang=de-DE", "/background" }));
            Assert.Equal("de-DE", start.Param.LangCode);
            Assert.True(start.Param.StartInBackground);

            // An empty argument list is accepted.
            Assert.True(new AppStartUI().ParseParameters(new string[0]));
            var unknown = new AppStartUI();
            // The unknown switch makes parsing fail, yet the earlier language switch has already
            // been stored, as the next assertion shows.
            Assert.False(unknown.ParseParameters(new[] { "/lang=fr", "/minimized" }));
            Assert.Equal("fr", unknown.Param.LangCode);
            // A language switch with nothing after the equals sign is rejected.
            Assert.False(new AppStartUI().ParseParameters(new[] { "/lang=" }));
        }

        [Fact]
        public void ConvertBytesPicksTheUnit()
        {
            // The expected strings use comma thousands separators and dot decimals, so the
            // invariant culture must be set before formatting.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // 1023 is below 1024, so it stays in bytes with a grouped integer.
            Assert.Equal("1,023 B", Converter.ConvertBytes(1023));
            // 1536 / 1024 = 1.5, shown with one decimal by default.
            Assert.Equal("1.5 KB", Converter.ConvertBytes(1536));
            // The second argument raises the decimals to two: 2,097,152 bytes gives 2.00 MB.
            Assert.Equal("2.00 MB", Converter.ConvertBytes(2 * 1024 * 1024, 2));
            // 1 << 40 is 1024^4, exactly one TB.
            Assert.Equal("1.0 TB", Converter.ConvertBytes(1L << 40));
            Assert.Equal("1,234,567", Converter.PrettyNumberConverter(1234567));
        }

        [Fact]
        public void TimeStringPicksTheUnitAndCopesWithUnknownTimes()
        {
            Assert.Equal("0 s", TimeLogConverter.GetTimeString(0));
            // Fractions of a second are not shown.
            Assert.Equal("59 s", TimeLogConverter.GetTimeString(59.2));
            // 187 = 3 × 60 + 7, and the seconds are padded to two digits.
            Assert.Equal("3 min 07 s", TimeLogConverter.GetTimeString(187));
            // 7500 = 2 × 3600 + 300. At the hour scale only hours and zero-padded minutes are
            // shown.
            Assert.Equal("2 h 05 min", TimeLogConverter.GetTimeString(7500));
            // A time that cannot be computed shows as a dash.
            Assert.Equal("-", TimeLogConverter.GetTimeString(double.NaN));
        }
    }
}
