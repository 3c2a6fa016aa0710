// Stand-in for BlowfishNET.BlowfishCFB (not served by any registry): Blowfish decryption in 64-bit
// CFB mode with a zero IV, handed on to BouncyCastle's BlowfishEngine and CfbBlockCipher.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowfishNET
{
    public class BlowfishCFB
    {
        private readonly byte[] key;

        public BlowfishCFB(byte[] key, int offset, int length)
        {
            this.key = new byte[length];
            System.Array.Copy(key, offset, this.key, 0, length);
        }

        // CFB is a stream mode: the last, short block is padded for the cipher and cut again.
        public int Decrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            var cipher = new CfbBlockCipher(new BlowfishEngine(), 64);
            cipher.Init(false, new ParametersWithIV(new KeyParameter(key), new byte[8]));
            int blocks = (count + 7) / 8;
            byte[] input = new byte[blocks * 8], output = new byte[blocks * 8];
            System.Array.Copy(dataIn, posIn, input, 0, count);
            for (int i = 0; i < blocks; i++)
                cipher.ProcessBlock(input, i * 8, output, i * 8);
            System.Array.Copy(output, 0, dataOut, posOut, count);
            return count;
        }
    }
}
