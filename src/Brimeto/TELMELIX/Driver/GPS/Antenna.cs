/*
 * Keeps a static table of GPS antenna definitions and answers lookups against it.
 * LoadAntennaIniFile rebuilds ms_AntennaList with a built-in default entry first, then one entry
 * per antenna named in AntennaDefinitions.ini. That file is read from beside the program or,
 * failing that, from a resource embedded in this assembly, and each entry gets the height measures
 * ParseAntenna reads from it. The lookup methods all read that shared list, so before a load runs
 * they find no ini antennas.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Brimeto.Notelib;

using System.Reflection;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class Antenna
    {

        /// <summary>
        /// Fills pMeasure from one HeightMeasure line: the first number read goes to m_dRadius, the
        /// second to m_dOffset, the third is read and discarded, then the measure-to name is read;
        /// returns false as soon as any read fails, leaving earlier fields already written.
        /// </summary>
        public static bool ParseAntenna(CAntennaMeasure pMeasure, String strFileLine)
        {
            // Now parse the line into amounts
            // Vertical height = 0.129, Slant Heigt = 0.101, Measured to=Bottom of Notch
            double reserved = 0.0;

            NLTextParser parseAntenna = new NLTextParser(strFileLine, new char[] { '=', ',' });
            if (!parseAntenna.GetDouble(ref pMeasure.m_dRadius))
            {
                return false;
            }
            if (!parseAntenna.GetDouble(ref pMeasure.m_dOffset))
            {
                return false;
            }
            if (!parseAntenna.GetDouble(ref reserved))
            {
                return false;
            }
            // The delimiter set is narrowed to '=' alone before the name is read, unlike the '='
            // and ',' used for the numbers.
            parseAntenna.SetDelimiters(new char[] { '=' });
            if (!parseAntenna.GetNextString(out pMeasure.m_strMeasureToName))
            {
                return false;
            }
            //Remove tailing \r in MeasureTo
            pMeasure.m_strMeasureToName = pMeasure.m_strMeasureToName.Substring(1, pMeasure.m_strMeasureToName.Length - 2);
            return true;
        }

        /// <summary>
        /// Returns false on any exception, on a measure line ParseAntenna rejects, or on an ini
        /// antenna with no measures; an early false leaves the entries added so far in
        /// ms_AntennaList.
        /// </summary>
        public static bool LoadAntennaIniFile()
        {
            CAntennaList pAntList;
            CAntennaMeasure pAntCustMeas;
            String strTrueAppPath;
            String strTrueINIPath;

            try
            {
                //first clear our old list
                ms_AntennaList.Clear();
                //the default antenna always comes first, with two measurements
                pAntList = new CAntennaList();
                // Index 0 is this default entry, whose name, char code and two zero-offset,
                // zero-radius measures are set here rather than read from the ini.
                pAntList.m_strName = StringDecryptor.Decrypt("", 59035);
                pAntList.m_strCharCode = StringDecryptor.Decrypt("", 62962);
                ms_AntennaList.Add(pAntList);
                pAntCustMeas = new CAntennaMeasure();
                pAntCustMeas.m_dOffset = 0.0;
                pAntCustMeas.m_dRadius = 0.0;
                pAntCustMeas.m_strMeasureToName = StringDecryptor.Decrypt("", 58025);
                pAntList.m_Measure.Add(pAntCustMeas);
                pAntCustMeas = new CAntennaMeasure();
                pAntCustMeas.m_dOffset = 0.0;
                pAntCustMeas.m_dRadius = 0.0;
                pAntCustMeas.m_strMeasureToName = StringDecryptor.Decrypt("", 58765);
                pAntList.m_Measure.Add(pAntCustMeas);
                //find the path to the antenna file
                strTrueAppPath = GPSInterface.TheReceivers.Application.ProgramPath;
                strTrueINIPath = Path.Combine(strTrueAppPath, "AntennaDefinitions.ini");
                //read the ini file
                NLIniFile AntennaDefinitionsFile = new NLIniFile();

                bool useEmbeddedIniFile = false;
                // The embedded copy is used both when the file is missing and when Open on it
                // fails.
                if (File.Exists(strTrueINIPath) == false)
                {
                    useEmbeddedIniFile = true; //this is applicable for TELMELIX machines.
                }
                if (!useEmbeddedIniFile)
                {
                    if (AntennaDefinitionsFile.Open(strTrueINIPath) == false)
                    {
                        useEmbeddedIniFile = true;
                    }
                }

                if (useEmbeddedIniFile)
                {
                    Assembly driverAssembly = typeof(Antenna).Assembly;
                    string[] resourceNames = driverAssembly.GetManifestResourceNames();
                    // Only the first resource whose name ends with the file name is opened; if
                    // none matches, the ini object stays unopened.
                    foreach (string resourceName in resourceNames)
                    {
                        if (resourceName.EndsWith("AntennaDefinitions.ini"))
                        {//loads first ini file found
                            Stream iniStream = driverAssembly.GetManifestResourceStream(resourceName);
                            if (iniStream == null)
                            {
                                throw new Exception("Unable to find resource: " + resourceName + " - Maybe it is not where it should be?");
                            }

                            AntennaDefinitionsFile.Open(iniStream);
                            break;
                        }
                    }
                }
                //we have the file, we need the file version so we can reload the ini file if need be,
                //then we need to loop through all the antenna definitions in the file.
                m_antennaFileVersion = AntennaDefinitionsFile.ReadString("Header", "Version", string.Empty);
                // Antenna keys count from Antenna1 and stop at the first key that is missing or
                // empty, so a gap in numbering hides every later antenna.
                int i = 1;
                while (true)
                {
                    string strAntDefLine = string.Empty;
                    String strKey;
                    strKey = "Antenna" + i.ToString();
                    strAntDefLine = AntennaDefinitionsFile.ReadString("Antennas", strKey, string.Empty);

                    if (strAntDefLine == string.Empty)
                        break;

                    pAntList = new CAntennaList();

                    //read the antenna type out of the line now
                    NLTextParser AntennaTextParse = new NLTextParser(strAntDefLine, new char[] { '=', ',' });
                    // Only the name is taken from each Antennas line; it also names the ini
                    // section that holds that antenna's details.
                    AntennaTextParse.GetNextString(out pAntList.m_strName);

                    ms_AntennaList.Add(pAntList);
                    i++;
                }
                //now loop back and get the details for each antenna
                if (ms_AntennaList.Count <= 0)
                {
                    return false;
                }
                // Starts at 1 to skip the default entry, which already has its measures and char
                // code.
                for (int j = 1; j < ms_AntennaList.Count; j++)
                {
                    pAntList = ms_AntennaList[j];
                    string pstrSection = pAntList.m_strName;
                    // Measure keys count from HeightMeasure0, unlike the Antenna keys, and stop at
                    // the first empty one.
                    i = 0;
                    while (true)
                    {
                        string strAntDefLine = string.Empty;
                        String strKey;
                        strKey = "HeightMeasure" + i.ToString();
                        strAntDefLine = AntennaDefinitionsFile.ReadString(pstrSection, strKey, string.Empty);
                        if (strAntDefLine == string.Empty)
                            break;

                        pAntCustMeas = new CAntennaMeasure();
                        if (ParseAntenna(pAntCustMeas, strAntDefLine) == false)
                        {
                            return false;
                        }
                        pAntList.m_Measure.Add(pAntCustMeas);
                        i++;
                    }
                    if (pAntList.m_Measure.Count <= 0)
                    {
                        return false;
                    }

                    //now find the charcode
                    String strCharCode;
                    strCharCode = AntennaDefinitionsFile.ReadString(pstrSection, "CharCode", string.Empty);
                    pAntList.m_strCharCode = strCharCode;
                    String strAntTypeIndex;
                    strAntTypeIndex = AntennaDefinitionsFile.ReadString(pstrSection, "IniTypeIndex", string.Empty);
                    // A missing or non-numeric IniTypeIndex makes Convert.ToInt32 throw, which
                    // ends the load with false.
                    pAntList.m_iIniTypeIndex = Convert.ToInt32(strAntTypeIndex);
                }

                //need to close the INIFile
                AntennaDefinitionsFile.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search on m_iIniTypeIndex; with duplicate indexes the earliest entry wins, and
        /// null means no match.
        /// </summary>
        public static CAntennaList FindAntenna(int iTypeIndex)
        {
            CAntennaList pAntennaList;
            for (int i = 0; i < ms_AntennaList.Count; i++)
            {
                pAntennaList = ms_AntennaList[i];
                if (pAntennaList.m_iIniTypeIndex == iTypeIndex)
                {
                    return pAntennaList;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives an empty string, not null, for an unknown type index.
        /// </summary>
        public static string AntennaName(int iIndex)
        {
            CAntennaList antennaEntry = FindAntenna(iIndex);
            return antennaEntry == null ? string.Empty : antennaEntry.m_strName;
        }

        /// <summary>
        /// Shared by every method here and rebuilt from scratch by each LoadAntennaIniFile call.
        /// </summary>
        public static System.Collections.Generic.List<CAntennaList> ms_AntennaList = new System.Collections.Generic.List<CAntennaList>();

        /// <summary>
        /// Set from Header/Version on each load, or left empty when the ini has no such key.
        /// </summary>
        public static string m_antennaFileVersion = string.Empty;

        // Find Antenna from Antenna Name
        public static bool FindAntennaFromName(string antennaName, ref GpsAPIWrapper.RTK_ANTENNAINFO antenna)
        {
            // String == compares ordinally, so the name must match exactly, including case.
            for (int i = 0; i < ms_AntennaList.Count; i++)
            {
                CAntennaList pAntennaList = ms_AntennaList[i];
                if (pAntennaList.m_strName == antennaName)
                {
                    antenna.iType = pAntennaList.m_iIniTypeIndex;
                    // Returns true once the name matches, even when GetAntennaParameters then
                    // leaves the struct's fields unchanged.
                    GetAntennaParameters(ref antenna);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the chosen measure and the antenna's char code and type index into antenna; an
        /// unknown type leaves it untouched.
        /// </summary>
        public static void GetAntennaParameters(ref GpsAPIWrapper.RTK_ANTENNAINFO antenna)
        {
            int index = 0;

            CAntennaList pAntennaList = FindAntenna(antenna.iType);
            if (pAntennaList != null)
            {
                // An iMeasureTo past the end returns with nothing copied; with 2 measures,
                // iMeasureTo 2 changes nothing, while -1 is clamped below to 0 and written back.
                if (pAntennaList.m_Measure.Count <= antenna.iMeasureTo)
                {
                    return;
                }
                if (antenna.iMeasureTo < 0)
                {
                    antenna.iMeasureTo = 0;
                }
                // Find the correct measure from list in antenna parameters.
                CAntennaMeasure pMeasurements = pAntennaList.m_Measure[antenna.iMeasureTo];
                antenna.dOffset = pMeasurements.m_dOffset;
                antenna.dRadius = pMeasurements.m_dRadius;
                antenna.strMeasureTo = pMeasurements.m_strMeasureToName;
                antenna.strCharCode = pAntennaList.m_strCharCode;
                antenna.iIniTypeIndex = pAntennaList.m_iIniTypeIndex;
                // The true vertical offset comes from the first measure marked with a very large negative radius.
                for (index = 0; index < pAntennaList.m_Measure.Count; index++)
                {
                    pMeasurements = pAntennaList.m_Measure[index];
                    // The marker threshold is -99,900,000; with radii 0.129 then -1E8, the second
                    // measure's offset becomes dTrueVerticalOffset, and if no measure is marked
                    // the field keeps its earlier value.
                    if (pMeasurements.m_dRadius < (-99.9 * 1E6))
                    {
                        antenna.dTrueVerticalOffset = pMeasurements.m_dOffset;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetAntennaParameters, out-of-range indexes fall back to the first measure instead
        /// of giving up; an unknown type yields an empty string.
        /// </summary>
        public static string MeasureToName(int iAntType, int iMeasureTo)
        {
            CAntennaList pAntennaList = FindAntenna(iAntType);
            if (pAntennaList != null)
            {
                // Are we under or too high.
                if (iMeasureTo < 0)
                {
                    iMeasureTo = 0;
                }
                // Too high maps to 0, not to the last measure: with 3 measures, 5 reads index 0.
                if (iMeasureTo > (pAntennaList.m_Measure.Count - 1))
                {
                    iMeasureTo = 0;
                }
                CAntennaMeasure pMeasurements = pAntennaList.m_Measure[iMeasureTo];
                if (pMeasurements != null)
                {
                    return pMeasurements.m_strMeasureToName;
                }
            }
            return string.Empty;
        } // end of MeasureToName method.
    }
}
