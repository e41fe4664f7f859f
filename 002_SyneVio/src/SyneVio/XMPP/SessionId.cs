/*
 * Builds a random session ID by filling four bytes from the platform cryptographic generator and
 * returning the result of Hash.HexToString on them.
 */
using System.Text;

using agsXMPP.util;
using System.Security.Cryptography;

namespace SyneVio.XMPP
{
    public class SessionId
    {
        private static int m_length = 4;

        public static string CreateNewId()
        {
            RandomNumberGenerator rndGen = RandomNumberGenerator.Create();

            byte[] rndBytes = new byte[m_length];
            rndGen.GetBytes(rndBytes);

            return Hash.HexToString(rndBytes);
        }
    }
}
