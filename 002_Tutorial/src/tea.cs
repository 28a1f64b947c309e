/*
 * Encrypts and decrypts byte buffers in place with the TEA block cipher. The buffer is read as
 * 8-byte blocks of two 32-bit words. Each block runs through 32 cycles of encode or decode under a
 * four-word key and is written back at the same offset. Bytes after the last full block are left
 * untouched. Both buffer methods share one static two-word array as scratch, so calls must not
 * overlap.
 */
using System;

public class tea
{
    /// <summary>
    /// The buffer methods use whatever key array is passed, which must hold at least four words.
    /// </summary>
    public static uint[] cryptographKey = new uint[4] { 0x11111111, 0x22222222, 0x33333333, 0x44444444 };

    static System.UInt32[] v = new System.UInt32[2];
    static void encode(System.UInt32[] v, System.UInt32[] k)
    {
        UInt32 v0 = v[0], v1 = v[1], sum = 0, i;    /* set up */
        UInt32 delta = 0x9e3779b9;                     /* a key schedule constant */
        UInt32 k0 = k[0], k1 = k[1], k2 = k[2], k3 = k[3];   /* cache key */
        for (i = 0; i < 32; i++)
        {                       /* basic cycle start */
            sum += delta;
            // Each half is updated from the other, so the v1 line already sees the new v0.
            v0 += ((v1 << 4) + k0) ^ (v1 + sum) ^ ((v1 >> 5) + k1);
            v1 += ((v0 << 4) + k2) ^ (v0 + sum) ^ ((v0 >> 5) + k3);
        }                       /* end cycle */
        v[0] = v0; v[1] = v1;
    }

    static void decode(System.UInt32[] v, System.UInt32[] k)
    {
        UInt32 n = 32, sum, y, z;
        UInt32 delta = 0x9e3779b9;
        UInt32 k0 = k[0], k1 = k[1], k2 = k[2], k3 = k[3];   /* cache key */

        // delta << 5 equals 32 × delta modulo 2^32, the sum encode reaches after its 32 cycles, so
        // decode walks the schedule backwards.
        sum = (uint) (delta << 5);

        y = v[0];
        z = v[1];

        while (n-- > 0)
        {
            // Undo in reverse order: z first because encode changed v1 last, then y, then step sum
            // back by one delta.
            z -= ((y << 4) + k2) ^ (y + sum) ^ ((y >> 5) + k3);
            y -= ((z << 4) + k0) ^ (z + sum) ^ ((z >> 5) + k1);
            sum -= delta;
        }

        v[0] = y;
        v[1] = z;
    }

public static void encode_buffer(byte[] in_buffer, int startIndex, uint in_size, System.UInt32[] key)
    {
        // Example: in_size 20 gives offset 4 and blocks 2, so 16 bytes from startIndex are
        // processed and the last 4 stay as they are.
        uint offset = in_size % 8;
        uint blocks_size = in_size - offset;
        uint blocks = blocks_size / 8; // 8 bytes for each struct data


        for (int i = 0; i < blocks; i++)
        {
            // BitConverter uses the platform byte order, so encrypted data round-trips only
            // between machines of the same endianness; startIndex plus blocks × 8 must lie within
            // the buffer.
            v[0] = BitConverter.ToUInt32(in_buffer, startIndex + i * 8);
            v[1] = BitConverter.ToUInt32(in_buffer, startIndex + i * 8 + 4);
            encode(v, key);

            // Results overwrite the same 8 bytes they were read from.
            Array.Copy(BitConverter.GetBytes(v[0]), 0, in_buffer, startIndex + i * 8, 4);
            Array.Copy(BitConverter.GetBytes(v[1]), 0, in_buffer, startIndex + i * 8 + 4, 4);
        }
    }

    public static void decode_buffer(byte[] in_buffer, int startIndex, uint in_size, System.UInt32[] key)
    {
        uint offset = in_size % 8;
        uint blocks_size = in_size - offset;
        uint blocks = blocks_size / 8; // 8 bytes for each struct data

        for (int i = 0; i < blocks; i++)
        {
            v[0] = BitConverter.ToUInt32(in_buffer, startIndex + i * 8);
            v[1] = BitConverter.ToUInt32(in_buffer, startIndex + i * 8 + 4);
            // Round-tripping needs the same key, startIndex and in_size as encode_buffer, so the
            // block boundaries line up.
            decode(v, key);

            Array.Copy(BitConverter.GetBytes(v[0]), 0, in_buffer, startIndex + i * 8, 4);
            Array.Copy(BitConverter.GetBytes(v[1]), 0, in_buffer, startIndex + i * 8 + 4, 4);
        }
    }
}
