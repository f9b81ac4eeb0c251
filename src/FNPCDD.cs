/*
 * Encodes and decodes strings with a Base64-style scheme over a 64-character alphabet, through one
 * shared static instance. Three bytes become four characters, and a shorter tail becomes two or
 * three characters with no padding sign. Decoding works out the byte count from the string length
 * alone. The alphabet list is filled lazily the first time encode or decode runs, so the Token
 * setter and CheckToken together decide which alphabet is used.
 */
using System;
using System.Collections.Generic;

namespace CYRARIX
{
    public class FNPCDD
    {
        private FNPCDD() {}

        public static String DE(String str) {
            return INSTANCE.DE(str);
        }

        public static String DD(String str) {
            return INSTANCE.DD(str);
        }

        /// <summary>
        /// The shared instance uses the default alphabet.
        /// </summary>
        private static DEDD INSTANCE = new DEDD();


        public class DEDD
        {
            private String token;
            private String initToken;

            /// <summary>
            /// The alphabet in use; a character's position in this list is its six-bit value. It
            /// stays empty until the Token setter runs.
            /// </summary>
            private List<Char> array = new List<Char>();

            /// <summary>
            /// Only records the alphabet; the list is filled later by CheckToken.
            /// </summary>
            public DEDD(String token = null)
            {
                if (!String.IsNullOrEmpty(token)) {
                    this.initToken = token;
                } else {
                    this.initToken = "nSxcRrLeO0GIdP3BAjW15JtayY6UbqFmEQMlKhV8kvD4X2ipz9NoCfwugHsZT7+/";
                }
            }

            public String Token
            {
                get
                {
                    if (token != null) {
                        return token;
                    } else {
                        return initToken;
                    }
                }
                set
                {
                    // Rebuilds the list from scratch. Null uses the initial alphabet, and 64 or
                    // more characters are cut to the first 64.
                    array.Clear();
                    this.token = value;
                    String cs;
                    if (token == null) {
                        cs = initToken;
                        foreach (var c in cs) {
                            array.Add(c);
                        }
                    } else if (token.Length < 64) {
                        cs = token;
                        foreach (var c in cs) {
                            array.Add(c);
                        }
                        // A token shorter than 64 characters is filled up with the first remaining
                        // characters of the initial alphabet. For example, a 60-character token
                        // takes four more characters, initToken[0] to initToken[3].
                        for (var i = 0; i < 64 - token.Length; i++) {
                            array.Add(initToken[i]);
                        }
                    } else {
                        for (var i = 0; i < 64; i++) {
                            array.Add(token[i]);
                        }
                    }
                }
            }

            // 加密字符串
            public String DE(String x) {
                // Null and "" are returned unchanged rather than encoded.
                if (!String.IsNullOrEmpty(x)) {
                    return encode(System.Text.Encoding.UTF8.GetBytes(x));
                } else {
                    return x;
                }
            }

            // 解密字符串
            public String DD(String x) {
                if (!String.IsNullOrEmpty(x)) {
                    return System.Text.Encoding.UTF8.GetString(decode(x));
                } else {
                    return x;
                }
            }

            // 加密 byte[]
            internal byte[] DE(byte[] x) {
                // Returns the encoded text as UTF-8 bytes; null stays null.
                if (x != null) {
                    var str = encode(x);
                    return System.Text.Encoding.UTF8.GetBytes(str);
                } else {
                    return null;
                }
            }

            // 解密 byte[]
            internal byte[] DD(byte[] x) {
                if (x != null) {
                    var str = System.Text.Encoding.UTF8.GetString(x);
                    return decode(str);
                } else {
                    return null;
                }
            }

            // 检查token
            private void CheckToken() {
                // On first use the list is empty, so this sets Token to the initial alphabet,
                // which also fills the list.
                if (array.Count != 64) {
                    Token = initToken;
                }
            }
            
            // 解密
            private byte[] decode(String x)
            {
                CheckToken();
                byte[] dataByte;
                var dataIndex = 0;
                // Each full group of four characters gives three bytes, and a tail of n characters
                // gives n-1 bytes. For example, seven characters give groupCount 1 and cutCount 3,
                // so the result has 3+2 = 5 bytes.
                var groupCount = x.Length / 4;
                var cutCount = x.Length % 4;
                if (cutCount == 0)
                {
                    dataByte = new byte[3 * groupCount];
                }
                else
                {
                    dataByte = new byte[3 * groupCount + cutCount - 1];
                    var sixString = string.Empty;
                    // The tail is decoded first, into the last slots of the array. A character
                    // outside the alphabet makes IndexOf return -1, which the byte cast turns into
                    // 255 and the six-bit cut into 63.
                    for (var i = cutCount; i > 0; i--)
                    {
                        var index = x.Length - i;
                        sixString += ToBinaryString((byte)array.IndexOf(x[index])).Substring(2);
                    }
                    // Any leftover bits below the last whole byte are discarded, which undoes the
                    // zero padding added by encode.
                    for (var i = 0; i < cutCount - 1; i++)
                    {
                        dataByte[3 * groupCount + i] = FromBinaryString(sixString.Substring(8 * i, 8));
                    }
                }
                for (var i = 0; i < groupCount; i++)
                {
                    var sixString = string.Empty;
                    for (var j = 0; j < 4; j++)
                    {
                        sixString += ToBinaryString((byte)array.IndexOf(x[4 * i + j])).Substring(2);
                    }
                    // Each group has 24 bits, so this always writes three bytes.
                    for (var j = 0; j < sixString.Length / 8; j++)
                    {
                        dataByte[dataIndex++] = FromBinaryString(sixString.Substring(8 * j, 8));
                    }
                }
                return dataByte;
            }
            
            // 加密
            private String encode(byte[] x)
            {
                CheckToken();
                var str = string.Empty;
                // Five bytes, for example, make one group of four characters plus a two-byte tail
                // padded from 16 to 18 bits, which gives three characters, seven in all.
                var groupCount = x.Length / 3;
                var cutCount = x.Length % 3;
                for (var i = 0; i < groupCount; i++)
                {
                    var binaryString = string.Empty;
                    for (var j = 0; j < 3; j++)
                    {
                        binaryString += ToBinaryString(x[3 * i + j]);
                    }
                    str += encode(binaryString);
                }
                if (cutCount == 1)
                {
                    // One leftover byte is padded from 8 to 12 bits and becomes two characters.
                    var binaryString = ToBinaryString(x[x.Length - 1]).PadRight(12, '0');
                    str += encode(binaryString);
                }
                else if (cutCount == 2)
                {
                    var binaryString = string.Empty;
                    for (var i = cutCount; i > 0; i--)
                    {
                        binaryString += ToBinaryString(x[x.Length - i]);
                    }
                    binaryString = binaryString.PadRight(18, '0');
                    str += encode(binaryString);
                }
                return str;
            }
            
            // 加密
            private string encode(string x)
            {
                string str = string.Empty;
                for (var i = 0; i < x.Length / 6; i++)
                {
                    // Each six-bit slice, a value from 0 to 63, picks its character from the
                    // alphabet list.
                    str += array[(int)FromBinaryString(x.Substring(6 * i, 6))];
                }
                return str;
            }
            
            // 字节转二进制字符串
            private string ToBinaryString(byte x)
            {
                // Always eight digits, so bit strings concatenate at fixed widths.
                var str = Convert.ToString(x, 2);
                return str.PadLeft(8, '0');
            }
            // 二进制字符串转字节
            private byte FromBinaryString(string x)
            {
                return Convert.ToByte(x, 2);
            }
        }
    }
}
