using System;
using System.Text;

namespace Cynotor.Sockets.Parsers
{
    /// <summary>
    /// Result that will be delivered to clients
    /// </summary>
    public class StringResult : EventArgs
    {
        private String decodedString;

        public String sResult
        {
            get { return decodedString; }
            set { decodedString = value; }
        }
    }



    /// <summary>
    /// Decodes bytes to text and raises StringReceived once per terminator found. Text after the
    /// last terminator is held for the next call.
    /// </summary>
    public class StringParser
    {
        public event EventHandler<StringResult> StringReceived;

        /// <summary>
        /// Termination string default is newline with carriage return, may be set to
        /// anything, and will be the key to parsing
        /// </summary>
        String _sTermination;

        
        /// <summary>
        /// Flag to tell you to keep or remove the terminating string in the delivered output.
        /// </summary>
        Boolean _bRemoveTermination;

        Boolean _bUnicode;

        StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// A stateful decoder holds a trailing odd UTF-16 byte until the next call. The ASCII path
        /// keeps no such state.
        /// </summary>
        Decoder _unicodeDecoder = Encoding.Unicode.GetDecoder();


        public StringParser()
        {
            _sTermination = "\r\n";
            _bRemoveTermination = true;
            _bUnicode = false;
        }

        public StringParser(String sTerminationString, Boolean bRemoveTermination, Boolean bIsUnicode)
        {
            _sTermination = sTerminationString;
            _bRemoveTermination = bRemoveTermination;
            _bUnicode = bIsUnicode;
        }



        public void Parse(Byte[] buf, Int32 iSize)
        {
            #region retrieve the string result
            String sTemp;

            if (_bUnicode)
            {
                Char[] chars = new Char[_unicodeDecoder.GetCharCount(buf, 0, iSize)];
                _unicodeDecoder.GetChars(buf, 0, iSize, chars, 0);
                sTemp = new String(chars);
            }
            else
            {
                // Bytes above 0x7F decode to '?'.
                sTemp = Encoding.ASCII.GetString(buf, 0, iSize);
            }
            #endregion

            #region look for a termination
            // Pending text goes first, so a terminator split across calls is still found. Example:
            // "ab\r" then "\ncd" delivers "ab" and keeps "cd".
            sTemp = _builder.ToString() + sTemp;
            _builder.Length = 0;
            Int32 beginSub = sTemp.IndexOf(_sTermination);
            //no termination - started at 0 and did not find the terminator string
            if (beginSub == -1)
            {
                #region no terminator found - add string to next builder and return
                _builder.Append(sTemp);
                return;
                #endregion
            }
            #endregion


            #region get resulting strings
            // One StringResult is reused for every event raised in this call.
            StringResult pSockRes = new StringResult();

            Int32 startAt = 0;

            // keep going while something is still in the buffer
            // basically until beginSub is not equal to -1
            do
            {
                if (beginSub == -1)
                {
                    // Input ended exactly on a terminator, so nothing is pending.
                    if (startAt == sTemp.Length)
                    {
                        _builder.Length = 0;
                        return;
                    }

                    // get the rest and put it in the builder
                    _builder.Append(sTemp.Substring(startAt, sTemp.Length - startAt));
                    return;
                }

                // The terminator is dropped or kept in the delivered string, depending on the
                // flag.
                if (_bRemoveTermination)
                    _builder.Append(sTemp.Substring(startAt, beginSub - startAt));
                else
                    _builder.Append(sTemp.Substring(startAt, beginSub + _sTermination.Length - startAt));

                startAt = beginSub + _sTermination.Length;

                // fire an event, that the string was received
                pSockRes.sResult = _builder.ToString();

                // reset the builder
                _builder.Length = 0;

                // raise the event
                if (StringReceived != null)
                    StringReceived(this, pSockRes);

                // The search resumes after the terminator just consumed; the loop also ends when
                // that terminator closes the input.
                beginSub = sTemp.IndexOf(_sTermination, startAt);

            } while (startAt < sTemp.Length);
            #endregion
        }
    }
}
