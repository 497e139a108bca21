/*
 * Holds the chosen language as a CultureInfo, a flag for each of a few languages, and three
 * date-time format strings. nastavJazykID turns a numeric id into a culture name, passes it to
 * nastavjazyk to build the culture and fill the formats, and then raises the matching flag.
 * Choosing a language changes no thread, so nastavCulture must run afterwards to apply
 * zvolenyCulture, and dejCulture reads the thread's culture back.
 */
using System.Globalization;
using System.Threading;

namespace CommonCore {
    public static class CultureHelper {
        /// <summary>
        /// Only nastavJazykID sets these, and it clears them all first, so at most one is true; ids
        /// without a flag of their own leave every flag false.
        /// </summary>
        public static bool JeENG_US { get; private set; }
        public static bool JeDanstina { get; private set; }
        public static bool JeNemcina { get; private set; }
        public static bool JeCestina { get; private set; }
        public static bool JeENG_GB { get; private set; }

        /// <summary>
        /// Filled by nastavjazyk; for id 16 they are then replaced by the DATUM_*_US constants.
        /// </summary>
        public static string FormatCasu { get; private set; }
        public static string FormatCasu_Mili { get; private set; }
        public static string FormatCasu_Soubor { get; private set; }

        public const string DATUM_FORMAT = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// US forms put the month first and use a 12-hour clock (hh) with an AM/PM designator (tt).
        /// </summary>
        public const string DATUM_FORMAT_US = "MM/dd/yyyy hh:mm:ss tt";
        public const string DATUM_FORMAT_MILI = "dd.MM.yyyy HH:mm:ss.fff";
        public const string DATUM_FORMAT_MILI_US = "MM/dd/yyyy hh:mm:ss.fff tt";
        /// <summary>
        /// File-name forms put underscores where the others have dots, colons, slashes and spaces.
        /// </summary>
        public const string DATUM_FORMAT_SOUBOR = "dd_MM_yyyy__HH_mm_ss";
        public const string DATUM_FORMAT_SOUBOR_US = "MM_dd_yyyy__hh_mm_ss_tt";

        /// <summary>
        /// Null until nastavjazyk has run, so nastavCulture has nothing to apply unless it is given
        /// a culture.
        /// </summary>
        public static CultureInfo zvolenyCulture { get; set; }

        public static void nastavjazyk(string jazyk, string oddelovac) {
            // A CultureInfo built from a name is writable, so its decimal separator can be
            // overridden here. Every call passes ".", so cs-CZ formats 1.5 rather than its usual
            // 1,5. An unknown name throws CultureNotFoundException.
            zvolenyCulture = new CultureInfo(jazyk) { NumberFormat = { NumberDecimalSeparator = oddelovac } };
            FormatCasu = StringDecoder.Decode(-394688511);
            FormatCasu_Mili = StringDecoder.Decode(-394688469);
            FormatCasu_Soubor = StringDecoder.Decode(-394688439);
        }

        public static void nastavJazykID(int idJazyk) {
            JeENG_US = false;
            JeDanstina = false;
            JeNemcina = false;
            JeCestina = false;
            JeENG_GB = false;

            switch (idJazyk) {
                case 0:
                    nastavjazyk("cs-CZ", ".");
                    JeCestina = true;
                    break;
                case 1:
                    nastavjazyk("en-GB", ".");
                    JeENG_GB = true;
                    break;
                case 2:
                    nastavjazyk("de-DE", ".");
                    JeNemcina = true;
                    break;
                case 3:
                    nastavjazyk("es-ES", ".");
                    break;
                case 4:
                    nastavjazyk("fr-FR", ".");
                    break;
                case 5:
                    nastavjazyk("it-IT", ".");
                    break;
                case 6:
                    nastavjazyk("pl-PL", ".");
                    break;
                case 7:
                    nastavjazyk("ro-RO", ".");
                    break;
                case 8:
                    nastavjazyk("ru-RU", ".");
                    break;
                case 9:
                    nastavjazyk("hu-HU", ".");
                    break;
                case 10:
                    nastavjazyk("sk-SK", ".");
                    break;
                case 13:
                    nastavjazyk("sv-SE", ".");
                    break;
                case 14:
                    nastavjazyk("uk-UA", ".");
                    break;
                case 15:
                    nastavjazyk("th-TH", ".");
                    break;
                case 16:
                    nastavjazyk("en-US", ".");
                    JeENG_US = true;
                    // These must come after nastavjazyk, which would otherwise overwrite them with
                    // its own formats.
                    FormatCasu = DATUM_FORMAT_US;
                    FormatCasu_Mili = DATUM_FORMAT_MILI_US;
                    FormatCasu_Soubor = DATUM_FORMAT_SOUBOR_US;
                    break;
                case 17:
                    nastavjazyk("pt-PT", ".");
                    break;
                case 18:
                    nastavjazyk("da-DK", ".");
                    JeDanstina = true;
                    break;
                case 19:
                    nastavjazyk("ja-JP", ".");
                    break;
                case 20:
                    nastavjazyk("zh-CN", ".");
                    break;
                // These ids only clear the flags; the culture and formats keep their earlier
                // values.
                case 11: break;
                case 12: break;
                case 21: break;
                // Any other id, including negatives, falls back to en-GB.
                default:
                    nastavjazyk("en-GB", ".");
                    JeENG_GB = true;
                    break;
            }
        }

        public static void nastavCulture(CultureInfo kultura=null) {
            // An explicit argument wins over the stored choice; with neither, the thread is left
            // unchanged.
            var noveculture = kultura ?? zvolenyCulture;
            if (noveculture == null) return;
            // Only the calling thread changes; other threads keep their own cultures.
            Thread.CurrentThread.CurrentCulture = noveculture;
            Thread.CurrentThread.CurrentUICulture = noveculture;
        }

        public static CultureInfo dejCulture() {
            // This equals zvolenyCulture only after nastavCulture has applied it on this same
            // thread.
            return Thread.CurrentThread.CurrentCulture;
        }
    }
}
