/*
 * Gathers static helpers that turn the data of a TreeStructure and a set of fixed tables into
 * value-to-text pairs, DataTables and checkbox rows. Many helpers return a Dictionary<object,
 * string> that maps a stored value (an index, an enum value or a data object) to its text from
 * Resources, ResourceString or a fixed literal. The archive helpers work as a group. umiArchivovat
 * decides which quantities qualify for each TYP_DS kind, naplnDS builds DS_ITEM rows from the
 * flags those objects hold, and nastavBit writes a changed checkbox back to the matching flag on
 * the item's Tag. Shared state is limited to static tables: key lists, speed and protocol names,
 * value and label arrays, and four compressibility tables, which only DejVlastnostiKompresibility
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AHoHASP;
using Obvivo.Comms.Core;
using Obvivo.Comms.Core.Drivers.PelmelioII;
using Obvivo.Comms.Core.Enums;
using Obvivo.Comms.Core.DataFabric;
using Obvivo.Comms.Core.DataFabric.PARAM;
using System.IO;
using Obvivo.Comms.Core.Drivers.PelmelioII.ReadData;
using CommonCore.Properties;
using Obvivo.Comms.Core.Communication;
using System.Collections.ObjectModel;

namespace CommonCore
{
    public static partial class CommonParam
    {
        /// <summary>
        /// Holds firmware captions and values filled by dejInfoFW. The text_ fields are captions,
        /// fw_ and crc_ come from the parsed version strings, and the _key fields are set only when
        /// a factory key is present, so they stay null otherwise.
        /// </summary>
        public struct InfoFW
        {
            /// <summary>
            /// Captions built from resource words, one each for the application, loader and
            /// metrology firmware, plus the CRC caption.
            /// </summary>
            public string text_A;
            public string text_L;
            public string text_M;
            public string text_CRC;

            /// <summary>
            /// The second-to-last whitespace token of each version string with its final character
            /// removed.
            /// </summary>
            public string fw_A;
            public string fw_L;
            public string fw_M;

            /// <summary>
            /// The last whitespace token of each version string, taken as it is.
            /// </summary>
            public string crc_A;
            public string crc_L;
            public string crc_M;

            /// <summary>
            /// The first token and the second-to-last token joined by a space, with the final
            /// character dropped. Filled only under a factory key.
            /// </summary>
            public string fw_A_key;
            public string fw_L_key;
            public string fw_M_key;
        }

        /// <summary>
        /// Key types with their captions, returned by Dict_Klice when no factory key is detected.
        /// Dict_Klice hands out this same instance on every call, so a caller that edits the
        /// dictionary changes it for all later callers.
        /// </summary>
        private static Dictionary<object, string> seznamKlicu = new Dictionary<object, string>
        {
            {KeyManager.EnumKey.komercniKlic, Resources.s1_Tovavarni},
            {KeyManager.EnumKey.docasnyKlic, Resources.s1_Docasny},
            {KeyManager.EnumKey.admin, Resources.s1_Admin},
            {KeyManager.EnumKey.servisniKlic, Resources.s1_Servis},
            {KeyManager.EnumKey.karta_uzivatel1, Resources.s1_Uziv1},
            {KeyManager.EnumKey.karta_uzivatel2, Resources.s1_Uziv2},
            {KeyManager.EnumKey.karta_uzivatel3, Resources.s1_Uziv3},
        };

        /// <summary>
        /// Same entries as seznamKlicu plus a leading nezname entry shown as "---". Dict_Klice
        /// returns it only when HaspInfo reports a factory key.
        /// </summary>
        private static Dictionary<object, string> seznamKlicuTovarni = new Dictionary<object, string>
        {
            {KeyManager.EnumKey.nezname, "---"},
            {KeyManager.EnumKey.komercniKlic, Resources.s1_Tovavarni},
            {KeyManager.EnumKey.docasnyKlic, Resources.s1_Docasny},
            {KeyManager.EnumKey.admin, Resources.s1_Admin},
            {KeyManager.EnumKey.servisniKlic, Resources.s1_Servis},
            {KeyManager.EnumKey.karta_uzivatel1, Resources.s1_Uziv1},
            {KeyManager.EnumKey.karta_uzivatel2, Resources.s1_Uziv2},
            {KeyManager.EnumKey.karta_uzivatel3, Resources.s1_Uziv3}
        };
        

        /// <summary>
        /// Fixed order of TYPOKNA values. Passed as typ to Dict_ZobrazeniEnum, each value's byte
        /// cast indexes the display array, so that array must reach the largest numeric value here
        /// and not just have twelve entries.
        /// </summary>
        public static Obvivo.Comms.Core.Enums.TYPOKNA[] TxtPoleTypOknaHodiny_hodnoty =
            new Obvivo.Comms.Core.Enums.TYPOKNA[]
            {Obvivo.Comms.Core.Enums.TYPOKNA.OFF, Obvivo.Comms.Core.Enums.TYPOKNA.Periodic,
                Obvivo.Comms.Core.Enums.TYPOKNA.P, Obvivo.Comms.Core.Enums.TYPOKNA.PBy2,
                Obvivo.Comms.Core.Enums.TYPOKNA.PBy3, Obvivo.Comms.Core.Enums.TYPOKNA.PBy4,
                Obvivo.Comms.Core.Enums.TYPOKNA.PBy6, Obvivo.Comms.Core.Enums.TYPOKNA.PBy12,
                Obvivo.Comms.Core.Enums.TYPOKNA.D, Obvivo.Comms.Core.Enums.TYPOKNA.Db2,
                Obvivo.Comms.Core.Enums.TYPOKNA.Db3, Obvivo.Comms.Core.Enums.TYPOKNA.Db4};

        /// <summary>
        /// Baud rates as text. Dict_RychlostProgram uses each string as both key and label, so the
        /// stored value is the string itself, not a number.
        /// </summary>
        public static readonly List<string> SeznamRychlostiProgram = new List<string>
        {
            "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200"
        };

        /// <summary>
        /// Default protocol names in a fixed order. SeznamProtokoluProgram_RenamePelmelio replaces
        /// entry 0 in a copy per OEM, and every name here is one of the literals that
        /// selectProtocolFromString maps back to a PROTOCOLS value.
        /// </summary>
        public static readonly List<string> SeznamProtokoluProgram = new List<string>
        {
            "Pelmelio", "Pelmelio II/D", "Modbus binary RTU", "Modbus binary UDP", "Modbus ASCII", "Modbus TCP",
            "DLMS", "CDLMS", "IEC 1107"
        };

        /// <summary>
        /// Stored values paired by position with the seven labels of
        /// TxtPolebaseVolume_NumberOfDigit_zobrazeni. Value 0 goes with the default-maximum caption
        /// and 6 with "9999".
        /// </summary>
        public static int[] TxtPolebaseVolume_NumberOfDigit_hodnoty = new int[] {0, 6, 7, 8, 9, 10, 11};

        /// <summary>
        /// Eight stored values paired by position with TxtPoleCislaPred_zobrazeni. Both arrays must
        /// keep the same length for Dict_Zobrazeni_Hodnoty.
        /// </summary>
        public static int[] TxtPoleCislaPred_hodnoty = new int[] {0, 5, 6, 7, 8, 9, 10, 11};

        /// <summary>
        /// Stored values for the four labels of TxtPoleObjemyVystup_zobrazeni. Value 2 is absent,
        /// so the keys go 0, 1, 3, 4 rather than following the label index.
        /// </summary>
        public static int[] TxtPoleObjemyVystup_hodnoty = new int[] {0, 1, 3, 4};

        /// <summary>
        /// Filter labels with no value array. Used through an index-keyed dictionary, position 0
        /// would stand for "2[Hz]" and position 4 for "0.004[Hz]".
        /// </summary>
        public static string[] TxtPoleCitacFiltr_zobrazeni = new string[] {"2[Hz]", "1.3[Hz]", "0.4[Hz]", "0.04[Hz]", "0.004[Hz]"};

        /// <summary>
        /// Order in which Dict_TypModemu lists modem types. Each byte both indexes
        /// Constants.TxtPoleTypModemu and is cast to TYPMODEMU, so value 2 appears after 5 in the
        /// list while keeping its own enum value.
        /// </summary>
        public static byte[] TxtPoleTypyModemu_poradi = new byte[] {0, 1, 3, 4, 5, 2, 6 };

        /// <summary>
        /// Eleven rows of eight flags in constructor order, chosen by DejVlastnostiKompresibility
        /// with row number typNormy. In this table and the three below, row 1 has every flag false.
        /// </summary>
        private static VLASTNOSTI_KOMPRESIBILITY[] kompresibilitaTabulka0 = new VLASTNOSTI_KOMPRESIBILITY[] {
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(false, false, false, false, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false)
        };

        /// <summary>
        /// Same as kompresibilitaTabulka0 except that the sixth flag (stackSpalneTeploHodnota_) is
        /// false in rows 0, 3, 5, 7 and 8.
        /// </summary>
        private static VLASTNOSTI_KOMPRESIBILITY[] kompresibilitaTabulka1 = new VLASTNOSTI_KOMPRESIBILITY[] {
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(false, false, false, false, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, false, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, false, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, false, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, false, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, true, true, false, false)
        };

        /// <summary>
        /// The last two flags (vypocetEnergie_ and rsm3_) are false in every row. The second flag
        /// is true only in rows 3, 6 and 9, and row 0 sets only the first and third flags.
        /// </summary>
        private static VLASTNOSTI_KOMPRESIBILITY[] kompresibilitaTabulka2 = new VLASTNOSTI_KOMPRESIBILITY[] {
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(false, false, false, false, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, false, true, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false)
        };

        /// <summary>
        /// Equals kompresibilitaTabulka0 except that the second flag (stackSpalneTeploPodminky_) is
        /// cleared in all rows other than 6 and 9.
        /// </summary>
        private static VLASTNOSTI_KOMPRESIBILITY[] kompresibilitaTabulka3 = new VLASTNOSTI_KOMPRESIBILITY[] {
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, false, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(false, false, false, false, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, false, true, true, true, true),
            new VLASTNOSTI_KOMPRESIBILITY(true, true, true, true, false, false, false, false),
            new VLASTNOSTI_KOMPRESIBILITY(true, false, true, true, true, true, false, false)
        };

        /// <summary>
        /// The values match the positions in the list returned by dejStringKontrolaJadro: 0 holds
        /// the error text and 1 the warning text.
        /// </summary>
        public enum LIST_KONTROLA
        {
            ERR = 0,
            WAR = 1
        }

        /// <summary>
        /// Parses three version strings with Split(null), which splits on whitespace. For "APP
        /// 1.23; 4A5B" the tokens are APP, 1.23; and 4A5B, giving fw "1.23", crc "4A5B" and key
        /// text "APP 1.23". Each string needs at least two tokens and a non-empty second-to-last
        /// token, otherwise indexing or Remove throws.
        /// </summary>
        public static InfoFW dejInfoFW(TreeStructure treeStructure)
        {
            string[] poleAFW;
            string[] poleLFW;
            string[] poleMFW;

            poleAFW = treeStructure.ConstParam.VerzeAppFW.Split(null);
            poleLFW = treeStructure.ConstParam.VerzeLoaderFW.Split(null);
            poleMFW = treeStructure.ConstParam.VerzeMetrFW_E3.Split(null);

            // Starting from default leaves the three _key fields null when the factory-key branch
            // below is skipped.
            InfoFW info = default(InfoFW);
            info.text_A = Resources.sVerze + " " + Resources.sAplikacni;
            info.text_L = Resources.sVerze + " " + Resources.sLoader;
            info.text_M = Resources.sVerze + " " + Resources.sMetrologicky;
            info.text_CRC = Resources.sCRC;

            // Remove(Length - 1) drops only the final character of the second-to-last token, such
            // as the ";" in "1.23;".
            info.fw_A = poleAFW[poleAFW.Length - 2].Remove(poleAFW[poleAFW.Length - 2].Length - 1);
            info.fw_L = poleLFW[poleLFW.Length - 2].Remove(poleLFW[poleLFW.Length - 2].Length - 1);
            info.fw_M = poleMFW[poleMFW.Length - 2].Remove(poleMFW[poleMFW.Length - 2].Length - 1);

            info.crc_A = poleAFW[poleAFW.Length - 1];
            info.crc_L = poleLFW[poleLFW.Length - 1];
            info.crc_M = poleMFW[poleMFW.Length - 1];

            // The key texts are built only when HaspInfo exists and reports a factory key.
            // Otherwise callers see null in those fields.
            if (HASP.HaspInfo != null && HASP.HaspInfo.jeTovarniKlic)
            {
                // The joined text ends with the same character as the second-to-last token, so
                // dropping the last character here removes the same separator as fw_A does.
                info.fw_A_key = (poleAFW[0] + " " + poleAFW[poleAFW.Length - 2]).Remove(
                    (poleAFW[0] + " " + poleAFW[poleAFW.Length - 2]).Length - 1);
                info.fw_L_key = (poleLFW[0] + " " + poleLFW[poleLFW.Length - 2]).Remove(
                    (poleLFW[0] + " " + poleLFW[poleLFW.Length - 2]).Length - 1);
                info.fw_M_key = (poleMFW[0] + " " + poleMFW[poleMFW.Length - 2]).Remove(
                    (poleMFW[0] + " " + poleMFW[poleMFW.Length - 2]).Length - 1);
            }
            return info;
        }

        /// <summary>
        /// True for the two OEM values checked below and false for every other OEM.
        /// </summary>
        public static bool jePristrojOEM_Galrivan(TreeStructure treeStructure)
        {
            if (treeStructure.ConstParam.oem == OEM_Version.MIRINO_SELROVAN_GALRIVAN ||
                treeStructure.ConstParam.oem == OEM_Version.GALRIVAN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resource word for "for example" followed by a sample equation text.
        /// </summary>
        public static string napovedaRovnice()
        {
            return Resources.sNapriklad + " A2*0.5+4[mA]";
        }

        /// <summary>
        /// Takes the root node's text up to its first '(' and trims trailing spaces, so "Station 1
        /// (12)" becomes "Station 1". A null tree gives an empty string, and the tree must
        /// otherwise have at least one root node.
        /// </summary>
        public static string dejNazevSystemuBezAdresy(TreeStructure treeStructure)
        {
            string sNazev = string.Empty;
            if (treeStructure != null)
            {
                sNazev = treeStructure.Nodes[0].Text.Split('(')[0].TrimEnd();
                // For the serial numbers matched by jePotrebaFixMelrarexNazevSystemu, the resource
                // text sMelrarexParametry is cut out of the name.
                if (jePotrebaFixMelrarexNazevSystemu(treeStructure))
                {
                    sNazev = sNazev.Replace(Resources.sMelrarexParametry, string.Empty);
                }

                // The empty check comes after the removal, so a name made only of the removed text
                // also falls back to the not-found caption.
                if (sNazev == string.Empty)
                {
                    sNazev = Resources.sNenalezeno + " " + Resources.sVarianta;
                }
            }
            return sNazev;
        }

        /// <summary>
        /// Chooses between the two static key lists. Callers get the shared instance, not a copy.
        /// </summary>
        public static Dictionary<object, string> Dict_Klice()
        {
            if (HASP.HaspInfo != null && HASP.HaspInfo.jeTovarniKlic)
            {
                return seznamKlicuTovarni;
            }
            else
            {
                return seznamKlicu;
            }
        }

        /// <summary>
        /// Port selector for Dict_Rychlosti only. It is separate from
        /// Obvivo.Comms.Core.Enums.KOMUNIKACE, which Dict_Modemy compares against.
        /// </summary>
        public enum KOMUNIKACE
        {
            IR = 0,
            COM0_MODEM = 1,
            COM1 = 2,
            COM2 = 3,
        }

        /// <summary>
        /// Keys are indices into Constants.Rychlosti and labels are those entries as text. Index 0
        /// is never offered. With Umi_ELCOR3, COM1 and COM2 get every index from 1 and the other
        /// ports start at 3. Without it, every port starts at 3 and IR also stops below 7. With ten
        /// speeds, a non-ELCOR3 IR port gets keys 3, 4, 5 and 6.
        /// </summary>
        public static Dictionary<object, string> Dict_Rychlosti(TreeStructure treeStructure, KOMUNIKACE komunikace)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < Obvivo.Comms.Core.Constants.Rychlosti.Length; i++)
            {
                if (i == 0)
                {
                    continue;
                }
                string text = Obvivo.Comms.Core.Constants.Rychlosti[i].ToString(); ;

                // The ELCOR3 COM1 and COM2 case adds the index and continues, so the i > 2 branch
                // cannot add the same key a second time, which Dictionary.Add would reject.
                if (treeStructure.SystemData.Umi_ELCOR3)
                {
                    if (komunikace == KOMUNIKACE.COM1 || komunikace == KOMUNIKACE.COM2)
                    {
                        Temp.Add(i, text);
                        continue;
                    }
                }

                // The remaining cases all require an index above 2, so indices 1 and 2 appear only
                // for ELCOR3 COM1 and COM2.
                if (i > 2)
                {
                    if (treeStructure.SystemData.Umi_ELCOR3)
                    {
                        Temp.Add(i, text);
                        continue;
                    }
                    else
                    {
                        // Only IR is capped: it keeps indices 3 to 6, while COM0_MODEM, COM1 and
                        // COM2 on non-ELCOR3 devices keep every index from 3 up.
                        if (komunikace == KOMUNIKACE.IR)
                        {
                            if (i < 7)
                            {
                                Temp.Add(i, text);
                            }
                        }
                        else
                        {
                            Temp.Add(i, text);
                        }
                    }
                }
            }
            return Temp;
        }

        /// <summary>
        /// Key 0 is the "none" entry. Each quantity with Bit_Velicina follows in Cislo order under
        /// key Cislo + 1. Dictionary.Add throws if two quantities share a Cislo, or if key 3 is
        /// already taken when the extra comfort entry is added.
        /// </summary>
        public static Dictionary<object, string> Dict_Modemy(TreeStructure treeStructure, int typPoslednihoPortu)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            Temp.Add(0, Resources.sNeni);

            foreach (OBJEKTCISLODATA ob in
                treeStructure.ListOfVeliciny(x => x.Bit_Velicina).OrderBy(x => x.Cislo).ToList())
            {
                // The +1 offset keeps key 0 free for "none": a quantity with Cislo 0 is stored
                // under key 1.
                Temp.Add(ob.Cislo + 1, ob.Oznaceni);
            }

            // The extra entry is added only for the PE_250plusTypZ system type when the last port
            // is E3_COM1 or E3_COM2. The port decides whether the label names counter 1 or 2.
            if (treeStructure.SystemData.Typ == TYP.PE_250plusTypZ)
            {
                if (typPoslednihoPortu == (int) Obvivo.Comms.Core.Enums.KOMUNIKACE.E3_COM1 ||
                    typPoslednihoPortu == (int) Obvivo.Comms.Core.Enums.KOMUNIKACE.E3_COM2)
                {
                    if (typPoslednihoPortu == (int) Obvivo.Comms.Core.Enums.KOMUNIKACE.E3_COM1)
                    {
                        Temp.Add(3, Resources.sKomfort + " (" + Resources.sKomunikacni + " " + Resources.sCitac + " 1)");
                    }
                    else
                    {
                        Temp.Add(3, Resources.sKomfort + " (" + Resources.sKomunikacni + " " + Resources.sCitac + " 2)");
                    }
                }
            }
            return Temp;
        }

        /// <summary>
        /// Protocol choices keyed by the PROTOCOLS value as int. The first supported protocol shows
        /// the OEM name passed in, unless it is APP_PELMELIO_DLMS. Then it keeps its resource text.
        /// </summary>
        public static Dictionary<object, string> Dict_Protocol(TreeStructure treeStructure, string nazevPelmelioProtocol)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            // The order of SupportedProtocols decides which entry is first and can therefore take
            // the OEM name.
            List<PROTOCOLS> List = treeStructure.ConstParam.SupportedProtocols;

            for (int i = 0; i < List.Count; i++)
            {
                string text;
                if (i == 0 && List[0] != PROTOCOLS.APP_PELMELIO_DLMS)
                {
                    text = nazevPelmelioProtocol;
                }
                else
                {
                    // Other protocols use the resource key that Constants.TxtPoleProtokolu holds
                    // for that PROTOCOLS value.
                    text = ResourceString.GetString(Constants.TxtPoleProtokolu[List[i]]);
                }

                // Keys are stored as int, so a listed protocol that appears twice makes Add throw.
                Temp.Add(Convert.ToInt32(List[i]), text);
            }
            return Temp;
        }


        /// <summary>
        /// Each set bit i of sadaJazyku includes language i of Constants.TxtPoleJazykaPristroje,
        /// keyed by i. For sadaJazyku = 5 (binary 101), keys 0 and 2 are added. Bits beyond the
        /// array length are not read.
        /// </summary>
        public static Dictionary<object, string> Dict_Jazyk(int sadaJazyku)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < Constants.TxtPoleJazykaPristroje.Length; i++)
            {
                if ((sadaJazyku & (1 << i)) > 0)
                {
                    string text = ResourceString.GetString(Constants.TxtPoleJazykaPristroje[i]);
                    Temp.Add(i, text);
                }
            }
            return Temp;
        }

        /// <summary>
        /// Half-open range: (1, 4) yields keys 1, 2 and 3 with matching text, and min_od &gt;=
        /// max_do yields an empty dictionary.
        /// </summary>
        public static Dictionary<object, string> Dict_OD_DO(int min_od, int max_do)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = min_od; i < max_do; i++)
            {
                Temp.Add(i, i.ToString());
            }
            return Temp;
        }


        /// <summary>
        /// Starts at jakaJednotka and walks the UNIT values upward. It stops before RESERVE or at
        /// the first unit whose text is empty, so units after a gap are never listed. Keys are the
        /// UNIT values themselves.
        /// </summary>
        public static Dictionary<object, string> Dict_Jednotky(Obvivo.Comms.Core.Enums.UNIT jakaJednotka)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (Obvivo.Comms.Core.Enums.UNIT i = jakaJednotka; i < Obvivo.Comms.Core.Enums.UNIT.RESERVE; i++)
            {
                if (Obvivo.Comms.Core.ResourceString.GetJednotky(i) == string.Empty)
                {
                    break;
                }
                else
                {
                    string text = Obvivo.Comms.Core.ResourceString.GetJednotky(i);
                    Temp.Add(i, text);
                }
            }
            return Temp;
        }

        /// <summary>
        /// Keys are positions 0 to n-1. With core set, each entry is treated as a resource key and
        /// replaced by its ResourceString text.
        /// </summary>
        public static Dictionary<object, string> Dict_Zobrazeni(string[] poleZobrazeni, bool core = false)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < poleZobrazeni.Length; i++)
            {
                string text = core ? ResourceString.GetString(poleZobrazeni[i]) : poleZobrazeni[i];
                Temp.Add(i, text);
            }
            return Temp;
        }


        /// <summary>
        /// Keys are the TYPOKNA values, but each label comes from poleZobrazeni at the value's
        /// numeric byte, not at its position in typ. A value listed twice makes Add throw.
        /// </summary>
        public static Dictionary<object, string> Dict_ZobrazeniEnum(TYPOKNA[] typ, string[] poleZobrazeni, bool core = false)
        {
            Dictionary<object, string> temp = new Dictionary<object, string>();

            for (int i = 0; i < typ.Length; i++)
            {
                string text = core ? ResourceString.GetString(poleZobrazeni[(byte) typ[i]]) : poleZobrazeni[(byte) typ[i]];
                temp.Add(typ[i], text);
            }
            return temp;
        }


        /// <summary>
        /// Same OEM names as SeznamProtokoluProgram_RenamePelmelio. Any OEM not listed gets
        /// "Pelmelio".
        /// </summary>
        public static string dejNazevPelmelioProtokol(OEM_Version oem)
        {
            switch (oem)
            {
                case OEM_Version.MIVEVAN:
                    return @"Pelmelio";
                case OEM_Version.GALTEDOR:
                    return "PMKD ASCII";
                case OEM_Version.MIRINO_SELROVAN_GALRIVAN:
                    return "PELMELIO II/R";

                default:
                    return @"Pelmelio";
            }
        }

        /// <summary>
        /// Builds a two-column Param/Value table with ten rows in a fixed order. Each step adds a
        /// new row and then fills the last row by index, so the order of the blocks is the row
        /// order.
        /// </summary>
        public static DataTable SetDataTableFromRegistrGprsData(REGISTRACEGPRSDATA registrGprsData)
        {
            DataTable DT = new DataTable();
            DT.Columns.Add(new DataColumn("Param", typeof(string)));
            DT.Columns.Add(new DataColumn("Value", typeof(string)));

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sIdentifikaceStanice;
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.NazevStanice;

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sVyrobniCisloPristroje;
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.VyrobniCisloPristroje.ToString();

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sVerzeFW + " " + Resources.sModem + " ";
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.VerzeFWModem;

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sLokalniIP + " " + Resources.sPraveTed + " ";
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.LocalIP;

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sIdSim;
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.ID_SIM;

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sIdModem;
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.ID_Modem;

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sLastGSMpower;
            DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.SilaSignalu.ToString(string.Format("{0:#.0}", 1)) + @"[dB]";

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sModemBaterieKapacita;
            DT.Rows[DT.Rows.Count - 1]["Value"] =
                registrGprsData.BatCapacityModem.ToString(string.Format("{0:#.0}", 1)) + @"[%]";

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sModemBaterieNapeti;
            DT.Rows[DT.Rows.Count - 1]["Value"] =
                registrGprsData.BatVoltageModem.ToString(string.Format("{0:#.0}", 2)) + @"[V]";

            DT.Rows.Add(DT.NewRow());
            DT.Rows[DT.Rows.Count - 1]["Param"] = Resources.sPosledniChyba;
            // An error code of 0 shows an empty value. Otherwise the code and time are joined by a
            // comma, and a null LastErrTime leaves the text ending after the comma.
            if (registrGprsData.LastErr == 0)
                DT.Rows[DT.Rows.Count - 1]["Value"] = string.Empty;
            else
                DT.Rows[DT.Rows.Count - 1]["Value"] = registrGprsData.LastErr.ToString() + @",  " +
                                                      registrGprsData.LastErrTime?.ToString();

            return DT;
        }

        /// <summary>
        /// The flag picks which list becomes rows: errors when true, warnings when false. Each row
        /// carries the name, the current value text and the summed text. An empty list gives a
        /// table with columns and no rows.
        /// </summary>
        public static DataTable SetDataTableFromStatusStructure(StatusStructure statusStructure, bool errors)
        {
            DataTable DT = new DataTable();
            DT.Columns.Add(new DataColumn("State", typeof(string)));
            DT.Columns.Add(new DataColumn("ActualValue", typeof(string)));
            DT.Columns.Add(new DataColumn("CounterValue", typeof(string)));

            if (errors)
            {
                for (int i = 0; i < statusStructure.Errors.Count; i++)
                {
                    DT.Rows.Add(DT.NewRow());
                    DT.Rows[DT.Rows.Count - 1]["State"] = statusStructure.Errors[i].Name;
                    DT.Rows[DT.Rows.Count - 1]["ActualValue"] = statusStructure.Errors[i].ValueString;
                    DT.Rows[DT.Rows.Count - 1]["CounterValue"] = statusStructure.Errors[i].ValueStringSUM;
                }
            }
            else
            {
                for (int i = 0; i < statusStructure.Warnings.Count; i++)
                {
                    DT.Rows.Add(DT.NewRow());
                    DT.Rows[DT.Rows.Count - 1]["State"] = statusStructure.Warnings[i].Name;
                    DT.Rows[DT.Rows.Count - 1]["ActualValue"] = statusStructure.Warnings[i].ValueString;
                    DT.Rows[DT.Rows.Count - 1]["CounterValue"] = statusStructure.Warnings[i].ValueStringSUM;
                }
            }
            return DT;
        }

        /// <summary>
        /// One row per module from the hardware configuration, in list order. The link text depends
        /// on JePWR2 and the device type, so the same module can read differently on other devices.
        /// </summary>
        public static DataTable SetDataTableFromModules(TreeStructure treeStructure)
        {
            List<T_Module_Info> modulesInfo = treeStructure.ZarizeniHW.KonfiguraceModulu.Moduly;

            DataTable DT = new DataTable();
            DT.Columns.Add(new DataColumn("Link", typeof(string)));
            DT.Columns.Add(new DataColumn("Address", typeof(string)));
            DT.Columns.Add(new DataColumn("Module", typeof(string)));
            DT.Columns.Add(new DataColumn("SerialNumber", typeof(string)));
            DT.Columns.Add(new DataColumn("CustomerModification", typeof(string)));
            DT.Columns.Add(new DataColumn("PCBVersion", typeof(string)));
            DT.Columns.Add(new DataColumn("HWCode", typeof(string)));

            foreach (var item in modulesInfo)
            {
                DT.Rows.Add(DT.NewRow());
                DT.Rows[DT.Rows.Count - 1]["Link"] =
                    item.LinkaStr(treeStructure.ZarizeniHW.KonfiguraceModulu.JePWR2, treeStructure.ConstParam.Typ);
                DT.Rows[DT.Rows.Count - 1]["Address"] = item.AddressStr();
                DT.Rows[DT.Rows.Count - 1]["Module"] = item.modul.moduleName;
                // Formatted as four uppercase hex digits with a 0x prefix, for example 42 becomes
                // "0x002A". The module ID below is padded to six digits the same way.
                DT.Rows[DT.Rows.Count - 1]["SerialNumber"] = string.Format("0x{0:X4}", item.modul.serialNo);
                DT.Rows[DT.Rows.Count - 1]["CustomerModification"] = item.modul.customersMod;
                DT.Rows[DT.Rows.Count - 1]["PCBVersion"] = item.modul.PCBver;
                DT.Rows[DT.Rows.Count - 1]["HWCode"] = string.Format("0x{0:X6}", item.modul.moduleID);
            }
            return DT;
        }

        /// <summary>
        /// Selects an archive or flag kind for nastavBit, umiArchivovat and naplnDS. ZADNY never
        /// qualifies in umiArchivovat.
        /// </summary>
        public enum TYP_DS
        {
            ZADNY = 0,
            DATOVY = 1,
            DENNI = 2,
            MESICNI = 3,
            FAKTURACNI = 4,
            BINARNI = 5,
            EXTREMU = 6,
            OKAMZITE_HODNOTY = 7,
            ALARMY = 8,
            VOLAT_DISPECINK = 9,
            VYSTUPNI_SIGNALY = 10,
            METROLOGICKE_ON_OFF = 11,
            DATOVY_2 = 12
        }

        /// <summary>
        /// Writes stav into the flag that tlacitko selects, based on the runtime class of tag. The
        /// three checks are separate ifs, so an object matching more than one class gets each
        /// matching write. Kinds not handled for a class are ignored without error. These are the
        /// same flags naplnDS reads back into BoolCheckBox.
        /// </summary>
        public static void nastavBit(OBJEKTDATA tag, TYP_DS tlacitko, bool stav)
        {
            // System data handles only DATOVY and BINARNI, the two kinds for which naplnDS adds
            // the system row.
            if (tag is SYSTEMDATA)
            {
                switch (tlacitko)
                {
                    case TYP_DS.DATOVY:
                        ((SYSTEMDATA) tag).Bit_DatovyArchiv = stav;
                        break;

                    case TYP_DS.BINARNI:
                        ((SYSTEMDATA) tag).Bit_BinarniArchiv = stav;
                        break;
                }
            }
            
            // Device data handles the four kinds for which naplnDS adds device rows.
            if (tag is ZARIZENIDATA)
            {
                switch (tlacitko)
                {
                    case TYP_DS.DATOVY:
                        ((ZARIZENIDATA) tag).Bit_DatovyArchiv = stav;
                        break;

                    case TYP_DS.BINARNI:
                        ((ZARIZENIDATA) tag).Bit_BinarniArchiv = stav;
                        break;

                    case TYP_DS.ALARMY:
                        ((ZARIZENIDATA) tag).Bit_Alarm = stav;
                        break;

                    case TYP_DS.VOLAT_DISPECINK:
                        ((ZARIZENIDATA) tag).Bit_Volat = stav;
                        break;
                }
            }

            if (tag is VELICINADATA)
            {
                switch (tlacitko)
                {
                    case TYP_DS.DATOVY:
                        ((VELICINADATA) tag).Bit_ArchivDatovy = stav;
                        break;

                    case TYP_DS.DATOVY_2:
                        ((VELICINADATA) tag).Bit_ArchivDatovy2 = stav;
                        break;

                    case TYP_DS.DENNI:
                        ((VELICINADATA) tag).Bit_ArchivDenni = stav;
                        break;

                    case TYP_DS.MESICNI:
                        ((VELICINADATA) tag).Bit_ArchivMesicni = stav;
                        break;

                    case TYP_DS.FAKTURACNI:
                        ((VELICINADATA) tag).Bit_ArchivFakturacni = stav;
                        break;

                    case TYP_DS.BINARNI:
                        ((VELICINADATA) tag).Bit_ArchivBinarni = stav;
                        break;

                    case TYP_DS.EXTREMU:
                        ((VELICINADATA) tag).Bit_ArchivExtrem = stav;
                        break;

                    case TYP_DS.OKAMZITE_HODNOTY:
                        ((VELICINADATA) tag).Bit_Zobrazovat = stav;
                        break;

                    // The alarm and call bits live on three subclasses. A VELICINADATA of another
                    // subclass is left unchanged for ALARMY and VOLAT_DISPECINK.
                    case TYP_DS.ALARMY:
                        if (tag is VELICINABINDATA)
                        {
                            ((VELICINABINDATA) tag).Bit_Alarm = stav;
                        }
                        if (tag is SETPOINTDATA)
                        {
                            ((SETPOINTDATA) tag).Bit_Alarm = stav;
                        }
                        if (tag is DIAGNOSTIKADATA)
                        {
                            ((DIAGNOSTIKADATA) tag).Bit_Alarm = stav;
                        }
                        break;

                    case TYP_DS.VOLAT_DISPECINK:
                        if (tag is VELICINABINDATA)
                        {
                            ((VELICINABINDATA) tag).Bit_Volat = stav;
                        }
                        if (tag is SETPOINTDATA)
                        {
                            ((SETPOINTDATA) tag).Bit_Volat = stav;
                        }
                        if (tag is DIAGNOSTIKADATA)
                        {
                            ((DIAGNOSTIKADATA) tag).Bit_Volat = stav;
                        }
                        break;

                    case TYP_DS.VYSTUPNI_SIGNALY:
                        // The choice is made on the Typ value, not the class. The analog type
                        // writes Bit_VystupPovolen2 through an ANALOGDATA cast, and the two output
                        // types write Bit_VystupPovolen.
                        if (tag.Typ == TYP.REZIM_ANALOG_V_I_ANALOG)
                        {
                            ((ANALOGDATA) tag).Bit_VystupPovolen2 = stav;
                        }
                        if (((TYP) tag.Typ).In(TYP.VYSTUP_F1OUT, TYP.VYSTUP_F2OUT))
                        {
                            ((VELICINADATA) tag).Bit_VystupPovolen = stav;
                        }
                        break;

                    case TYP_DS.METROLOGICKE_ON_OFF:
                        ((VELICINADATA) tag).Bit_VelicinaMetrolog = stav;
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the display fields of a row from a quantity. BoolCheckBox is left for the caller,
        /// which reads the flag that belongs to the archive kind.
        /// </summary>
        public static void nastavMyItem(ref DS_ITEM item, OBJEKTCISLODATA velicina)
        {
            // The icon name comes from the quantity's type, and ".bmp" is appended to it.
            item.IconPath = Ikony.DejStringIkony(Ikony.DejTypIcony((byte)velicina.Typ)) + ".bmp";
            item.Mark = dejOznaceniKoncovka(velicina);
            item.Name = velicina.Nazev;
            item.VisAddr = dejVisualAdr(velicina);
            item.Tag = velicina;
        }

        /// <summary>
        /// Name and designation joined by a single space. Dict_Vazby uses this as the label for
        /// rows that carry a Tag.
        /// </summary>
        public static string dejNazevOznaceni(OBJEKTCISLODATA velicina)
        {
            return velicina.Nazev + " " + velicina.Oznaceni;
        }

        public static string dejOznaceniKoncovka(OBJEKTCISLODATA velicina)
        {
            return velicina.DejOznaceni(ZNACKY.OZNACENI);
        }

        /// <summary>
        /// Returns null for objects whose attributes say they have no value. Otherwise it returns
        /// the database ID, which requires the object to be a VELICINADATA for the cast.
        /// </summary>
        public static int? dejVisualAdr(OBJEKTDATA velicina)
        {
            int? vis = null;
            if (!velicina.Attrib.VelicinyBezHodnoty)
            {
                vis = ((VELICINADATA) velicina).IDVDatabazi;
            }
            return vis;
        }

        /// <summary>
        /// False for anything that is not a VELICINADATA, including null. Otherwise it returns the
        /// metrology bit.
        /// </summary>
        public static bool jeVelicinaMetrologicka(object tag)
        {
            if (tag is VELICINADATA)
            {
                if (((VELICINADATA) tag).Bit_VelicinaMetrolog)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false for objects without a parent or not at tree level 2. At level 2, a
        /// subsystem parent, or a metrological quantity whose type is outside the listed set, is
        /// gated by the key: without a metrology key, the result is the device's
        /// PrepinacMetrologicky switch. Every other level-2 case returns true.
        /// </summary>
        public static bool jeEnableNazevVelicna(OBJEKTDATA tag)
        {
            if (tag.Parent != null)
            {
                if (tag.OwnerTreeNodeStructure.Level == 2)
                {
                    if (tag.Parent.Attrib.JePodsystem ||
                        (jeVelicinaMetrologicka(tag) &&
                         !((TYP) tag.Typ).In(TYP.EXTERNITRC, TYP.VELICINADATABIN_OKAMZITY, TYP.CITAC_FAKTURACNI,
                             TYP.VSTUPNI_IMPULS, TYP.BINARNI_VSTUP, TYP.VELICINADATA_BCD_ABCD)))
                    {
                        // With a metrology key present this check is skipped and the method falls
                        // through to true, whatever the switch says.
                        if (!HASP.HaspInfo.jeMetrologickyKlic)
                        {
                            return tag.OwnerTreeStructure.ConstParam.PrepinacMetrologicky;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// naplnDS uses this test to leave devices of these hardware types out of its device rows.
        /// </summary>
        public static bool jeZarizeniTypHW_E3(OBJEKTDATA datovaTrida)
        {
            return ((TYP) datovaTrida.Typ).In(TYP.UNIVERSAL_COR, TYP.UNIVERSAL_ELCOR,
                TYP.UNIVERSAL_I_COR,
                TYP.UNIVERSAL_I_ELCOR3SR_FW12, TYP.PROGRAMOVY_KORETR_TLAKU_6) ? true : false;
        }

        /// <summary>
        /// Same form as jeZarizeniTypHW_E3, with the listed E2 hardware types.
        /// </summary>
        public static bool jeZarizeniTypHW_E2(OBJEKTDATA datovaTrida)
        {
            return ((TYP) datovaTrida.Typ).In(TYP.SUPERKOMBINATOR_3R, TYP.MIVEVAN_RTU, TYP.PE, TYP.PE_250plusTypZ_HW,
                TYP.PE_250plus,
                TYP.P250plus_I, TYP.P250plus_Q, TYP.P84i, TYP.PQ2, TYP.PQ3, TYP.PMKD_ASCII_HW) ? true : false;
        }

        /// <summary>
        /// Same form, applied to constant system data and its listed types.
        /// </summary>
        public static bool jeKosnt_E3(SYSTEMDATAKONST datovaTrida)
        {
            return ((TYP) datovaTrida.Typ).In(TYP.UNIVERSAL_I_COR_KONST, TYP.UNIVERSAL_I_ELCOR,
                TYP.UNIVERSAL_I_ELCOR3SR_FW12_KONST,
                TYP.UNIVERSAL_ELCOR_KONST, TYP.UNIVERSAL_COR_KONST) ? true : false;
        }

        /// <summary>
        /// Decides whether a quantity may appear for a given archive kind. naplnDS calls it before
        /// casting the object. Counter types CITAC_CR and CITAC_ODECET are split by Rozdil:
        /// PozitivniNegativni goes only to the daily archive, Pozitivni only to the monthly one,
        /// and any other Rozdil only to the two data archives. A CITAC_CR with Rozdil.Pozitivni
        /// returns false for DATOVY and DENNI and true for MESICNI.
        /// </summary>
        public static bool umiArchivovat(TYP_DS archiv, OBJEKTCISLODATA tag)
        {
            switch (archiv)
            {
                case TYP_DS.ZADNY:
                    return false;

                case TYP_DS.DATOVY:
                    if (archiv == TYP_DS.DATOVY && tag.Attrib.VelicinaProDatovyArchiv)
                    {
                        // Because || and && short-circuit, the CITACROZDILDATA cast runs only when
                        // Typ is CITAC_CR, so other classes never reach it.
                        if (tag.Typ != TYP.CITAC_CR || (tag.Typ == TYP.CITAC_CR &&
                                                        ((CITACROZDILDATA) tag).Rozdil != Rozdil.PozitivniNegativni &&
                                                        ((CITACROZDILDATA) tag).Rozdil != Rozdil.Pozitivni))
                        {
                            if (tag.Typ != TYP.CITAC_ODECET || (tag.Typ == TYP.CITAC_ODECET &&
                                                                ((CITACROZDILDATA) tag).Rozdil !=
                                                                Rozdil.PozitivniNegativni &&
                                                                ((CITACROZDILDATA) tag).Rozdil != Rozdil.Pozitivni))
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case TYP_DS.DATOVY_2:
                    // Same counter rule as DATOVY, but gated by the second data-archive attribute.
                    if (archiv == TYP_DS.DATOVY_2 && tag.Attrib.VelicinaProDatovyArchiv2)
                    {
                        if (tag.Typ != TYP.CITAC_CR || (tag.Typ == TYP.CITAC_CR &&
                                                        ((CITACROZDILDATA) tag).Rozdil != Rozdil.PozitivniNegativni &&
                                                        ((CITACROZDILDATA) tag).Rozdil != Rozdil.Pozitivni))
                        {
                            if (tag.Typ != TYP.CITAC_ODECET || (tag.Typ == TYP.CITAC_ODECET &&
                                                                ((CITACROZDILDATA) tag).Rozdil !=
                                                                Rozdil.PozitivniNegativni &&
                                                                ((CITACROZDILDATA) tag).Rozdil != Rozdil.Pozitivni))
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case TYP_DS.DENNI:
                    if (archiv == TYP_DS.DENNI && tag.Attrib.VelicinaProDenniArchiv)
                    {
                        // Daily archiving accepts counters only with Rozdil.PozitivniNegativni,
                        // the opposite of the data archives.
                        if (tag.Typ != TYP.CITAC_CR ||
                            (tag.Typ == TYP.CITAC_CR && ((CITACROZDILDATA) tag).Rozdil == Rozdil.PozitivniNegativni))
                        {
                            if (tag.Typ != TYP.CITAC_ODECET || (tag.Typ == TYP.CITAC_ODECET &&
                                                                ((CITACROZDILDATA) tag).Rozdil ==
                                                                Rozdil.PozitivniNegativni))
                            {
                                // Types other than the three BCD state types qualify at once. The
                                // BCD types qualify only when their HodDenSpotreba is not
                                // NeznaProfils, which needs the CITACSTATDATA cast.
                                if (tag.Typ != TYP.POLESTAV_BCD8 && tag.Typ != TYP.POLESTAV_BCD4 &&
                                    tag.Typ != TYP.POLESTAV_BCD2)
                                {
                                    return true;
                                }
                                if (((CITACSTATDATA) tag).HodDenSpotreba !=
                                    HodDenSpotreba.NeznaProfily)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    break;

                case TYP_DS.MESICNI:
                    if (archiv == TYP_DS.MESICNI && tag.Attrib.VelicinaProMesicniArchiv)
                    {
                        // Monthly archiving accepts counters only with Rozdil.Pozitivni.
                        if (tag.Typ != TYP.CITAC_CR ||
                            (tag.Typ == TYP.CITAC_CR && ((CITACROZDILDATA) tag).Rozdil == Rozdil.Pozitivni))
                        {
                            if (tag.Typ != TYP.CITAC_ODECET ||
                                (tag.Typ == TYP.CITAC_ODECET && ((CITACROZDILDATA) tag).Rozdil == Rozdil.Pozitivni))
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case TYP_DS.FAKTURACNI:
                    if (archiv == TYP_DS.FAKTURACNI && tag.Attrib.VelicinaProFakturacniArchiv)
                    {
                        return true;
                    }
                    break;

                case TYP_DS.BINARNI:
                    // Binary archiving needs a binary instant value or the binary remote-program
                    // type. The general attribute flag is not checked here.
                    if (archiv == TYP_DS.BINARNI && ((tag.Attrib.MajiBinarniOkamzitouHodnotu) ||
                                                     tag.Typ == TYP.PROGRAM_DALKOVEHO_PR_BINARNI))
                    {
                        return true;
                    }
                    break;

                case TYP_DS.EXTREMU:
                    if (archiv == TYP_DS.EXTREMU && tag.Attrib.VelicinaProExtremniArchiv)
                    {
                        return true;
                    }
                    break;

                case TYP_DS.OKAMZITE_HODNOTY:
                    if (archiv == TYP_DS.OKAMZITE_HODNOTY && tag.Attrib.MajiOkamzitouHodnotu)
                    {
                        return true;
                    }
                    break;

                case TYP_DS.ALARMY:
                    if (archiv == TYP_DS.ALARMY)
                    {
                        // Alarms accept binary-valued quantities, diagnostic classes and
                        // communicating devices, except the binary output type. VOLAT_DISPECINK
                        // below uses the same set but excludes PROGRAM_DALKOVEHO_PR instead.
                        if ((tag.Attrib.MajiBinarniOkamzitouHodnotu) || tag.Typ == TYP.DIAGNOSTIKA_TRIDA ||
                            tag.Attrib.KomunikujiciZarizeni)
                        {
                            if (tag.Typ != TYP.VELICINADATABIN_VYSTUP)
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case TYP_DS.VOLAT_DISPECINK:
                    if (archiv == TYP_DS.VOLAT_DISPECINK)
                    {
                        if ((tag.Attrib.MajiBinarniOkamzitouHodnotu) || tag.Typ == TYP.DIAGNOSTIKA_TRIDA ||
                            tag.Attrib.KomunikujiciZarizeni)
                        {
                            if (tag.Typ != TYP.PROGRAM_DALKOVEHO_PR)
                            {
                                return true;
                            }
                        }
                    }
                    break;

                case TYP_DS.VYSTUPNI_SIGNALY:
                    if (archiv == TYP_DS.VYSTUPNI_SIGNALY)
                    {
                        // Only the analog-mode type and the two frequency output types qualify,
                        // the same three that nastavBit handles for VYSTUPNI_SIGNALY.
                        if (((TYP) tag.Typ).In(TYP.REZIM_ANALOG_V_I_ANALOG, TYP.VYSTUP_F1OUT, TYP.VYSTUP_F2OUT))
                        {
                            return true;
                        }
                    }
                    break;

                case TYP_DS.METROLOGICKE_ON_OFF:
                    if (archiv == TYP_DS.METROLOGICKE_ON_OFF)
                    {
                        if (((TYP) tag.Typ).In(TYP.ROZDIL_PQ_MI, TYP.SOUCET_PQ_MAX, TYP.SOUCET_PQ_MIN,
                            TYP.SOUCET_PQ_MI,
                            TYP.SUMA_TLAKU_Q_MAX, TYP.SUMA_TLAKU_Q_MIN, TYP.SUMA_TLAKU_Q, TYP.MEZFAZOVE_NAPETI_12,
                            TYP.MEZFAZOVE_NAPETI_23, TYP.MEZFAZOVE_NAPETI_31, TYP.TLAK_MA, TYP.FAZOVE_NAPETI_1,
                            TYP.CITAC_CR, TYP.CITAC_ODECET, TYP.TLAK_P1, TYP.TLAK_P2,
                            TYP.VELICINADATA_TLAK_PSTLAKPA, TYP.VELICINADATA_TLAK_PPTLAKPA, TYP.VELICINADATA_TLAK_DIF))
                        {
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Builds the checkbox rows for one archive kind. Quantities come first in display order,
        /// and only those that pass umiArchivovat are added, with BoolCheckBox set from the flag
        /// for that kind. Then come device rows, and for DATOVY and BINARNI one system row last.
        /// With no root node, only quantity rows are returned.
        /// </summary>
        public static ObservableCollection<DS_ITEM> naplnDS(TreeStructure treeStructure, TYP_DS archiv)
        {
            ObservableCollection<DS_ITEM> list = new ObservableCollection<DS_ITEM>();
            foreach (OBJEKTCISLODATA ob in treeStructure.ListOfPoradiZobrazeni())
            {
                // archiv is fixed for the whole call, so at most one of these blocks adds a row
                // for a given object.
                if (archiv == TYP_DS.DATOVY && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    // The cast relies on umiArchivovat passing only VELICINADATA objects for this
                    // kind. Any other class would throw here.
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivDatovy;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.DATOVY_2 && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivDatovy2;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.EXTREMU && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivExtrem;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.FAKTURACNI && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivFakturacni;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.BINARNI && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivBinarni;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.DENNI && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivDenni;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.MESICNI && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_ArchivMesicni;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.OKAMZITE_HODNOTY && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = ((VELICINADATA) ob).Bit_Zobrazovat;
                    list.Add(temp);
                }

                if (archiv == TYP_DS.ALARMY && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    // Alarm and call flags sit on different subclasses, so they are read through
                    // helpers that dispatch by Typ instead of a single cast.
                    temp.BoolCheckBox = dejBoolAlarm(ob);
                    list.Add(temp);
                }

                if (archiv == TYP_DS.VOLAT_DISPECINK && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = dejBoolVolat(ob);
                    list.Add(temp);
                }

                if (archiv == TYP_DS.VYSTUPNI_SIGNALY && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    temp.BoolCheckBox = dejBoolVystup(ob);
                    list.Add(temp);
                }

                if (archiv == TYP_DS.METROLOGICKE_ON_OFF && umiArchivovat(archiv, ob))
                {
                    DS_ITEM temp = new DS_ITEM();
                    nastavMyItem(ref temp, ob);
                    // The checkbox shows the metrology bit itself, the flag that nastavBit sets
                    // for METROLOGICKE_ON_OFF.
                    temp.BoolCheckBox = jeVelicinaMetrologicka(ob);
                    list.Add(temp);
                }
            }

            // Device rows come from the direct children of the first root node. They are added
            // only for the four kinds that nastavBit handles on ZARIZENIDATA.
            if (treeStructure.Nodes.Count > 0)
            {
                for (int i = 0; i < treeStructure.Nodes[0].Nodes.Count; i++)
                {
                    if (archiv == TYP_DS.DATOVY || archiv == TYP_DS.BINARNI || archiv == TYP_DS.ALARMY ||
                        archiv == TYP_DS.VOLAT_DISPECINK)
                    {
                        // Only communicating devices that are not E3 hardware get a row. The cast
                        // to ZARIZENIDATA relies on the communicating attribute.
                        if ((treeStructure.Nodes[0].Nodes[i].Tag.Attrib.KomunikujiciZarizeni) &&
                            !jeZarizeniTypHW_E3(treeStructure.Nodes[0].Nodes[i].Tag))
                        {
                            ZARIZENIDATA data = (ZARIZENIDATA) treeStructure.Nodes[0].Nodes[i].Tag;
                            DS_ITEM temp = new DS_ITEM();
                            if (archiv == TYP_DS.DATOVY)
                            {
                                temp.BoolCheckBox = data.Bit_DatovyArchiv;
                            }
                            if (archiv == TYP_DS.BINARNI)
                            {
                                temp.BoolCheckBox = data.Bit_BinarniArchiv;
                            }
                            if (archiv == TYP_DS.ALARMY)
                            {
                                temp.BoolCheckBox = data.Bit_Alarm;
                            }
                            if (archiv == TYP_DS.VOLAT_DISPECINK)
                            {
                                temp.BoolCheckBox = data.Bit_Volat;
                            }
                            temp.IconPath = Ikony.DejStringIkony(Ikony.DejTypIcony((byte)treeStructure.Nodes[0].Nodes[i].Tag.Typ)) +
                                            ".bmp";
                            // Device and system rows show the sPokudChyba text in place of a
                            // designation and leave VisAddr null.
                            temp.Mark = Resources.sPokudChyba;
                            temp.Name = ((ZARIZENIDATA) treeStructure.Nodes[0].Nodes[i].Tag).Nazev;
                            temp.Tag = treeStructure.Nodes[0].Nodes[i].Tag;
                            list.Add(temp);
                        }
                    }
                }

                // The system row is added after all devices, so it is always the last row for
                // DATOVY and BINARNI.
                if (archiv == TYP_DS.DATOVY || archiv == TYP_DS.BINARNI)
                {
                    DS_ITEM temp = new DS_ITEM();
                    if (archiv == TYP_DS.DATOVY)
                    {
                        temp.BoolCheckBox = treeStructure.SystemData.Bit_DatovyArchiv;
                    }
                    if (archiv == TYP_DS.BINARNI)
                    {
                        temp.BoolCheckBox = treeStructure.SystemData.Bit_BinarniArchiv;
                    }
                    temp.IconPath = Ikony.DejStringIkony(Ikony.DejTypIcony((byte)treeStructure.SystemData.Typ)) + ".bmp";
                    temp.Mark = Resources.sPokudChyba;
                    temp.Name = treeStructure.SystemData.Nazev;
                    temp.Tag = treeStructure.SystemData;
                    list.Add(temp);
                }
            }
            return list;
        }

        /// <summary>
        /// Row model for naplnDS. Tag keeps the data object, so a changed BoolCheckBox can be
        /// written back with nastavBit(Tag, kind, value). The properties only store values and
        /// raise no change events.
        /// </summary>
        public class DS_ITEM
        {
            /// CheckBox
            private bool boolCheckBox;
            
            /// Text
            private string name;
            
            /// Text
            private string mark;

            /// Ikona
            private string iconPath;

            /// <summary>
            /// The quantity, device or system object whose flag the checkbox mirrors.
            /// </summary>
            private OBJEKTDATA tag;
            
            /// Id pro viz hodnoty
            private int? visAddr;

            public bool BoolCheckBox
            {
                get { return boolCheckBox; }
                set { boolCheckBox = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string Mark
            {
                get { return mark; }
                set { mark = value; }
            }

            public string IconPath
            {
                get { return iconPath; }
                set { iconPath = value; }
            }

            public OBJEKTDATA Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            public int? VisAddr
            {
                get { return visAddr; }
                set { visAddr = value; }
            }
        }

        /// <summary>
        /// Reads the alarm bit by Typ value: setpoints, the listed binary types and the diagnostic
        /// class each read their own subclass field. Any other type returns false. nastavBit
        /// chooses by runtime class instead, so both must agree for a row to round-trip.
        /// </summary>
        public static bool dejBoolAlarm(OBJEKTCISLODATA tag)
        {
            if (tag.Typ == TYP.SETPOINT)
            {
                return ((SETPOINTDATA) tag).Bit_Alarm;
            }

            if (((TYP) tag.Typ).In(TYP.VELICINADATABIN, TYP.VELICINADATABIN_IMPULS, TYP.VYSTUP_F2OUT,
                TYP.VELICINADATABIN_VYSTUP, TYP.PROGRAM_DALKOVEHO_PR, TYP.VELICINADATABIN_STAV, TYP.VELICINADATABIN_OKAMZITY))
            {
                return ((VELICINABINDATA) tag).Bit_Alarm;
            }
            return tag.Typ == TYP.DIAGNOSTIKA_TRIDA ? ((DIAGNOSTIKADATA) tag).Bit_Alarm : false;
        }

        /// <summary>
        /// Same dispatch as dejBoolAlarm, for the call flag.
        /// </summary>
        public static bool dejBoolVolat(OBJEKTCISLODATA tag)
        {
            if (tag.Typ == TYP.SETPOINT)
            {
                return ((SETPOINTDATA) tag).Bit_Volat;
            }

            if (((TYP) tag.Typ).In(TYP.VELICINADATABIN, TYP.VELICINADATABIN_IMPULS, TYP.VYSTUP_F2OUT,
                TYP.VELICINADATABIN_VYSTUP, TYP.PROGRAM_DALKOVEHO_PR, TYP.VELICINADATABIN_STAV, TYP.VELICINADATABIN_OKAMZITY))
            {
                return ((VELICINABINDATA) tag).Bit_Volat;
            }
            return tag.Typ == TYP.DIAGNOSTIKA_TRIDA ? ((DIAGNOSTIKADATA) tag).Bit_Volat : false;
        }

        /// <summary>
        /// Joins the current user's desktop folder with the file name. A rooted nazevSouboru makes
        /// Path.Combine return that path unchanged.
        /// </summary>
        public static string dejCestaPlocha(string nazevSouboru)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), nazevSouboru);
        }

        /// <summary>
        /// Works on a copy, so the static SeznamProtokoluProgram keeps its default names. Only
        /// entry 0 changes, and only for the three listed OEMs. Every other OEM keeps "Pelmelio".
        /// </summary>
        public static List<string> SeznamProtokoluProgram_RenamePelmelio(OEM_Version OEM_verze)
        {
            List<string> SeznamProtokoluDefault = new List<string>(SeznamProtokoluProgram);

            switch (OEM_verze)
            {
                case OEM_Version.MIVEVAN:
                    SeznamProtokoluDefault[0] = "Pelmelio";
                    break;

                case OEM_Version.GALTEDOR:
                    SeznamProtokoluDefault[0] = "PMKD ASCII";
                    break;

                case OEM_Version.MIRINO_SELROVAN_GALRIVAN:
                    SeznamProtokoluDefault[0] = "PELMELIO II/R";
                    break;
            }
            return SeznamProtokoluDefault;
        }


        /// <summary>
        /// Name strings serve as both key and label, so the chosen value is the text itself. A
        /// renamed first entry such as "PMKD ASCII" matches no literal in selectProtocolFromString
        /// and takes its APP_PELMELIO fallback, unless a resource text equals it.
        /// </summary>
        public static Dictionary<object, string> Dict_ProtokolProgram(OEM_Version OEM_verze)
        {
            List<string> List = SeznamProtokoluProgram_RenamePelmelio(OEM_verze);

            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < List.Count; i++)
            {
                Temp.Add(List[i], List[i]);
            }
            return Temp;
        }

        /// <summary>
        /// The keys are the baud-rate strings, not integers.
        /// </summary>
        public static Dictionary<object, string> Dict_RychlostProgram()
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < SeznamRychlostiProgram.Count; i++)
            {
                Temp.Add(SeznamRychlostiProgram[i], SeznamRychlostiProgram[i]);
            }
            return Temp;
        }
        
        /// <summary>
        /// Maps positions 0 to 3 to modem control bits. Any other index, including a negative one,
        /// gives Spina_Rele, the same as 0.
        /// </summary>
        public static BitControl_Modem dejMaskaModem(int index)
        {
            switch (index)
            {
                case 0: return BitControl_Modem.Spina_Rele;
                case 1: return BitControl_Modem.Deli_Baud_2;
                case 2: return BitControl_Modem.RES;
                case 3: return BitControl_Modem.RS485_two_wires;
                default: return BitControl_Modem.Spina_Rele;
            }
        }

        /// <summary>
        /// Clears both lists before Check, so messages from earlier runs are not kept. Each message
        /// is numbered from 1 and ends with a newline: two errors give "1: a" and "2: b" on
        /// separate lines. Errors are at position 0 and warnings at 1, and an empty list gives an
        /// empty string.
        /// </summary>
        public static List<string> dejStringKontrolaJadro(TreeStructure treeStructure)
        {
            List<string> seznam = new List<string>();

            string chyby = string.Empty;
            string varovani = string.Empty;
            treeStructure.ListChyb.Clear();
            treeStructure.ListWarning.Clear();
            treeStructure.Check();
            
            int temp = 0;
            int temp_war = 0;

            foreach (TreeErrorList.Chyba chyba in treeStructure.ListChyb.Chyby)
            {
                temp++;
                chyby = chyby + temp.ToString() + ": " + chyba.Message + Environment.NewLine;
            }
            foreach (TreeErrorList.Chyba chyba in treeStructure.ListWarning.Chyby)
            {
                temp_war++;
                varovani = varovani + temp_war.ToString() + ": " + chyba.Message + Environment.NewLine;
            }

            seznam.Add(chyby);
            seznam.Add(varovani);

            return seznam;
        }

        /// <summary>
        /// Labels for TxtPolebaseVolume_NumberOfDigit_hodnoty in the same order. Built on each call
        /// so the resource text follows the current culture.
        /// </summary>
        public static string[] TxtPolebaseVolume_NumberOfDigit_zobrazeni()
        {
            return new[] { Resources.sMaxVychozi, "9999", "99999", "99999000", "9999000", "999000", "99000" };
        }

        /// <summary>
        /// Eight labels that pair by position with TxtPoleCislaPred_hodnoty. "9999" appears twice,
        /// once for value 6 and once for value 7.
        /// </summary>
        public static string[] TxtPoleCislaPred_zobrazeni()
        {
            return new[] { Resources.sMaxVychozi, "1", "9999", "9999", "99999000", "9999000", "999000", "99000" };
        }

        /// <summary>
        /// Four labels for TxtPoleObjemyVystup_hodnoty. For the PMKD_ASCII system type, "/s" is
        /// added to the second label.
        /// </summary>
        public static string[] TxtPoleObjemyVystup_zobrazeni(TreeStructure treeStructure)
        {
            if (((TYP) treeStructure.SystemData.Typ) == TYP.PMKD_ASCII)
            {
                return new[] { Resources.sNF, Resources.sVF + "/s", Resources.sEnkoder, Resources.sIndexer2 + " " + Resources.sIndexer + " " };
            }
            return new[] { Resources.sNF, Resources.sVF, Resources.sEnkoder, Resources.sIndexer2 + " " + Resources.sIndexer + " " };
        }
        

        /// <summary>
        /// In each of these small arrays, the position of a label is the value it stands for when
        /// passed to Dict_Zobrazeni.
        /// </summary>
        public static string[] TxtPoleCasovacCinnost()
        {
            return new[] { Resources.sStop, Resources.sOpetovneSpusteni };
        }

        public static string[] TxtPoleKompres_zobrazeni()
        {
            return new[] { Resources.sKonstantniHodnota, Resources.sPocitana };
        }

        public static string[] TxtPoleAktivniUroven_zobrazeni()
        {
            return new[] { Resources.sZnamenkoMensi, Resources.sZnamenkoVetsi };
        }

        public static string[] TxtPoleModCas()
        {
            return new[] { Resources.sNeni, "UTC", "SSKAL" };
        }

        public static string[] TxtPoleParita()
        {
            return new[] { Resources.sNeni, Resources.sSuda, Resources.sLicha };
        }

        public static string[] TxtPoleCasovacMod()
        {
            return new[] { Resources.sCitac, ResourceString.GetString("TimeCounter_Mode_2") };
        }
        
        public static string[] TxtPoleCasovacSmer()
        {
            return new[] { Resources.sDolu, Resources.sNahoru };
        }
        
        public static string[] TxtPoleCasovac_Citani_i_Nulovani()
        {
            return new[] { Resources.sPasivni, Resources.sAktivni, Resources.sHrana_PA, Resources.sHrana_AP };
        }

        /// <summary>
        /// Ten labels whose positions become VOLANINA values in Dict_TxtPoleTypMapyVolaniModem, so
        /// the order must follow that enum's numbering.
        /// </summary>
        public static string[] TxtPoleTypMapyVolaniModem()
        {
            return new[] { Resources.sNeni, Resources.sMapaVolani + " 1", Resources.sMapaVolani + " 2", Resources.sModem +  " 1", Resources.sModem + " 2", 
                            Resources.sProgramovyPrikaz + " " + Resources.sProfil1, Resources.sProgramovyPrikaz + " " + Resources.sProfil2, Resources.sProgramovyPrikaz + " " + Resources.sProfil3, Resources.sProgramovyPrikaz + " " + Resources.sProfil4, Resources.sProgramovyPrikaz + " " + Resources.sProfil5};
        }

        /// <summary>
        /// Keys are the positions cast to VOLANINA, for example position 3 becomes (VOLANINA)3 with
        /// the first modem label.
        /// </summary>
        public static Dictionary<object, string> Dict_TxtPoleTypMapyVolaniModem(string[] poleZobrazeni)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < poleZobrazeni.Length; i++)
            {
                string text = poleZobrazeni[i];
                Temp.Add((VOLANINA)i, text);
            }
            return Temp;
        }

        /// <summary>
        /// Pairs values and labels by position. A shorter zobrazeni array throws, extra labels are
        /// ignored, and a repeated value makes Add throw. With TxtPoleObjemyVystup_hodnoty the keys
        /// are 0, 1, 3 and 4.
        /// </summary>
        public static Dictionary<object, string> Dict_Zobrazeni_Hodnoty(int[] hodnoty, string[] zobrazeni)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < hodnoty.Length; i++)
            {
                Temp.Add(hodnoty[i], zobrazeni[i]);
            }
            return Temp;
        }

        /// <summary>
        /// Walks TxtPoleTypyModemu_poradi in its order and keys each kept entry by its TYPMODEMU
        /// value.
        /// </summary>
        public static Dictionary<object, string> Dict_TypModemu(TreeStructure treeStructure)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < ((byte[]) TxtPoleTypyModemu_poradi).Length; i++)
            {
                bool Add = true;
                // The same byte indexes the text table and becomes the enum key, so the table must
                // be ordered by TYPMODEMU value.
                string Text = ResourceString.GetString(Constants.TxtPoleTypModemu[((byte[]) TxtPoleTypyModemu_poradi)[i]]);
                TYPMODEMU TypModemu = ((TYPMODEMU) ((byte[]) TxtPoleTypyModemu_poradi)[i]);
                
                // SoftwareDtrRing is never offered. NBIoT needs UmiNBIoT. CDMA and GPRS are hidden
                // for MIVEVAN_RTU_110.
                if (TypModemu == TYPMODEMU.SoftwareDtrRing)
                {
                    Add = false;
                }
                if (TypModemu == TYPMODEMU.NBIoT && !treeStructure.ConstParam.UmiNBIoT)
                {
                    Add = false;
                }

                if (TypModemu == TYPMODEMU.CDMA || TypModemu == TYPMODEMU.GPRS)
                {
                    if (treeStructure.SystemData.Typ == TYP.MIVEVAN_RTU_110)
                    {
                        Add = false;
                    }
                }
                
                if (Add)
                {
                    Temp.Add(TypModemu, Text);
                }
            }
            
            return Temp;
        }

        /// <summary>
        /// Items with a Tag are keyed by that object and labelled with name and designation, which
        /// requires the Tag to be an OBJEKTCISLODATA. Items without one get a fresh object as key,
        /// so every such item is kept but its key cannot be looked up again.
        /// </summary>
        public static Dictionary<object, string> Dict_Vazby(ListStructure list)
        {
            Dictionary<object, string> Temp = new Dictionary<object, string>();

            for (int i = 0; i < list.Items.Count; i++)
            {
                if (list.Items[i].Tag != null)
                {
                    Temp.Add(list.Items[i].Tag, dejNazevOznaceni((OBJEKTCISLODATA) list.Items[i].Tag));
                }
                else
                {
                    Temp.Add(new object(), list.Items[i].Text);
                }
            }
            return Temp;
        }

        /// <summary>
        /// Maps a protocol display name back to PROTOCOLS. Both the resource texts and the fixed
        /// English names are accepted. An unknown name falls back to APP_PELMELIO.
        /// </summary>
        public static PROTOCOLS selectProtocolFromString(string nazevProtokolu)
        {
            // A null or unmatched name keeps this starting value. The checks run in order and the
            // first match wins.
            var result = PROTOCOLS.APP_PELMELIO;
            if (nazevProtokolu == Resources.sPelmelioGaltedor || nazevProtokolu == "Pelmelio")
            {
                result = PROTOCOLS.APP_PELMELIO;
            }
            else if (nazevProtokolu == Resources.sPelmelioIIDGaltedor || nazevProtokolu == "Pelmelio II/D")
            {
                result = PROTOCOLS.APP_PELMELIO_II;
            }
            else if (nazevProtokolu == "Modbus binary RTU")
                result = PROTOCOLS.APP_MODBUS_RTU;
            else if (nazevProtokolu == "Modbus binary UDP")
                result = PROTOCOLS.APP_MODBUS_UDP;
            else if (nazevProtokolu == Resources.sModbusASCII || nazevProtokolu == "Modbus ASCII")
                result = PROTOCOLS.APP_MODBUS_ASCII;
            else if (nazevProtokolu == Resources.sModbusTCP || nazevProtokolu == "Modbus TCP")
                result = PROTOCOLS.APP_MODBUS_TCP;
            else if (nazevProtokolu == Resources.sDLMS || nazevProtokolu == "DLMS")
                result = PROTOCOLS.APP_DLMS;
            else if (nazevProtokolu == "CDLMS")
                result = PROTOCOLS.APP_CDLMS;
            else if (nazevProtokolu == "IEC 1107")
                result = PROTOCOLS.APP_IEC_1107;
            return result;
        }

        /// <summary>
        /// Five call types keyed by TYPOKNA, with labels taken from resource keys.
        /// </summary>
        public static Dictionary<object, string> Dict_TypVolani()
        {
            var result = new Dictionary<object, string>
            {
                {TYPOKNA.UDP, ResourceString.GetString("TypeOfCall_UDP")},
                {TYPOKNA.GSMCSD, ResourceString.GetString("TypeOfCall_GSM_CSD")},
                {TYPOKNA.PSTN, ResourceString.GetString("TypeOfCall_PSTN")},
                {TYPOKNA.SMS, ResourceString.GetString("TypeOfCall_SMS")},
                {TYPOKNA.DATOVA_SCHRANKA, ResourceString.GetString("TypeOfCall_M2M")}
            };
            return result;
        }

        /// <summary>
        /// The normal-mode label appends the lowercased default text between spaces.
        /// </summary>
        public static Dictionary<object, string> Dict_TypRezim()
        {
            return new Dictionary<object, string>
            {
                {Rezim.NEKONFIGUROVANY, Resources.sNekonfigurovany},
                {Rezim.NORMALNI, Resources.sNormalni + " " + Resources.sDefaultOld.ToLower() + " "},
                {Rezim.UDRZBY, Resources.sUdrzba}
            };
        }

        /// <summary>
        /// Unlisted SUB_COMMAND values map to POPISEKETVERCEK, the same result as RecTypeEvenThree,
        /// so the result alone does not show which case applied.
        /// </summary>
        public static ARCHIVETYPE preved_SUB_COMMAND_Na_ARCHIVTYPE(SUB_COMMAND sub)
        {
            switch (sub)
            {
                case SUB_COMMAND.RecTypeEvenThree:
                    return ARCHIVETYPE.POPISEKETVERCEK;

                case SUB_COMMAND.RecTypeGprs:
                    return ARCHIVETYPE.GPRSVZKAZ;

                case SUB_COMMAND.RecTypeEvenTwo:
                    return ARCHIVETYPE.POPISEKDVOJKA;

                case SUB_COMMAND.RecTypeDelivery:
                    return ARCHIVETYPE.DODAVKY;

                case SUB_COMMAND.RecTypeMbusOrRdc:
                    return ARCHIVETYPE.MBUS_RDC;

                case SUB_COMMAND.RecTypeEvenOne:
                    return ARCHIVETYPE.POPISEKJEDNA;

                case SUB_COMMAND.RecTypeDay:
                    return ARCHIVETYPE.DENNI;

                case SUB_COMMAND.RecTypeAlarm:
                    return ARCHIVETYPE.ALARM;

                case SUB_COMMAND.RecTypeSeasonChange:
                    return ARCHIVETYPE.ZMENAROCNIHOOBDOBI;

                case SUB_COMMAND.RecTypeLogger:
                    return ARCHIVETYPE.LOGER;

                case SUB_COMMAND.RecTypeSpareParts:
                    return ARCHIVETYPE.REZERVNICASTI;

                case SUB_COMMAND.RecTypeEvenFour:
                    return ARCHIVETYPE.POPISEKCTYRI;

                case SUB_COMMAND.RecTypemInt:
                    return ARCHIVETYPE.MINUTOVY;

                case SUB_COMMAND.RecTypeMonth:
                    return ARCHIVETYPE.MESICNI;

                case SUB_COMMAND.RecTypeEventProgram:
                    return ARCHIVETYPE.EVENTPROGRAM;

                default:
                    return ARCHIVETYPE.POPISEKETVERCEK;
            }
        }
        
        /// <summary>
        /// Returns empty text unless data is a 6C timestamp response naming an existing device
        /// type. The text starts with ", " so it can be appended, for example ", &lt;type name&gt;:
        /// 123" for serial 123. Any exception from the lookups also returns the empty text.
        /// </summary>
        public static string dejInfo_6C(object data)
        {
            string text = string.Empty;
            
            if (data is PelmelioIIReadTimestamp6CResponse)
            {
                INFORMACE_ZABEZPECENY_PRISTROJ informaceZabezpecenyPristroj = ((PelmelioIIReadTimestamp6CResponse)data).InformaceZabezpeceniPristroj;
                if (informaceZabezpecenyPristroj.Typ == TYP.NEEXISTUJE)
                {
                    return text;
                }
                try
                {
                    TYP temp = TYP.NEEXISTUJE;

                    // Takes the key of the first TYPHWPrevody entry whose array starts with the
                    // device type. If none matches, temp stays NEEXISTUJE and the later lookups
                    // will likely fail into the catch.
                    foreach (KeyValuePair<TYP, TYP[]> item in Constants.TYPHWPrevody)
                    {
                        if (item.Value[0] == informaceZabezpecenyPristroj.Typ)
                        {
                            temp = item.Key;
                            break;
                        }
                    }
                    
                    // Finds the factory quantity of the resolved type to get its name. The ?.
                    // gives null when no quantity matches.
                    string sNazevTypu = Constants.VelicinyAvailable[MENU.VelicinyTovarni].Find(x => x.Typ == temp)?.Nazev;
                    // The type name is always taken in its MIVEVAN form, whatever the device's OEM.
                    string sName = Constants.NameByOEM[sNazevTypu][(int) OEM_Version.MIVEVAN];
                    
                    text = text + @", " + sName + @": " + informaceZabezpecenyPristroj.VyrobniCisloPristroje.ToString();
                }
                catch (Exception)
                {
                    return text;
                }
            }
            return text;
        }
        
        /// <summary>
        /// Label for each communication interface type. The CP210x Bluetooth variant gets a suffix
        /// so it differs from the plain Bluetooth entry.
        /// </summary>
        public static Dictionary<object, string> Dict_TypeChannel()
        {
            return new Dictionary<object, string>
            {
                {CommunicationInterfaceType.BT_CP210x, Resources.sBT + "(CP210x)"},
                {CommunicationInterfaceType.BT_FTDI, Resources.sBT},
                {CommunicationInterfaceType.COM, ResourceString.GetString("CommunicationType_RS232_RS485")},
                {CommunicationInterfaceType.ETH_TCP, ResourceString.GetString("CommunicationType_TCP/IP")},
                {CommunicationInterfaceType.IR, Resources.sIR_Hlavice},
                {CommunicationInterfaceType.LogFile, Resources.sLogFile},
                {CommunicationInterfaceType.ETH_UDP, ResourceString.GetString("Konfigurace_TypeCommunication_UDP")}
            };
        }

        /// <summary>
        /// Reflects the local clock of the PC running the program, not the device.
        /// </summary>
        public static bool isSW_SUMMER_TIME()
        {
            return DateTime.Now.IsDaylightSavingTime();
        }

        /// <summary>
        /// Returns the current local time, one hour earlier only when the device has DST inactive,
        /// the PC is in summer time and uprav is set. For example, 14:00 on the PC in summer with a
        /// non-DST device gives 13:00. Every other case returns the time unchanged.
        /// </summary>
        public static DateTime dejUpravenyCas(DATETIMEFabric time, bool uprav)
        {
            if (!time.isActiveDST)
            {
                if (isSW_SUMMER_TIME())
                {
                    DateTime result = DateTime.Now;
                    if (uprav)
                    {
                        result = result.AddHours(-1);
                    }
                    return result;
                }
            }
            return DateTime.Now;
        }
        
        /// <summary>
        /// Compares the serial number with two fixed values. The first applies only to the GALRIVAN
        /// OEM. The second applies to any OEM, because of how the parentheses group.
        /// </summary>
        public static bool jePotrebaFixMelrarexNazevSystemu(TreeStructure treeStructure)
        {
            // dejNazevSystemuBezAdresy uses a true result to remove sMelrarexParametry from the
            // system name.
            if ((treeStructure.ConstParam.oem == OEM_Version.GALRIVAN && treeStructure.ConstParam.VyrobniCisloPristroje == 2546505692) ||
                treeStructure.ConstParam.VyrobniCisloPristroje == 2546505693)
            {
                return true;
            }            
            return false;
        }
                
        /// <summary>
        /// Table 0 to 3 and row typNormy select a shared instance; any other table number returns
        /// null. typNormy above 10 throws IndexOutOfRangeException. The returned object is the
        /// table element itself, so changing its fields changes later lookups.
        /// </summary>
        public static VLASTNOSTI_KOMPRESIBILITY DejVlastnostiKompresibility(byte kolikataTabulka, byte typNormy)
        {
            switch (kolikataTabulka)
            {
                case 0: return kompresibilitaTabulka0[typNormy];
                case 1: return kompresibilitaTabulka1[typNormy];
                case 2: return kompresibilitaTabulka2[typNormy];
                case 3: return kompresibilitaTabulka3[typNormy];
                default: return null;
            }
        }

        /// <summary>
        /// Eight flags set only through the constructor, in the same order as the table rows. The
        /// parameter names differ from the field names, for example _podminkyHustota fills
        /// stackHustotaPodminky_.
        /// </summary>
        public class VLASTNOSTI_KOMPRESIBILITY
        {
            public bool stackHustotaPodminky_;
            public bool stackSpalneTeploPodminky_;
            public bool stackHustota_;
            public bool stackSpalneTeplo_;
            public bool stackHustotaHodnota_;
            public bool stackSpalneTeploHodnota_;
            public bool vypocetEnergie_;
            public bool rsm3_;

            public VLASTNOSTI_KOMPRESIBILITY(bool _podminkyHustota, bool _podminkySpalTeplo, bool _stackHustota, bool _stackSpalTeplo, bool _stackHustotaHodnota, bool _stackSpalneTeploHodnota, bool _vypocetEnergie, bool _rsm3)
            {
                this.stackHustotaPodminky_ = _podminkyHustota;
                this.stackSpalneTeploPodminky_ = _podminkySpalTeplo;
                this.stackHustota_ = _stackHustota;
                this.stackSpalneTeplo_ = _stackSpalTeplo;
                this.stackHustotaHodnota_ = _stackHustotaHodnota;
                this.stackSpalneTeploHodnota_ = _stackSpalneTeploHodnota;
                this.vypocetEnergie_ = _vypocetEnergie;
                this.rsm3_ = _rsm3;
            }
        }

        /// <summary>
        /// Returns true at the first quantity with Bit_Velicina whose Typ equals typ, and false
        /// when none does or the list is empty.
        /// </summary>
        public static bool jeVelicinaVParametrech(TreeStructure treeStructure, TYP typ)
        {
            foreach (OBJEKTCISLODATA velicina in treeStructure.ListOfVeliciny(x => x.Bit_Velicina))
            {
                if (velicina.Typ == typ)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
