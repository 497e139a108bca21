/*
 * Maps a numeric type to an icon number through the TypIcony table, and an icon number to an image
 * resource name. Callers chain the two: DejTypIcony(1) reads index 1 and gets 21, and
 * DejStringIkony(21) returns "Image21". Every member is static, so the class is used without
 * creating an instance.
 */
using System;

namespace CommonCore
{
    public class Ikony
    {
        public Ikony()
        {

        }

        /// <summary>
        /// The index is the type and the value is its icon number; every value here lies in 0–73, a
        /// range DejStringIkony turns into an image name.
        /// </summary>
        public static byte[] TypIcony = new byte[] 
        {
            0,21,4,3,4,20,4,7,8,3,20,21,21,4,21,52,4,52,35,2,
            0,0,0,0,0,0,5,21,19,42,9,10,11,12,13,14,15,5,6,21,
            21,21,21,33,7,16,17,15,54,11,9,10,11,11,16,10,9,11,
            9,60,28,29,30,31,32,34,50,54,11,12,27,49,11,12,15,
            15,15,12,17,11,39,40,40,39,51,51,40,13,65,50,43,55,
            61,18,61,64,18,18,18,18,53,4,53,3,4,3,0,18,52,4,52,
            0,52,4,52,0,61,52,4,0,52,4,0,18,68,69,69,70,72,4,0,
            73,4,0,72,4,0,72,4,0,4,63,52,4,0,18,71,18,18,18,6,43,
            18,50,5,4,50,15,73,4 
        };

        /// <summary>
        /// Numbers 0 through 73, and 99, become "Image" followed by the number. Any other value
        /// falls to the default and returns the sNenalezeno resource text, so the result is not
        /// always an image key.
        /// </summary>
        public static String DejStringIkony(Byte ikona) {
            switch (ikona) {
                case 0: return "Image0";
                case 1: return "Image1";
                case 2: return "Image2";
                case 3: return "Image3";
                case 4: return "Image4";
                case 5: return "Image5";
                case 6: return "Image6";
                case 7: return "Image7";
                case 8: return "Image8";
                case 9: return "Image9";
                case 10: return "Image10";
                case 11: return "Image11";
                case 12: return "Image12";
                case 13: return "Image13";
                case 14: return "Image14";
                case 15: return "Image15";
                case 16: return "Image16";
                case 17: return "Image17";
                case 18: return "Image18";
                case 19: return "Image19";
                case 20: return "Image20";
                case 21: return "Image21";
                case 22: return "Image22";
                case 23: return "Image23";
                case 24: return "Image24";
                case 25: return "Image25";
                case 26: return "Image26";
                case 27: return "Image27";
                case 28: return "Image28";
                case 29: return "Image29";
                case 30: return "Image30";
                case 31: return "Image31";
                case 32: return "Image32";
                case 33: return "Image33";
                case 34: return "Image34";
                case 35: return "Image35";
                case 36: return "Image36";
                case 37: return "Image37";
                case 38: return "Image38";
                case 39: return "Image39";
                case 40: return "Image40";
                case 41: return "Image41";
                case 42: return "Image42";
                case 43: return "Image43";
                case 44: return "Image44";
                case 45: return "Image45";
                case 46: return "Image46";
                case 47: return "Image47";
                case 48: return "Image48";
                case 49: return "Image49";
                case 50: return "Image50";
                case 51: return "Image51";
                case 52: return "Image52";
                case 53: return "Image53";
                case 54: return "Image54";
                case 55: return "Image55";
                case 56: return "Image56";
                case 57: return "Image57";
                case 58: return "Image58";
                case 59: return "Image59";
                case 60: return "Image60";
                case 61: return "Image61";
                case 62: return "Image62";
                case 63: return "Image63";
                case 64: return "Image64";
                case 65: return "Image65";
                case 66: return "Image66";
                case 67: return "Image67";
                case 68: return "Image68";
                case 69: return "Image69";
                case 70: return "Image70";
                case 71: return "Image71";
                case 72: return "Image72";
                case 73: return "Image73";
                case 99: return "Image99";
                // This text comes from the generated resource class, so it can differ with the UI
                // culture that nastavCulture sets.
                default: return CommonCore.Properties.Resources.sNenalezeno;
                    
            }
        }
        /// <summary>
        /// A Typ past the end of the table makes the indexer throw IndexOutOfRangeException, and
        /// the catch turns that into 99, which DejStringIkony maps to "Image99". Because Typ is a
        /// Byte it cannot be negative, so the index can only be out of range by being too large.
        /// </summary>
        public static Byte DejTypIcony(Byte Typ) {
            try {
                return Ikony.TypIcony[Typ];
            } catch {
                return 99;
            }
        }
    }
}
