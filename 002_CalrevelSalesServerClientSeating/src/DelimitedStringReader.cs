using System;
using System.Globalization;

namespace Calrevel.SalesServer.Client.Seating {
    
    /// <summary>
    /// Supports reading strings from a text file by reading characters delimeted by a special
    /// delimeting character. This class makes no assumptions about white space characters in the
    /// data and returns the full string, including and white space characters it encounters
    /// (exception: the Delimiter character is removed). It does not detect or remove quotes.
    /// </summary>
    /// <remarks>The reason for not using a space as a delimiter is that text does not always
    /// contain spaces (for example, telegraph messages) and removing spaces in those cases
    /// was necessary.)</remarks>
    public class DelimitedStringReader {
        /// <summary>
        /// Read position into the text; every read advances it and nothing moves it back, so each
        /// reader instance is used for one forward pass only.
        /// </summary>
        private int m_intIndex;
        private string m_strDelimiter;
        private string m_strDelimitedText;

        /// <param name="DelimitedText">Text or lines to read, containing Delimiters</param>
        /// <param name="Delimiter">The character to use as the delimiter, recommended values are
        /// tab (vbTab) and vertical bar (|)</param>
        public DelimitedStringReader(string DelimitedText, char Delimiter) {
            m_strDelimitedText = DelimitedText;
            m_strDelimiter = Delimiter.ToString();
        }

        public string ReadRemaining() {
            string strRtn = m_strDelimitedText.Substring(m_intIndex);
            m_intIndex += strRtn.Length;
            return strRtn;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException if fewer than Length characters remain, so a
        /// truncated fixed-width field fails here rather than returning a short value.
        /// </summary>
        public string Read(int Length) {
            string strRtn = m_strDelimitedText.Substring(m_intIndex, Length);
            m_intIndex += Length;
            return strRtn;
        }

        /// <summary>
        /// Returns the text up to the next delimiter and steps past that delimiter; with no
        /// delimiter left it returns the rest. Two adjacent delimiters yield an empty string.
        /// </summary>
        public string ReadNextDelimitedChunk() {
            int intPos;
            string strRtn;
            intPos = m_strDelimitedText.IndexOf(m_strDelimiter, m_intIndex);
            if (intPos > -1) {
                strRtn = this.Read(intPos - m_intIndex);
                m_intIndex += m_strDelimiter.Length;
            } else {
                strRtn = ReadRemaining();
            }
            return strRtn;
        }

        /// <summary>
        /// Invariant culture with NumberStyles.Any, so "12.5" parses the same on any machine; an
        /// empty chunk throws FormatException.
        /// </summary>
        public decimal ReadNextDelimitedChunkAsDecimal() {
            string strChunk;
            strChunk = this.ReadNextDelimitedChunk();
            return decimal.Parse(strChunk, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public int IndexOfNextDelimiter(string StartIndex) {
            return m_strDelimitedText.IndexOf(m_strDelimiter, m_intIndex + m_strDelimiter.Length);
        }

        public void Skip(int SkipLength) {
            m_intIndex += SkipLength;
        }

        /// <summary>
        /// Checks for the '|' character itself rather than the configured delimiter, so this only
        /// ends a chunk correctly for readers built with '|'.
        /// </summary>
        public bool HasMoreDataInChunk() {
            if ((m_intIndex >= m_strDelimitedText.Length) || m_strDelimitedText[m_intIndex].ToString() == "|") {
                return false;
            }
            return true;
        }
    }
}
