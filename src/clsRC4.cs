/*
 * Implements the RC4 stream cipher over UTF-8 text with a UTF-8 key, returning Base64 from
 * encryption. Both directions call RC4_Entry, which builds fresh Rc4Key state from the key and
 * XORs the keystream over the bytes in place. Decrypt differs only by decoding Base64 before that
 * step and UTF-8 after it.
 */
using System;
using System.Text;

namespace iQSAsst
{
    public class RC4 : Encryption
    {
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// 构造函数
        /// </summary>
        public RC4()
        {
        }
        public override string encrypt(string source, string key)
        {
            byte[] databytes = System.Text.Encoding.UTF8.GetBytes(source);
            byte[] keybytes = System.Text.Encoding.UTF8.GetBytes(key);
            RC4_Entry(databytes, databytes.Length, keybytes);
            string result = System.Convert.ToBase64String(databytes);
            return result;
        }
        /// <summary>
        /// Input that is not Base64 makes FromBase64String throw FormatException to the caller.
        /// </summary>
        public override string decrypt(string source, string key)
        {
            byte[] databytes = System.Convert.FromBase64String(source);
            byte[] keybytes = System.Text.Encoding.UTF8.GetBytes(key);
            RC4_Entry(databytes, databytes.Length, keybytes);
            string result = System.Text.Encoding.UTF8.GetString(databytes);
            return result;
        }
        /// <summary>
        /// A new Rc4Key on every call restarts the keystream, so encrypting and then decrypting
        /// with the same key restores the text.
        /// </summary>
        private void RC4_Entry(byte[] Source, int SourceLength, byte[] seed)
        {
            Rc4Key k = new Rc4Key();
            prepare_key(seed, seed.Length, k);
            rc4_calculate(Source, SourceLength, k);
        }
        /// <summary>
        /// Key scheduling: state is filled with 0..255, then each position is swapped with one
        /// chosen by a running sum of key byte and state byte. The key must be non-empty, since a
        /// zero-length key has no byte at index 0.
        /// </summary>
        private void prepare_key(byte[] key_data_ptr, int key_data_len, Rc4Key key)
        {
            int t, u;
            byte[] state = key.state;
            int counter;
            for (counter = 0; counter < 256; ++counter)
                state[counter] = (byte)counter;
            key.x = 0;
            key.y = 0;
            t = 0;
            u = 0;
            for (counter = 0; counter < 256; ++counter)
            {
                // The + operator binds tighter than &, so the whole sum is masked to 0..255 before
                // it is used as an index.
                u = key_data_ptr[t] + state[counter] + u & 0xff;
                byte tmp = state[counter];
                state[counter] = state[u];
                state[u] = tmp;
                // t cycles through the key: a 3-byte key is read as bytes 0, 1, 2, 0, 1, ...
                // across the 256 steps.
                t = ++t % key_data_len;
            }
        }
        /// <summary>
        /// Byte arithmetic wraps x and y at 256. Each step swaps two state entries and XORs the
        /// entry at (state[x] + state[y]) mod 256 into the buffer.
        /// </summary>
        private void rc4_calculate(byte[] buffer_ptr, int buffer_len, Rc4Key key)
        {
            byte x = key.x;
            byte y = key.y;
            byte[] state = key.state;
            for (int counter = 0; counter < buffer_len; ++counter)
            {
                x = (byte)(x + 1);
                y = (byte)(state[x] + y);
                byte tmp = state[x];
                state[x] = state[y];
                state[y] = tmp;
                buffer_ptr[counter] ^= state[(state[x] + state[y]) & 0xff];
            }
            // x and y are saved back, so a later call on the same key object would continue the
            // stream rather than restart it.
            key.x = x;
            key.y = y;
        }
    }
    public class Rc4Key
    {
        public Rc4Key()
        {

        }
        public byte x;
        public byte y;
        /// <summary>
        /// Permutation of 0..255 set up by prepare_key; x and y are the generator's two indices
        /// into it.
        /// </summary>
        public Byte[] state = new byte[256];
    }
}
