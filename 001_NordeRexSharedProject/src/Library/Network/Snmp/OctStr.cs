using System;

// ReSharper disable InconsistentNaming

namespace Library.Network.Snmp {
    /// <summary>
    /// octetstring transrate class
    /// </summary>
    public class OctStr {
        private string _str;
        private byte[] _elem;

        /// <summary>
        /// octetstring list length get
        /// </summary>
        public int Length {
            get; private set;
        }

        /// <summary>
        /// octetstring list get
        /// </summary>
        /// <returns>string of elements</returns>
        public byte[] ToArray() {
            // Returns the live buffer, not a copy; decoders fill it in place after SetBuffer.
            return _elem;
        }

        /// <summary>
        /// set string without buffer change
        /// </summary>
        /// <param name="s">Input string</param>
        public void SetStringWithoutBuffer(string s) {
            // Only the text changes; the byte buffer and Length stay as they were, so the two can
            // disagree.
            _str = s ?? string.Empty;
        }
        /// <summary>
        /// get string from buffer
        /// </summary>
        /// <returns>return string</returns>
        public string GetString() {
            return _str;
        }
        /// <summary>
        /// get hexstring from buffer
        /// </summary>
        /// <returns>return string</returns>
        public string GetHexString() {
            // Throws if no buffer has been set yet; for bytes 0x0A 0xFF the result is "0AFF".
            return BitConverter.ToString(_elem).Replace("-", string.Empty);
        }
        /// <summary>
        /// get string length
        /// </summary>
        /// <returns>0 or string length</returns>
        public int GetStringLength() {
            return _str != null ? _str.Length : 0;
        }
        /// <summary>
        /// set string and to buffer
        /// </summary>
        /// <param name="s">Input string</param>
        public void SetString(string s) {
            if(s == null) {
                _str = string.Empty;
                Length = 0;
                _elem = new byte[0];
                return;
            }
            _str = s;
            Length = s.Length;
            _elem = System.Text.Encoding.ASCII.GetBytes(s);
        }
        /// <summary>
        /// set string buffer size
        /// </summary>
        /// <param name="size">specified size</param>
        public void SetBuffer(int size) {
            // Negative sizes are ignored and the previous buffer and Length are kept.
            if(size >= 0) {
                Length = size;
                _elem = new byte[size];
            }
        }
        /// <summary>
        /// set hexstrint and to buffer
        /// </summary>
        /// <param name="s">Input string</param>
        public void SetHex(string s) {
            if(s == null) {
                Length = 0;
                _elem = new byte[Length];
            } else {
                // Two hex digits per byte, so "0AFF" gives 2 bytes; an odd trailing digit is
                // dropped.
                Length = s.Length / 2;
                _elem = new byte[Length];
                for(int i = 0; i < Length; i++) {
                    // Throws FormatException on a non-hex pair.
                    _elem[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
                }
            }
            // Clears the text so GetString does not return text from an earlier call.
            _str = string.Empty;
        }
    }
}
