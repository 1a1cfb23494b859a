/*
 * Database-free tests of two HR_PY helpers: SolreraRound, which rounds to a step in a given
 * direction, and VerifyAndRoundingWT, which rounds a wage type's rate down and rebuilds its
 * amount.
 */
using System.Collections.Generic;
using SoldeVex.ZentaRa.Product.HR.PY;
using Xunit;

namespace PayrollTests
{
    public class ValuationTests
    {
        /// <summary>
        /// 2 rounds to hundreds and -2 to two decimals; N (case-insensitive) goes to the nearest
        /// step, so 1250 goes down to 1200.
        /// </summary>
        [Theory]
        [InlineData(1234, 2, "D", 1200)]
        [InlineData(1234, 2, "U", 1300)]
        [InlineData(1234, 2, "N", 1200)]
        [InlineData(1251, 2, "n", 1300)]
        [InlineData(1250, 2, "N", 1200)]
        [InlineData(1200, 2, "U", 1200)]
        [InlineData(12.345, -2, "U", 12.35)]
        public void SolreraRoundRoundsToStepsInItsDirection(decimal amount, int decimals, string direction, decimal expected)
        {
            Assert.Equal(expected, HR_PY.SolreraRound(amount, decimals, direction));
        }

        [Fact]
        public void VerifyAndRoundingWTRoundsTheRateDownAndRebuildsTheAmount()
        {
            // The Amount of 1 is replaced by 2.5 x 1500 = 3750.
            var wt = new List<HR_PY.WageType> { new HR_PY.WageType { Number = 2.5m, Rate = 1500.75m, Amount = 1 } };
            HR_PY.VerifyAndRoundingWT(ref wt);
            Assert.Equal(1500m, wt[0].Rate);
            Assert.Equal(3750m, wt[0].Amount);
        }
    }
}
