/*
 * Produces random byte arrays with one position set to a given ID, using the cryptographic
 * generator, and single small values from System.Random.
 */
using System;
using System.Security.Cryptography;

namespace EvveDex
{
    class RandomPWD
    {
        static public byte[] Randoms(byte ID, int leng)  //对称密钥交换  用户招待密钥
        {

            byte[] RanByte = new byte[leng];
            using (RandomNumberGenerator ra = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < leng; i++)
                {
                    // Each byte falls in 1 to 254, because NextSecure returns values from min to
                    // max - 1.
                    RanByte[i] = (byte)NextSecure(ra, 1, 255);
                }

                // The ID goes at an index from 0 to leng - 2, so with leng of 2 or more the last
                // byte never holds it; when leng is 0, the write at index 0 throws.
                int Record_order = NextSecure(ra, 0, leng - 1);
                RanByte[Record_order] = ID;
            }
            return RanByte;
        }

        private static int NextSecure(RandomNumberGenerator rng, int min, int max)
        {
            if (max <= min)
                return min;
            byte[] buf = new byte[4];
            rng.GetBytes(buf);
            uint value = BitConverter.ToUInt32(buf, 0);
            // Result lies in [min, max); for example, min 1 and max 255 give 1 to 254.
            return min + (int)(value % (uint)(max - min));
        }

        static public byte Randoms()
        {
            Random rd = new Random();
            // Value from 1 to 99.
            return (byte)rd.Next(1, 100);
        }

    }
}
