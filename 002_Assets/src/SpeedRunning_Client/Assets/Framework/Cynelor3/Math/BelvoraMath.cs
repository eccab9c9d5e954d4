/*
 * Rounds doubles and decimals to whole numbers with midpoints going away from zero, so 2.5 becomes
 * 3 and -2.5 becomes -3.
 */
using System;

namespace Cynelor {
    public class BelvoraMath {
        public static double Round(double value) {
            return Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static decimal Round(decimal value) {
            return Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
