/*
 * Takes a language id from the first argument (default 0) and an item type from the second
 * (default 15), applies the culture, then prints its number format, the language flags, the time
 * format and the item's icon.
 */
using System;
using System.Globalization;
using CommonCore;

// Usage: [language id] [item type]; chooses the language, applies it and shows an item's icon.
int idJazyk = args.Length > 0 ? int.Parse(args[0]) : 0;
byte typ = args.Length > 1 ? byte.Parse(args[1]) : (byte)15;

// nastavJazykID only chooses the culture, and nastavCulture then applies it, so this order is
// needed.
CultureHelper.nastavJazykID(idJazyk);
CultureHelper.nastavCulture();

CultureInfo kultura = CultureHelper.dejCulture();
Console.WriteLine($"Culture: {kultura.Name}, decimal separator '{kultura.NumberFormat.NumberDecimalSeparator}', 1234.5 = {1234.5.ToString(kultura)}");
Console.WriteLine($"JeCestina={CultureHelper.JeCestina} JeENG_GB={CultureHelper.JeENG_GB} JeNemcina={CultureHelper.JeNemcina} JeDanstina={CultureHelper.JeDanstina} JeENG_US={CultureHelper.JeENG_US}");
Console.WriteLine($"FormatCasu: {CultureHelper.FormatCasu ?? "(none)"}");
byte ikona = Ikony.DejTypIcony(typ);
Console.WriteLine($"Item type {typ}: icon {ikona}, {Ikony.DejStringIkony(ikona)}");
