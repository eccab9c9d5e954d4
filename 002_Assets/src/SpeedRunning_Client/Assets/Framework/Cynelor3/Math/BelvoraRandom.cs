/*
 * Produces random integers from a cryptographic generator. Each call fills one shared four-byte
 * buffer, reads it as an int or uint and bounds it with a modulus. The ranged overloads shift a
 * zero-based draw up by the minimum.
 */
using System;
using System.Security.Cryptography;

namespace Cynelor {
    public class BelvoraRandom {
        private static readonly RandomNumberGenerator _generator = new RNGCryptoServiceProvider();
        private static readonly byte[] _randomBytes = new byte[4];

        public static int Next() {
            _generator.GetBytes(_randomBytes);
            int value = BitConverter.ToInt32(_randomBytes, 0);
            // Clearing the sign bit keeps the result between 0 and int.MaxValue.
            return value & int.MaxValue;
        }

        public static int Next(int max) {
            _generator.GetBytes(_randomBytes);
            int value = BitConverter.ToInt32(_randomBytes, 0);
            value %= max;
            // The remainder keeps the sign of the dividend, so it lies strictly between -max and
            // max. Negating folds it to zero or above, for example -7 % 5 = -2 becomes 2.
            return value < 0 ? -value : value;
        }

        public static int Next(int min, int max) {
            // The result lies from min up to max - 1. For example, min 10 and max 15 draws Next(5)
            // in 0..4 and returns 10..14.
            return Next(max - min) + min;
        }

        public static uint Next(uint max) {
            _generator.GetBytes(_randomBytes);
            uint value = BitConverter.ToUInt32(_randomBytes, 0);
            return value % max;
        }

        public static uint Next(uint min, uint max) {
            return Next(max - min) + min;
        }
    }
}
