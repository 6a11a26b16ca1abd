using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace Brimeto.TELMELIX.Driver.GPS
{
    //basic INI section values
    public class NLIniFile
    {
        /// <summary>
        /// inifile name
        /// </summary>
        protected string m_filename;

        /// <summary>
        /// inifile content string dump
        /// </summary>
        protected string m_file;

        /// <summary>
        /// inifile section values
        /// </summary>
        protected Dictionary<string, Section> m_sectionValues = new Dictionary<string, Section>();

        /// <summary>
        /// a section header line that ended the previous section and still has to be parsed
        /// </summary>
        private string m_pendingLine;

        public NLIniFile()
        {
            
        }

        /// <summary>
        /// copy a stream to the string content
        /// </summary>
        /// <param name="stream">the stream to read from</param>
        /// <returns>the string content</returns>
        public string StreamToString(Stream stream)
        {
            // take care to set the Position back, or you'll get surprised
            // and if the encoding is not UTF-8, it goes wrong without a chance to catching it
            stream.Position = 0;

            using(StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // read the whole stream until EOS
                return reader.ReadToEnd();
            }

        }

        /// <summary>
        /// open an IniFile stream and parse it
        /// </summary>
        /// <param name="stream">the input stream</param>
        /// <returns>true if it could be opened, false if any error occurred</returns>
        public bool Open(Stream stream)
        {
            try
            {
                // copy the client file to our internal string
                m_file = StreamToString(stream);
            }
            catch(Exception)
            {
                return false;
            }

            return ParseFile();
        }

        /// <summary>
        /// open an IniFile file and parse it
        /// </summary>
        /// <param name="filename">the desired filename</param>
        /// <returns>true if it could be opened, false if any error occurred</returns>
        public bool Open(string filename)
        {
            try
            {
                // open an Inifile file
                FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // copy the file into the internal string
                m_file = StreamToString(stream);

                // an empty file can't be parsed
                if(m_file.Length == 0)
                    return false;

                return ParseFile();
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// parse the iniFile into sections
        /// </summary>
        /// <returns>true if it was openend and parsed without errors</returns>
        private bool ParseFile()
        {
            StringReader reader = new StringReader(m_file);
            m_sectionValues.Clear();
            m_pendingLine = null;

            // loop until all lines have been parsed
            for(string line = NextLine(reader); line != null; line = NextLine(reader))
            {

                // try to parse a section
                if(IsSectionHeader(line))
                {
                    // find the name of the section;
                    string sectionName = "";
                    if(GetSectionName(line, ref sectionName))
                    {

                        // read the section
                        Section currentSection;
                        if(ReadSection(reader, out currentSection))
                        {

                            // add this section to the dictionary with all other sections; a repeated name keeps the first
                            if(!m_sectionValues.ContainsKey(sectionName))
                                m_sectionValues.Add(sectionName, currentSection);
                        }
                    }
                }
            }

            // return the number of sections as a boolean
            return (m_sectionValues != null) && (m_sectionValues.Count > 0);
        }

        /// <summary>
        /// get the next line to parse, starting with a section header that ended the previous section
        /// </summary>
        /// <param name="reader">the reader containing the inifile string</param>
        /// <returns>the next line or null at the end</returns>
        private string NextLine(StringReader reader)
        {
            string line = m_pendingLine ?? reader.ReadLine();
            m_pendingLine = null;
            return line;
        }

        /// <summary>
        /// parse one section
        /// </summary>
        /// <param name="reader">the reader containing the inifile string</param>
        /// <param name="section">the referenced section to contain the parse result</param>
        /// <returns>true if the section was parsed correctly</returns>
        public bool ReadSection(StringReader reader, out Section section)
        {
            section = new Section();

            // read the next line for every cycle
            for(string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {

                // trim it
                line = line.Trim();

                // an empty line ends the section
                if(line == string.Empty)
                    break;

                // break when a new section is starting
                if(IsSectionHeader(line))
                {
                    m_pendingLine = line;
                    break;
                }

                // skip comments
                if(line[0] == ';')
                    continue;

                // find the equal sign
                int equalSign = line.IndexOf('=');

                // if the equal sign is missing or not on an allowed position, skip this line
                if(equalSign < 1)
                    continue;

                // the property name precedes the sign
                string propertyName = line.Substring(0, equalSign);

                propertyName = propertyName.Trim();

                // the property value follow the sign
                string propertyValue = line.Substring(equalSign + 1, line.Length - equalSign - 1);

                // add the property to the section
                try
                {
                    if(section.Values.ContainsKey(propertyName))
                        continue;

                    section.Values.Add(propertyName, propertyValue);
                }
                catch(Exception)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// extracts a section name from a line
        /// </summary>
        /// <param name="line">the line to examine</param>
        /// <param name="name">the string to contain the value</param>
        /// <returns>true if a section heading was found and a name parsed</returns>
        public bool GetSectionName(string line, ref string name)
        {
            if(!IsSectionHeader(line))
                return false;

            // get the opening bracket position
            int openingBracket = line.IndexOf('[');

            // get the closing bracket
            int closingBracket = line.IndexOf(']', openingBracket);

            // copy the characters in between the brackets
            name = line.Substring(openingBracket + 1, closingBracket - openingBracket - 1);
            return true;
        }

        /// <summary>
        /// checks if a line is a section heading
        /// </summary>
        /// <param name="line">the line to examine</param>
        /// <returns>true if the line starts a section</returns>
        public bool IsSectionHeader(string line)
        {
            // trim the line
            line = line.Trim();

            // the line is too short to be a section
            if(line.Length < 3)
                return false;

            // is there a starting bracket
            if(line[0] != '[')
                return false;

            // find the closing bracket position
            int closingBracket = line.IndexOf(']', 2);

            // no closing bracekt means non section
            if(closingBracket < 0)
                return false;

            return true;
        }

        /// <summary>
        /// shut down the system
        /// </summary>
        /// <returns>true in any case</returns>
        public bool Close()
        {
            m_file = null;
            return true;
        }

        /// <summary>
        /// check if a file is openend
        /// </summary>
        /// <returns>true if a non-NULL string is in m_file</returns>
        public bool IsOpen()
        {
            if(m_file != null && m_file.Length > 0)
                return true;

            return false;
        }

        /// <summary>
        /// read a string value from a key
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="sDefault">the default value to use if a key is not found</param>
        /// <returns>the value of the specified key or the default</returns>
        public string ReadString(string sSection, string sKey, string sDefault)
        {
            string valueText;
            if(ReadKey(sSection, sKey, out valueText))
                return valueText;

            return sDefault;
        }

        /// <summary>
        /// read a Int32 value from a key
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="iDefault">the default value to use if a key is not found</param>
        /// <returns>the value of the specified key or the default</returns>
        public int ReadInt32(string sSection, string sKey, Int32 iDefault)
        {
            string valueText;
            if(ReadKey(sSection, sKey, out valueText))
                return Convert.ToInt32(valueText);

            return iDefault;
        }

        /// <summary>
        /// read a UInt32 value from a key
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="iDefault">the default value to use if a key is not found</param>
        /// <returns>the value of the specified key or the default</returns>
        public UInt32 ReadUInt32(string sSection, string sKey, UInt32 iDefault)
        {
            string valueText;
            if(ReadKey(sSection, sKey, out valueText))
                return Convert.ToUInt32(valueText);

            return iDefault;
        }

        /// <summary>
        /// parse a Boolean value from a key
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="bDefault">the default value to use if a key is not found</param>
        /// <returns>the value of the specified key or the default</returns>
        public bool ReadBool(string sSection, string sKey, bool bDefault)
        {
            string valueText;
            if(ReadKey(sSection, sKey, out valueText))
                return Convert.ToBoolean(valueText);
            return bDefault;
        }

        /// <summary>
        /// parse a Double value from a key
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="dDefault">the default value to use if a key is not found</param>
        /// <returns>the value of the specified key or the default</returns>
        public double ReadDouble(string sSection, string sKey, double dDefault)
        {
            string valueText;
            if(ReadKey(sSection, sKey, out valueText))
                return Convert.ToDouble(valueText, CultureInfo.InvariantCulture);
            return dDefault;
        }

        /// <summary>
        /// read a key and convert the value into a string
        /// </summary>
        /// <param name="sSection">the section to search in</param>
        /// <param name="sKey">the key to search in the specified section</param>
        /// <param name="value">the output string</param>
        /// <returns>true if the key exists in the specified section</returns>
        protected bool ReadKey(string sSection, string sKey, out string value)
        {
            value = string.Empty;

            // abort if file is not opened
            if(!IsOpen())
                return false;

            // look for the section in question
            Section section = null;
            if(!m_sectionValues.TryGetValue(sSection, out section))
                return false;

            // look for the key in question
            if(!section.Values.TryGetValue(sKey, out value))
                return false;

            return true;

        }

    }
}
