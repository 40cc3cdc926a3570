/*
 * Scrambles and unscrambles a 12-byte message in place: bytes 0 to 9 carry the payload, and bytes
 * 10 and 11 carry its byte sum and byte XOR. encrypt_data computes both checksums and counts the
 * set bits in the payload. It uses these values to pick one of three fixed bit-swap schedules
 * (data_change1, 2 or 3) and then appends the checksums. decryption derives the same pick from the
 * received bytes, runs the matching data_recover method, and rechecks the checksums. The pick can
 * be reproduced because every schedule only swaps bits between bytes, so scrambling never changes
 * the payload's set-bit count.
 */
namespace EvveDex
{
    /// <summary>
    /// Holds no state between calls apart from the constant BIT_TABLE, so one instance can be
    /// reused for many messages; the only public members are encrypt_data and decryption.
    /// </summary>
    class ENCRYPT
    {

        /// <summary>
        /// Exchanges bit bit1 of jj2[0] with bit bit2 of jj2[1] and writes each result back into
        /// jj2. Example: jj2 = {0x01, 0x00}, bit1 = 0, bit2 = 6 gives tmp1 = 1 and tmp2 = 0, so
        /// jj2[0] becomes 0x00 and jj2[1] becomes 0x40. Calling it twice with the same arguments
        /// restores both bytes. Bit numbers above 7 throw IndexOutOfRangeException from BIT_TABLE,
        /// and jj2 must hold at least two bytes.
        /// </summary>
        private void bit_change(byte[] jj2 , byte bit1 , byte bit2)
        {
            byte tmp1 , tmp2 ;

            byte tmp3 = jj2[0];
            byte tmp4 = jj2[1];



            // Both bits are read into tmp1 and tmp2 before either byte is written, so each side
            // receives the other's old value rather than one already overwritten.
            if ((tmp3 & BIT_TABLE[bit1]) == BIT_TABLE[bit1])
                tmp1 = 1;
            else
                tmp1 = 0;

            if ((tmp4 & BIT_TABLE[bit2]) == BIT_TABLE[bit2])
                tmp2 = 1;
            else
                tmp2 = 0;


            // Sets or clears the target bit instead of toggling it, so the result does not depend
            // on what the bit held before.
            if (tmp2 != 0 )
                jj2[0] |= BIT_TABLE[bit1];

            else
                jj2[0] &= (byte)(~BIT_TABLE[bit1]);


            if (tmp1 != 0)
                jj2[1] |= BIT_TABLE[bit2];
            else
                jj2[1] &= (byte)(~BIT_TABLE[bit2]);


        }

        /// <summary>
        /// Single-bit masks indexed by bit number, with 0 the least significant bit; bit_change
        /// looks up both positions here, so only indexes 0 to 7 are valid.
        /// </summary>
        private byte[] BIT_TABLE = { 1, 2, 4, 8, 16, 32, 64, 128 };

        /// <summary>
        /// Scrambles cc1[0..9] in place with eight swap blocks on the byte pairs (0,9), (1,5),
        /// (2,8), (3,6), (4,7), (0,6), (2,5) and (4,6). In every block the first byte's bit numbers
        /// run 0 to 7 and the second byte's are a permutation of 0 to 7. The eight swaps therefore
        /// touch distinct bits, and each block undoes itself. Blocks share bytes, so their order
        /// matters, and data_recover1 repeats them last to first. cc1 needs at least ten bytes.
        /// </summary>
        private void data_change1(byte[] cc1)
        {
            // Two-byte scratch buffer reused by every block: the block copies a pair in, swaps
            // bits, and copies the pair back.
            byte[] jj = new byte[2];



            jj[0] = cc1[0];
            jj[1] = cc1[9];


            bit_change(jj, 0, 6);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 0);

            // Copy the swapped pair back; without this the block's swaps are lost, and the later
            // (0,6) block relies on byte 0 already holding these results.
            cc1[0] = jj[0];
            cc1[9] = jj[1];



            jj[0] = cc1[1];
            jj[1] = cc1[5];

            bit_change(jj, 0, 7);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 1);

            cc1[1] = jj[0];
            cc1[5] = jj[1];


            jj[0] = cc1[2];
            jj[1] = cc1[8];


