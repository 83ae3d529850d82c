/*
 * Models one text command to a device. The request is "GET mnemonic" or "SET mnemonic [value]" in
 * ASCII, ending with a zero byte. A response is assigned once; the command counts as executed when
 * the response starts with "OK", and for GET it also supplies Value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PortClientShared
{
    public class Command
    {
        public enum Dir { GET, SET }

        private byte[] _responseBytes;

        public Command(Dir direction, string mnemonic)
        {
            Mnemonic = mnemonic;
            Direction = direction;
        }

        public static Command WriteCommand(string mnemonic, string value = null)
        {
            return new Command(Dir.SET, mnemonic) { Value = value };
        }

        public static Command ActionCommand(string mnemonic)
        {
            return new Command(Dir.SET, mnemonic) { Value = null };
        }

        public static Command ReadCommand(string mnemonic)
        {
            return new Command(Dir.GET, mnemonic);
        }

        public Dir Direction { get; }

        public string Mnemonic { get; }

        public string Value { get; private set; }

        /// <summary>
        /// Examples: WriteCommand("X", "5") gives "SET X 5", and ActionCommand("X") gives "SET X".
        /// For GET any Value is ignored, so ReadCommand("X") gives "GET X".
        /// </summary>
        private string RequestString =>
            $"{Direction} {Mnemonic}{((Direction == Dir.GET || Value == null) ? string.Empty : " " + Value)}";

        public byte[] RequestBytes =>
            new List<byte>(Encoding.ASCII.GetBytes(RequestString)) { 0 }.ToArray();

        private const string OK_STRING = "OK";

        public byte[] ResponseBytes {
            private get { return _responseBytes; }
            set
            {
                // Only the first non-null response is kept; later assignments are ignored.
                if (_responseBytes != null) { return; }
                _responseBytes = value;

                if (Direction == Dir.GET)
                {
                    string responseString = ResponseString;
                    // Drops the first three characters and every newline. For example, "OK 42\r\n"
                    // gives Value "42" where Environment.NewLine is "\r\n". A response of three
                    // characters or fewer gives an empty Value.
                    Value = responseString.Length > 3 ? responseString.Substring(3).Replace(Environment.NewLine, string.Empty) : string.Empty;
                }
            }
        }

        /// <summary>
        /// False until a response has been assigned, because ResponseString is empty until then.
        /// </summary>
        public bool IsExecuted => ResponseString?.StartsWith(OK_STRING) ?? false;

        private string ResponseString => ResponseBytes == null ? string.Empty : Encoding.ASCII.GetString(ResponseBytes);
    }
}
