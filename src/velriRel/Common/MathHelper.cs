/*
 * Rounds amounts to the nearest 0.05 by scaling by 20, rounding to a whole number and scaling
 * back. It also adds VAT to a net amount.
 */
using System;

namespace velriRel.Common
{
    public static class MathHelper
    {
        public static double Round(double value)
        {
            return Math.Round(value * 20) / 20;
        }

        public static decimal Round(decimal value)
        {
            return Math.Round(value * 20) / 20;
        }

        public static decimal RoundStrict(decimal value)
        {
            // AwayFromZero rounds midpoints up: 1.025 → 20.5 → 21 → 1.05, while Round gives 1.00.
            return Math.Round(value * 20, MidpointRounding.AwayFromZero) / 20;
        }

        public static decimal GetAmountInclVat(decimal amount, decimal vatRate)
        {
            decimal rateAmount = amount != 0 ? amount * vatRate : 0;

            return RoundStrict(rateAmount + amount);
        }
    }
}
