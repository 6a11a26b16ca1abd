/*
 * Holds antenna data: each CAntennaList carries a name, a character code, an index and a list of
 * CAntennaMeasure entries, and its constructor calls InitData to set these.
 */
using System.Collections.Generic;


namespace Brimeto.TELMELIX.Driver.GPS
{
    public class CAntennaMeasure
    {
        // Fields
        public double m_dL1Offset = -9.99E+27;
        public double m_dL2Offset = -9.99E+27;
        public double m_dOffset = -9.99E+27;
        public double m_dRadius = -9.99E+27;
        public string m_strMeasureToName = string.Empty;
    }

    public class CAntennaList
    {
        // Methods
        public CAntennaList() {
            this.InitData();
        }

        /// <summary>
        /// Assigns a new empty list instead of clearing the old one, so a later call drops earlier
        /// measures from this object.
        /// </summary>
        public void InitData()
        {
            this.m_strName = string.Empty;
            this.m_Measure = new List<CAntennaMeasure>();
            this.m_strCharCode = "";
            this.m_iIniTypeIndex = 0;
        }

        // Fields
        public string m_strCharCode;
        public int m_iIniTypeIndex;
        public List<CAntennaMeasure> m_Measure;
        public string m_strName;
    }
}
