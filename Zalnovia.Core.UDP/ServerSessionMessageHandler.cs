/*
 * Server-side session handler. It accepts a message needing proof of identity only if its header
 * proof decrypts, with the session secret and serverId, to its own sequence number. Base-protocol
 * commands, including redirects, are ignored on this side.
 */
using System;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class ServerSessionMessageHandler : DefaultSessionMessageHandler
    {
        public ServerSessionMessageHandler(SessionInfo info, UDPMessageFactory factory) : base(info, factory)
        {

        }
        public override bool ValidateMessage(UDPMessageBase messageBase)
        {
            if (!messageBase.RequiresProofOfIdentity())
            {
                return true;
            }
            // A session with no secret accepts every message unchecked.
            if (sessionInfo.secret == "" || sessionInfo.secret == null)
            {
                return true;
            }
            // Dashes are stripped, and the ASCII bytes become the AES key. The remaining text must
            // be 16, 24 or 32 characters, or the Key assignment inside AES_Decrypt throws.
            byte[] clientKey = Encoding.ASCII.GetBytes(sessionInfo.secret.Replace("-", ""));
            byte[] clientIV = Encoding.ASCII.GetBytes(SessionInfo.serverId);
            byte[] actualClientIV = new byte[16];
            Array.Copy(clientIV, actualClientIV, clientIV.Length);
            // Fills the 16-byte IV with serverId at offset 0 and again at offset 8, so an
            // 8-character id appears twice. An id longer than 8 characters makes this copy overrun
            // the array and throw.
            Array.Copy(clientIV, 0, actualClientIV, 8, clientIV.Length);
            byte[] verify = AESCrypto.AES_Decrypt(messageBase.Header.proof, clientKey, actualClientIV);
            if (verify.Length == 0)
            {
                return false;
            }
            // The first four decrypted bytes must hold the sender's sequence; a result shorter
            // than four bytes makes BitConverter throw. For example, sequence 7 must decrypt to 07
            // 00 00 00 on a little-endian machine.
            uint sequence = (uint)BitConverter.ToInt32(verify, 0);
            if (sequence != messageBase.Header.sequence)
            {
                Console.WriteLine("Failed to prove identity! Expected " + sequence + " to be " + messageBase.Header.sequence);
                return false;
            }

            return true;
        }
        public override void ProccessBaseCommand(UDPMessageBase messageBase)
        {

        }
    }
}
