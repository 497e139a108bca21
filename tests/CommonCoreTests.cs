/*
 * Checks how CultureHelper maps language ids to a culture and language flags and applies the
 * culture to the current thread, and how Ikony maps item types to icon numbers and names.
 * CultureHelper keeps its choice in static state, so each test first sets what it reads. The test
 * that changes the thread's cultures restores them afterwards.
 */
using System.Globalization;
using System.Threading;
using CommonCore;
using Xunit;

public class CommonCoreTests
{
    [Fact]
    public void ChosenLanguageIsAppliedToTheThread()
    {
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        try
        {
            CultureHelper.nastavJazykID(0);
            CultureHelper.nastavCulture();

            CultureInfo kultura = CultureHelper.dejCulture();
            Assert.Equal("cs-CZ", kultura.Name);
            // The chosen cs-CZ culture has a point as decimal separator, though .NET's usual cs-CZ
            // uses a comma.
            Assert.Equal(".", kultura.NumberFormat.NumberDecimalSeparator);
            // The choice goes into both the culture and the UI culture of the thread.
            Assert.Equal("cs-CZ", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.True(CultureHelper.JeCestina);
            Assert.False(CultureHelper.JeENG_GB);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = before;
            Thread.CurrentThread.CurrentUICulture = before;
        }
    }

    [Fact]
    public void UsEnglishGetsItsFlagAndTheUsTimeFormats()
    {
        CultureHelper.nastavJazykID(16);

        Assert.Equal("en-US", CultureHelper.zvolenyCulture.Name);
        Assert.True(CultureHelper.JeENG_US);
        // Id 16 sets the US formats for time, time with milliseconds and file names.
        Assert.Equal(CultureHelper.DATUM_FORMAT_US, CultureHelper.FormatCasu);
        Assert.Equal(CultureHelper.DATUM_FORMAT_MILI_US, CultureHelper.FormatCasu_Mili);
        Assert.Equal(CultureHelper.DATUM_FORMAT_SOUBOR_US, CultureHelper.FormatCasu_Soubor);
    }

    [Theory]
    [InlineData(18, "da-DK")]
    [InlineData(57, "en-GB")]
    public void LanguageIdChoosesCultureAndFlag(int idJazyk, string culture)
    {
        CultureHelper.nastavJazykID(idJazyk);

        Assert.Equal(culture, CultureHelper.zvolenyCulture.Name);
        Assert.Equal(".", CultureHelper.zvolenyCulture.NumberFormat.NumberDecimalSeparator);
        // Id 18 sets JeDanstina and id 57 sets JeENG_GB, never both.
        Assert.Equal(idJazyk == 18, CultureHelper.JeDanstina);
        Assert.Equal(idJazyk != 18, CultureHelper.JeENG_GB);
        Assert.False(CultureHelper.JeENG_US);
    }

    [Fact]
    public void IdElevenClearsTheFlagsAndKeepsTheCulture()
    {
        // Id 0 is chosen first, so the culture that must survive id 11 is known to be cs-CZ.
        CultureHelper.nastavJazykID(0);

        CultureHelper.nastavJazykID(11);

        Assert.Equal("cs-CZ", CultureHelper.zvolenyCulture.Name);
        Assert.False(CultureHelper.JeCestina || CultureHelper.JeENG_GB || CultureHelper.JeENG_US || CultureHelper.JeDanstina || CultureHelper.JeNemcina);
    }

    [Fact]
    public void NothingChosenLeavesTheThreadAlone()
    {
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        // With no culture chosen, nastavCulture must not touch the thread.
        CultureHelper.zvolenyCulture = null;

        CultureHelper.nastavCulture();

        Assert.Same(before, Thread.CurrentThread.CurrentCulture);
    }

    [Fact]
    public void ItemTypeGivesItsIconName()
    {
        Assert.Equal("Image52", Ikony.DejStringIkony(Ikony.DejTypIcony(15)));
    }

    [Fact]
    public void TypePastTheTableGivesImage99()
    {
        // Type 200 falls back to icon 99, whose name follows the Image prefix.
        Assert.Equal(99, Ikony.DejTypIcony(200));
        Assert.Equal("Image99", Ikony.DejStringIkony(99));
    }

    [Fact]
    public void ImageNumberWithoutANameGivesTheNotFoundText()
    {
        // Image 74 has no name and gives the not-found text.
        Assert.Equal("Nenalezeno", Ikony.DejStringIkony(74));
    }
}