            bit_change(jj, 0, 2);
            bit_change(jj, 1, 1);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 7);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 0);


            cc1[2] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[3];
            jj[1] = cc1[6];





            bit_change(jj, 0, 5);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 3);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 4);


            cc1[3] = jj[0];
            cc1[6] = jj[1];




            jj[0] = cc1[4];
            jj[1] = cc1[7];





            bit_change(jj, 0, 1);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 0);


            cc1[4] = jj[0];
            cc1[7] = jj[1];



            // Byte 0 is scrambled a second time, now against byte 6, which the (3,6) block has
            // already changed; this dependence is why data_recover1 must undo the blocks from last
            // to first.
            jj[0] = cc1[0];
            jj[1] = cc1[6];




            bit_change(jj, 0, 1);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 3);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 6);


            cc1[0] = jj[0];
            cc1[6] = jj[1];




            jj[0] = cc1[2];
            jj[1] = cc1[5];

            bit_change(jj, 0, 2);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 5);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 4);


            cc1[2] = jj[0];
            cc1[5] = jj[1];





            // Last block, on bytes 4 and 6, both of which earlier blocks have already changed.
            jj[0] = cc1[4];
            jj[1] = cc1[6];


            bit_change(jj, 0, 7);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 3);


            cc1[4] = jj[0];
            cc1[6] = jj[1];

        }




        /// <summary>
        /// Inverse of data_change1: runs the same eight blocks with the same bit maps, starting
        /// with the last. Each block is its own inverse, so undoing them in reverse order restores
        /// the original cc1[0..9]. Any change to a bit map in one method needs the same change in
        /// the other.
        /// </summary>
        private void data_recover1(byte[] cc1)
        {
            byte[] jj = new byte[2];

            // Undoes the final (4,6) block of data_change1 first.
            jj[0] = cc1[4];
            jj[1] = cc1[6];


            bit_change(jj, 0, 7);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 3);


            cc1[4] = jj[0];
            cc1[6] = jj[1];




            jj[0] = cc1[2];
            jj[1] = cc1[5];

            bit_change(jj, 0, 2);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 5);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 4);


            cc1[2] = jj[0];
            cc1[5] = jj[1];






            jj[0] = cc1[0];
            jj[1] = cc1[6];




            bit_change(jj, 0, 1);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 3);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 6);


            cc1[0] = jj[0];
            cc1[6] = jj[1];



            jj[0] = cc1[4];
            jj[1] = cc1[7];





            bit_change(jj, 0, 1);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 0);


            cc1[4] = jj[0];
            cc1[7] = jj[1];








            jj[0] = cc1[3];
            jj[1] = cc1[6];





            bit_change(jj, 0, 5);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 3);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 4);


            cc1[3] = jj[0];
            cc1[6] = jj[1];







            jj[0] = cc1[2];
            jj[1] = cc1[8];


            bit_change(jj, 0, 2);
            bit_change(jj, 1, 1);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 7);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 0);


            cc1[2] = jj[0];
            cc1[8] = jj[1];







            jj[0] = cc1[1];
            jj[1] = cc1[5];


            bit_change(jj, 0, 7);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 1);


            cc1[1] = jj[0];
            cc1[5] = jj[1];








            // Undoes data_change1's first block last, returning bytes 0 and 9 to their original
            // values.
            jj[0] = cc1[0];
            jj[1] = cc1[9];


            bit_change(jj, 0, 6);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 0);


            cc1[0] = jj[0];
            cc1[9] = jj[1];




        }


        /// <summary>
        /// Second schedule, with ten blocks on the byte pairs (1,5), (0,6), (2,9), (3,7), (4,8),
        /// (5,7), (3,8), (0,4), (2,9) and (4,6). Each block is self-inverse for the same reason as
        /// in data_change1, and data_recover2 replays them in reverse.
        /// </summary>
        private void data_change2(byte[] cc1)
        {
            byte[] jj = new byte[2];



            jj[0] = cc1[1];
            jj[1] = cc1[5];


            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);


            cc1[1] = jj[0];
            cc1[5] = jj[1];




            jj[0] = cc1[0];
            jj[1] = cc1[6];



            bit_change(jj, 0, 5);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 1);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 7);


            cc1[0] = jj[0];
            cc1[6] = jj[1];





            jj[0] = cc1[2];
            jj[1] = cc1[9];





            bit_change(jj, 0, 1);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 2);


            cc1[2] = jj[0];
            cc1[9] = jj[1];




            jj[0] = cc1[3];
            jj[1] = cc1[7];





            bit_change(jj, 0, 4);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 6);

            cc1[3] = jj[0];
            cc1[7] = jj[1];



            jj[0] = cc1[4];
            jj[1] = cc1[8];

            bit_change(jj, 0, 1);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 6);


            cc1[4] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[5];
            jj[1] = cc1[7];




            bit_change(jj, 0, 7);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 2);


            cc1[5] = jj[0];
            cc1[7] = jj[1];




            jj[0] = cc1[3];
            jj[1] = cc1[8];





            bit_change(jj, 0, 4);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 3);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 2);


            cc1[3] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[0];
            jj[1] = cc1[4];






            bit_change(jj, 0, 3);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 7);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 0);
            bit_change(jj, 7, 1);

            cc1[0] = jj[0];
            cc1[4] = jj[1];






            // Swaps bytes 2 and 9 again, with a different bit map from the earlier (2,9) block. No
            // block in between touches these bytes, so the different maps keep the two blocks from
            // cancelling each other.
            jj[0] = cc1[2];
            jj[1] = cc1[9];


            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);


            cc1[2] = jj[0];
            cc1[9] = jj[1];




            jj[0] = cc1[4];
            jj[1] = cc1[6];




            bit_change(jj, 0, 1);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 2);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 6);

            cc1[4] = jj[0];
            cc1[6] = jj[1];

        }




        /// <summary>
        /// Inverse of data_change2: runs its ten blocks from last to first with identical bit maps.
        /// </summary>
        private void data_recover2(byte[] cc1)
        {
            byte[] jj = new byte[2];



            jj[0] = cc1[4];
            jj[1] = cc1[6];





            bit_change(jj, 0, 1);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 2);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 6);


            cc1[4] = jj[0];
            cc1[6] = jj[1];




            // Undoes the second (2,9) block here; the first (2,9) block is undone near the end.
            jj[0] = cc1[2];
            jj[1] = cc1[9];


            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);


            cc1[2] = jj[0];
            cc1[9] = jj[1];






            jj[0] = cc1[0];
            jj[1] = cc1[4];






            bit_change(jj, 0, 3);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 7);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 0);
            bit_change(jj, 7, 1);

            cc1[0] = jj[0];
            cc1[4] = jj[1];





            jj[0] = cc1[3];
            jj[1] = cc1[8];





            bit_change(jj, 0, 4);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 3);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 6);
            bit_change(jj, 7, 2);


            cc1[3] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[5];
            jj[1] = cc1[7];




            bit_change(jj, 0, 7);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 2);


            cc1[5] = jj[0];
            cc1[7] = jj[1];




            jj[0] = cc1[4];
            jj[1] = cc1[8];

            bit_change(jj, 0, 1);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 6);


            cc1[4] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[3];
            jj[1] = cc1[7];




            bit_change(jj, 0, 4);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 1);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 6);

            cc1[3] = jj[0];
            cc1[7] = jj[1];




            jj[0] = cc1[2];
            jj[1] = cc1[9];





            bit_change(jj, 0, 1);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 3);
            bit_change(jj, 3, 4);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 2);


            cc1[2] = jj[0];
            cc1[9] = jj[1];




            jj[0] = cc1[0];
            jj[1] = cc1[6];




            bit_change(jj, 0, 5);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 1);
            bit_change(jj, 4, 4);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 7);

            cc1[0] = jj[0];
            cc1[6] = jj[1];




            jj[0] = cc1[1];
            jj[1] = cc1[5];

            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);


            cc1[1] = jj[0];
            cc1[5] = jj[1];


        }


        /// <summary>
        /// Third schedule. It first runs five blocks on the neighbouring pairs (0,1), (2,3), (4,5),
        /// (6,7) and (8,9), which touch each byte exactly once. It then runs five blocks on the
        /// cross pairs (0,7), (1,5), (2,9), (3,8) and (4,6), which mix bits between those pairs.
        /// </summary>
        private void data_change3(byte[] cc1)
        {
            byte[] jj = new byte[2];



            jj[0] = cc1[0];
            jj[1] = cc1[1];





            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);

            cc1[0] = jj[0];
            cc1[1] = jj[1];









            jj[0] = cc1[2];
            jj[1] = cc1[3];




            bit_change(jj, 0, 1);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 2);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 3);


            cc1[2] = jj[0];
            cc1[3] = jj[1];





            jj[0] = cc1[4];
            jj[1] = cc1[5];






            bit_change(jj, 0, 1);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 0);
            bit_change(jj, 7, 5);


            cc1[4] = jj[0];
            cc1[5] = jj[1];








            jj[0] = cc1[6];
            jj[1] = cc1[7];






            bit_change(jj, 0, 3);
            bit_change(jj, 1, 0);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 7);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 4);
            bit_change(jj, 7, 6);

            cc1[6] = jj[0];
            cc1[7] = jj[1];






            jj[0] = cc1[8];
            jj[1] = cc1[9];






            bit_change(jj, 0, 6);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 7);

            cc1[8] = jj[0];
            cc1[9] = jj[1];




            // The cross-pair stage begins; by now every byte has been scrambled once within its
            // neighbouring pair.
            jj[0] = cc1[0];
            jj[1] = cc1[7];





            bit_change(jj, 0, 6);
            bit_change(jj, 1, 0);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 4);

            cc1[0] = jj[0];
            cc1[7] = jj[1];





            // Bytes 1 and 5 come from different neighbouring pairs, (0,1) and (4,5).
            jj[0] = cc1[1];
            jj[1] = cc1[5];

            bit_change(jj, 0, 2);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 1);
            bit_change(jj, 7, 3);


            cc1[1] = jj[0];
            cc1[5] = jj[1];


            jj[0] = cc1[2];
            jj[1] = cc1[9];




            bit_change(jj, 0, 0);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 3);
            bit_change(jj, 4, 7);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 6);

            cc1[2] = jj[0];
            cc1[9] = jj[1];




            jj[0] = cc1[3];
            jj[1] = cc1[8];





            bit_change(jj, 0, 6);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 3);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 0);

            cc1[3] = jj[0];
            cc1[8] = jj[1];






            jj[0] = cc1[4];
            jj[1] = cc1[6];






            bit_change(jj, 0, 2);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 4);


            cc1[4] = jj[0];
            cc1[6] = jj[1];

        }




        /// <summary>
        /// Inverse of data_change3: undoes the cross-pair blocks first, in reverse order, then the
        /// neighbouring-pair blocks from (8,9) back to (0,1).
        /// </summary>
        private void data_recover3(byte[] cc1)
        {
            byte[] jj = new byte[2];



            jj[0] = cc1[4];
            jj[1] = cc1[6];






            bit_change(jj, 0, 2);
            bit_change(jj, 1, 7);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 6);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 0);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 4);

            cc1[4] = jj[0];
            cc1[6] = jj[1];




            jj[0] = cc1[3];
            jj[1] = cc1[8];





            bit_change(jj, 0, 6);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 3);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 5);
            bit_change(jj, 7, 0);

            cc1[3] = jj[0];
            cc1[8] = jj[1];





            jj[0] = cc1[2];
            jj[1] = cc1[9];




            bit_change(jj, 0, 0);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 3);
            bit_change(jj, 4, 7);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 2);
            bit_change(jj, 7, 6);

            cc1[2] = jj[0];
            cc1[9] = jj[1];





            jj[0] = cc1[1];
            jj[1] = cc1[5];

            bit_change(jj, 0, 2);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 1);
            bit_change(jj, 7, 3);


            cc1[1] = jj[0];
            cc1[5] = jj[1];


            jj[0] = cc1[0];
            jj[1] = cc1[7];





            bit_change(jj, 0, 6);
            bit_change(jj, 1, 0);
            bit_change(jj, 2, 1);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 7);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 4);

            cc1[0] = jj[0];
            cc1[7] = jj[1];





            // The cross-pair blocks are now undone; from here the neighbouring-pair stage is
            // reversed.
            jj[0] = cc1[8];
            jj[1] = cc1[9];







            bit_change(jj, 0, 6);
            bit_change(jj, 1, 4);
            bit_change(jj, 2, 0);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 5);
            bit_change(jj, 6, 3);
            bit_change(jj, 7, 7);


            cc1[8] = jj[0];
            cc1[9] = jj[1];




            jj[0] = cc1[6];
            jj[1] = cc1[7];




            bit_change(jj, 0, 3);
            bit_change(jj, 1, 0);
            bit_change(jj, 2, 5);
            bit_change(jj, 3, 7);
            bit_change(jj, 4, 1);
            bit_change(jj, 5, 2);
            bit_change(jj, 6, 4);
            bit_change(jj, 7, 6);


            cc1[6] = jj[0];
            cc1[7] = jj[1];






            jj[0] = cc1[4];
            jj[1] = cc1[5];






            bit_change(jj, 0, 1);
            bit_change(jj, 1, 3);
            bit_change(jj, 2, 7);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 6);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 0);
            bit_change(jj, 7, 5);


            cc1[4] = jj[0];
            cc1[5] = jj[1];







            jj[0] = cc1[2];
            jj[1] = cc1[3];







            bit_change(jj, 0, 1);
            bit_change(jj, 1, 6);
            bit_change(jj, 2, 2);
            bit_change(jj, 3, 0);
            bit_change(jj, 4, 5);
            bit_change(jj, 5, 4);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 3);

            cc1[2] = jj[0];
            cc1[3] = jj[1];





            jj[0] = cc1[0];
            jj[1] = cc1[1];







            bit_change(jj, 0, 3);
            bit_change(jj, 1, 5);
            bit_change(jj, 2, 4);
            bit_change(jj, 3, 2);
            bit_change(jj, 4, 0);
            bit_change(jj, 5, 6);
            bit_change(jj, 6, 7);
            bit_change(jj, 7, 1);


            cc1[0] = jj[0];
            cc1[1] = jj[1];





        }



        /// <summary>
        /// Scrambles rr in place and returns the same array. rr must hold at least 12 bytes: bytes
        /// 0 to 9 are the payload and are overwritten with scrambled bits, and bytes 10 and 11
        /// receive the plaintext checksums. Any bytes past index 11 are left alone.
        /// </summary>
        public byte[] encrypt_data(byte[] rr)
        {
            // Both checksums are bytes: sum wraps modulo 256, and vsum is the running XOR.
            byte sum = 0, vsum = 0;
            byte by;
            byte i, j;


            for (i = 0; i < 10; i++)
            {
                sum += rr[i];
                vsum = (byte)(vsum ^ rr[i]);
            }


            byte tt;


            tt = 0;


            // Counts the 1 bits in the ten payload bytes (0 to 80). The total survives scrambling,
            // which lets decryption derive the same schedule.
            for (i = 0; i < 10; i++)
            {
                by = rr[i];



                for (j = 0; j < 8; j++)
                {
                    // Tests the top bit and then shifts left, so each of the eight passes looks at
                    // the next bit.
                    if ((by & 0x80) == 0x80)
                        tt++;
                    by <<= 1;

                }

            }

            // Product of the two checksums, truncated to a byte; for example, sum = 200 and vsum =
            // 3 give 600, which is stored as 88.
            i = (byte)(sum * vsum);

            tt += i;  //電文的和   加總



            // Chooses the schedule. Example: payload 0x03 followed by nine zero bytes gives sum =
            // 3, vsum = 3 and a bit count of 2, so tt = 2 + 9 = 11, and 11 % 3 = 2 selects
            // data_change3. tt is a byte, so the addition above also wraps modulo 256.
            i = (byte)(tt % 3);




            // tt % 3 is always 0, 1 or 2, so exactly one case runs.
            switch (i)
            {
                case 0:

                    data_change1(rr);
                    break;
                case 1:
                    data_change2(rr);
                    break;
                case 2:
                    data_change3(rr);
                    break;



            }



            // The checksums are written after scrambling and are not scrambled themselves;
            // decryption reads them both to pick the schedule and to verify the result.
            rr[10] = sum;
            rr[11] = vsum;

            // Returns the caller's own array, not a copy.
            return rr;
        }



        /// <summary>
        /// Unscrambles rr[0..9] in place and returns 1 when the restored bytes match the sum and
        /// XOR in rr[10] and rr[11], or 0 otherwise. rr holds the unscrambled bytes either way.
        /// Needs at least 12 bytes.
        /// </summary>
        public byte decryption(byte[] rr)
        {
            byte sum = 0, vsum = 0;

            byte tt;
            byte i;
            byte by;
            byte j;

            tt = 0;



            // Bit count of the scrambled payload; it equals the plaintext count because the
            // schedules only swap bits.
            for (i = 0; i < 10; i++)
            {
                by = rr[i];
  

                for (j = 0; j < 8; j++)
                {
                    if ((by & 0x80) == 0x80)
                        tt++;
                    by <<= 1;

                }

            }






            // Same product as encrypt_data's sum * vsum, taken from the transmitted checksums, so
            // for an unchanged message tt % 3 picks the schedule used to scramble it.
            i = (byte)(rr[10] * rr[11]);
            tt += i;



            i = (byte)(tt % 3);




            // Each recover method reverses the change method with the same number.
            switch (i)
            {
                case 0:

                    data_recover1(rr);
                    break;
                case 1:
                    data_recover2(rr);
                    break;
                case 2:
                    data_recover3(rr);
                    break;



            }







            // Recomputes the checksums over the restored payload. Altered bytes or checksums lead
            // to a mismatch here unless the changes happen to preserve both values.
            for (i = 0; i < 10; i++)
            {
                sum += rr[i];
                vsum = (byte)(vsum ^ rr[i]);
            }


            // Success requires both the sum and the XOR to match.
            if (sum != rr[10] || vsum != rr[11])
                return 0;

            return 1;




        }



    }





}
