using System;
namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Represents an FTP response or reply
    /// </summary>
    public class FtpResponse
    {
        private int _code;
        private bool _dash;
        private string _text = string.Empty;
 
        /// <summary>
        /// A new FTP response
        /// </summary>
        /// <param name="code">Code</param>
        /// <param name="text">Text</param>
        public FtpResponse(int code, string text)
        {
            _code = code;
            _text = text;
        }

        /// <summary>
        /// A response sent back from the FTP server or client
        /// </summary>
        /// <param name="response">Full response, for example: 200 OK</param>
        public FtpResponse(string response)
        {
            if (response.Length >= 5)
            {
                // A non-numeric prefix leaves the code at 0, which the check below treats as an
                // unparsed reply.
                int.TryParse(response.Substring(0, 3), out _code);
                // A dash after the code marks the first line of a multi-line reply, for example
                // "220-Welcome".
                _dash = response.Substring(3, 1) == "-";
                _text = response.Substring(4).Trim();
            }
            else if (response.Length >= 4)
            {
                int.TryParse(response.Substring(0, 3), out _code);
                _dash = response.Substring(3, 1) == "-";
            }
            else if (response.Length >= 3)
            {
                int.TryParse(response.Substring(0, 3), out _code);
            }

            // With no valid code the whole line is kept as text, so continuation lines of a
            // multi-line reply are not lost.
            if (_code == 0)
            {
                _text = response.Trim();
            }
        }

        /// <summary>
        /// Response code
        /// </summary>
        public int Code
        {
            get
            {
                return _code;
            }
        }

        /// <summary>
        /// Response text
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        /// <summary>
        /// True if followed by a dash
        /// </summary>
        public bool Dash
        {
            get
            {
                return _dash;
            }
        }

        /// <summary>
        /// Code plus text
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            // Code 0 still prints, so an unparsed line shows as "0 " plus its text.
            return (Code + " " + Text).Trim();
        }
    }
}
